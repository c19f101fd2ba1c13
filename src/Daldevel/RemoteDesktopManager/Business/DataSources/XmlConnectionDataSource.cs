using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The local data source: Connections.xml (its settings and entries) and PrivateVault.xml (the user's
    /// private vault) in the settings folder, the entries encrypted by the security provider the settings name.
    /// </summary>
    public class XmlConnectionDataSource : ConnectionDataSource
    {
        public const string ConnectionsFileName = "Connections.xml";
        public const string PrivateVaultFileName = "PrivateVault.xml";

        /// <summary>
        /// Built once and shared by both files: creating an XmlSerializer is costly, and the same
        /// List&lt;Connection&gt; shape serves reading and writing.
        /// </summary>
        private static readonly XmlSerializer entriesSerializer = new XmlSerializer(typeof(List<Connection>));

        public XmlConnectionDataSource()
        {
            // A new ID until Open reads the stored one; the vaults receive this ID when entries
            // are loaded or saved.
            ID = Guid.NewGuid();
            Name = "Local";
        }

        public ConnectionVault Vault { get; } = new ConnectionVault();

        public ConnectionVault PrivateVault { get; } = new ConnectionVault();

        /// <summary>
        /// The root entry: the settings of the data source's root in the tree.
        /// </summary>
        public Connection Root { get; private set; } = new Connection { ConnectionType = ConnectionType.Root, Name = RootConnectionManager.DEFAULT_ROOT_NAME };

        /// <summary>
        /// True once the entries are loaded (false when the master key was not given).
        /// </summary>
        public bool IsReady { get; private set; }

        public override Connection[] GetConnections()
        {
            return Vault.Connections;
        }

        /// <summary>
        /// Reads the settings, asks the master key when the security provider needs one, and loads the entries.
        /// </summary>
        public bool Open()
        {
            // With no Connections.xml the constructor's ID, name and root stay; a file without
            // Settings or Root falls back the same way.
            var file = FileService.LoadSettingsXml<DataSourceFile>(ConnectionsFileName);
            if (file != null)
            {
                ID = file.ID;
                Name = file.Name;
                Settings = file.Settings ?? new DataSourceSettings();
                Root = file.Root ?? Root;
            }

            // The key is cleared before any load, so a key from an earlier open never decrypts
            // this file.
            SecurityProviderManager.Clear();
            var provider = SecurityProviderManager.Provider;
            provider.MasterKey = null;
            // A key is asked only when Connections.xml exists. The loop ends on a load that
            // succeeds, or on cancel (a null key), which leaves IsReady false.
            if (provider.RequiresMasterKey && file != null)
            {
                while (true)
                {
                    var masterKey = UIService.AskMasterKey();
                    if (masterKey == null)
                    {
                        return IsReady = false;
                    }

                    provider.MasterKey = masterKey;
                    if (TryLoad())
                    {
                        return IsReady = true;
                    }

                    UIService.ShowErrorMessage(MsgResources.InvalidMasterKey, false);
                }
            }

            return IsReady = Refresh();
        }

        /// <summary>
        /// Reads the entries again from the files.
        /// </summary>
        public bool Refresh()
        {
            // TryLoad runs first; a failed reload keeps the previous IsReady, so only a success
            // can turn it true.
            return IsReady = TryLoad() || IsReady;
        }

        public void Save(Connection connection, bool isPrivate)
        {
            // The root lives in Connections.xml rather than in a vault, so saving it rewrites that
            // file with the current entries.
            if (connection.ConnectionType == ConnectionType.Root)
            {
                Root = connection;
                Write(ConnectionsFileName, Vault);
                return;
            }

            (isPrivate ? PrivateVault : Vault).Save(connection, ID, isPrivate);
            Write(isPrivate ? PrivateVaultFileName : ConnectionsFileName, isPrivate ? PrivateVault : Vault);
        }

        private bool TryLoad()
        {
            try
            {
                Vault.SetConnections(Read(ConnectionsFileName), ID, false);
                PrivateVault.SetConnections(Read(PrivateVaultFileName), ID, true);
                return true;
            }
            catch (Exception e)
            {
                LogManager.LogDebug("Unable to read the data source: " + e.Message, DebugLevel.Debug);
                return false;
            }
        }

        /// <summary>
        /// A missing file or empty Data gives an empty list, and the provider is not called.
        /// </summary>
        private static List<Connection> Read(string fileName)
        {
            var file = FileService.LoadSettingsXml<DataSourceFile>(fileName);
            if (string.IsNullOrEmpty(file?.Data))
            {
                return new List<Connection>();
            }

            // An exception here or from Deserialize surfaces in TryLoad as false.
            var xml = SecurityProviderManager.Provider.Decrypt(file.Data);
            using (var reader = new StringReader(xml))
            {
                return (List<Connection>)entriesSerializer.Deserialize(reader);
            }
        }

        private void Write(string fileName, ConnectionVault vault)
        {
            using (var writer = new StringWriter())
            {
                // Settings and Root are written only to Connections.xml; PrivateVault.xml carries
                // just the ID, the name and the entries.
                entriesSerializer.Serialize(writer, new List<Connection>(vault.Connections));
                FileService.SaveSettingsXml(fileName, new DataSourceFile
                {
                    ID = ID,
                    Name = Name,
                    Settings = fileName == ConnectionsFileName ? Settings : null,
                    Root = fileName == ConnectionsFileName ? Root : null,
                    Data = SecurityProviderManager.Provider.Encrypt(writer.ToString())
                });
            }
        }
    }

    /// <summary>
    /// What a data source file holds: the data source, its settings and its entries as the security provider gives them.
    /// </summary>
    [Serializable]
    [XmlRoot("DataSource")]
    public class DataSourceFile
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public DataSourceSettings Settings { get; set; }

        public Connection Root { get; set; }

        public string Data { get; set; }
    }
}
