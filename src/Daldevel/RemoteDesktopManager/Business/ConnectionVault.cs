using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entries of a vault and how they are found: by id, by folder, with their sub connections.
    /// </summary>
    public class ConnectionVault
    {
        /// <summary>
        /// Virtual folder entries are cached by folder path, ignoring case, so "A\B" and "a\b"
        /// share one entry.
        /// </summary>
        private readonly Dictionary<string, Connection> virtualGroups = new Dictionary<string, Connection>(StringComparer.OrdinalIgnoreCase);
        private List<Connection> connections = new List<Connection>();

        /// <summary>
        /// The top level entries (folders and entries, without their sub connections).
        /// </summary>
        public Connection[] Connections => connections.ToArray();

        /// <summary>
        /// All entries, the sub connections after their parent.
        /// </summary>
        public Connection[] ConnectionWithSubConnections => connections.SelectMany(Flatten).ToArray();

        /// <summary>
        /// The credential entries and the data entries that hold credentials.
        /// </summary>
        public Connection[] CredentialsAndCredentialDataEntries => ConnectionWithSubConnections.Where(c => c.ConnectionType == ConnectionType.Credential
            || (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.ConnectionTypes.Any(t => t.DataEntryConnectionType == DataEntryConnectionType.Credentials))).ToArray();

        /// <summary>
        /// Replaces the whole list with a copy taken from the sequence once. Every entry and its
        /// sub connections get this data source and private flag, and top-level entries lose any
        /// parent. The virtual folder cache is emptied, so those entries are built again when next
        /// asked for.
        /// </summary>
        public void SetConnections(IEnumerable<Connection> entries, Guid dataSourceID, bool isPrivate)
        {
            connections = entries.ToList();
            virtualGroups.Clear();
            foreach (var connection in connections)
            {
                Attach(connection, null, dataSourceID, isPrivate);
            }
        }

        /// <summary>
        /// Sub connections are searched too, and the whole tree is flattened on each call. With
        /// duplicate IDs the first one in parent-before-child order wins.
        /// </summary>
        public Connection FindConnection(Guid id)
        {
            return ConnectionWithSubConnections.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Only top-level entries are searched. A folder entry matches on its GroupMain, ignoring
        /// case.
        /// </summary>
        public Connection[] FindConnectionGroups(string groupName)
        {
            return connections.Where(c => c.ConnectionType == ConnectionType.Group && string.Equals(c.GroupMain, groupName, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// The folder entry of a folder; when it has none, null or (not allowNull) its virtual folder entry.
        /// </summary>
        public Connection FindConnectionGroup(string groupName, bool allowNull)
        {
            var group = FindConnectionGroups(groupName).FirstOrDefault();
            if (group == null && !allowNull)
            {
                return GetVirtualGroupConnection(groupName);
            }

            return group;
        }

        public Connection GetVirtualGroupConnection(string groupName)
        {
            // A null path is keyed as empty, so null and "" share one virtual entry.
            groupName = groupName ?? string.Empty;
            if (!virtualGroups.TryGetValue(groupName, out var group))
            {
                virtualGroups[groupName] = group = CreateVirtualGroupConnection(groupName);
            }

            return group;
        }

        /// <summary>
        /// A folder entry that stands for a folder that has none; its id follows from the folder path.
        /// </summary>
        public static Connection CreateVirtualGroupConnection(string groupName)
        {
            // The ID is the MD5 hash of the upper-cased path, and its 16 bytes fill the Guid
            // exactly. The same path in any case gives the same ID in every instance and run. The
            // name is the last segment after a backslash: "Servers\Linux" gives "Linux", and a
            // path without a backslash is its own name.
            groupName = groupName ?? string.Empty;
            using (var md5 = MD5.Create())
            {
                return new Connection
                {
                    ID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(groupName.ToUpperInvariant()))),
                    ConnectionType = ConnectionType.Group,
                    Group = groupName,
                    Name = groupName.Split('\\').Last()
                };
            }
        }

        /// <summary>
        /// Adds the entry, or replaces the one with its id.
        /// </summary>
        public void Save(Connection connection, Guid dataSourceID, bool isPrivate)
        {
            // Only top-level entries are matched by ID. A sub connection with the same ID is not
            // replaced.
            var index = connections.FindIndex(c => c.ID == connection.ID);
            if (index >= 0)
            {
                connections[index] = connection;
            }
            else
            {
                connections.Add(connection);
            }

            // The saved entry is attached as top level with a null parent. The data source and
            // private flag are pushed down to all its children.
            Attach(connection, null, dataSourceID, isPrivate);
        }

        /// <summary>
        /// Parent first, then each child's subtree in order. The recursion is as deep as the tree.
        /// </summary>
        private static IEnumerable<Connection> Flatten(Connection connection)
        {
            return new[] { connection }.Concat(connection.Children.SelectMany(Flatten));
        }

        /// <summary>
        /// Overwrites parent, data source and private flag on the whole subtree, so an entry moved
        /// here takes this vault's values.
        /// </summary>
        private static void Attach(Connection connection, Connection parent, Guid dataSourceID, bool isPrivate)
        {
            connection.Parent = parent;
            connection.DataSourceID = dataSourceID;
            connection.IsPrivate = isPrivate;
            foreach (var child in connection.Children)
            {
                Attach(child, connection, dataSourceID, isPrivate);
            }
        }
    }
}
