using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entries of the current data source's vault.
    /// </summary>
    public static class ConnectionService
    {
        public static ConnectionDataSource DataSource => DataSourceManager.DataSource;

        /// <summary>
        /// False when there is no local data source.
        /// </summary>
        public static bool IsReady => DataSourceManager.LocalDataSource?.IsReady == true;

        /// <summary>
        /// When not ready, each access builds a new vault. Lookups then find nothing, and changes
        /// to it are lost.
        /// </summary>
        private static ConnectionVault Vault => IsReady ? DataSourceManager.LocalDataSource.Vault : new ConnectionVault();

        public static Connection[] Connections => Vault.Connections;

        /// <summary>
        /// Reads the same vault list as Connections.
        /// </summary>
        public static Connection[] ConnectionsCache => Vault.Connections;

        public static Connection[] ConnectionWithSubConnections => Vault.ConnectionWithSubConnections;

        public static Connection[] CredentialsAndCredentialDataEntries => Vault.CredentialsAndCredentialDataEntries;

        /// <summary>
        /// Reads the entries again; always true, as the tree must load again: with the entries read, or with the
        /// state of a data source that is not ready.
        /// </summary>
        public static bool RefreshConnections()
        {
            DataSourceManager.LocalDataSource?.Refresh();
            return true;
        }

        public static Connection FindConnection(Guid id)
        {
            return Vault.FindConnection(id);
        }

        public static Connection FindConnection(string id)
        {
            // An id that is null, empty or not a Guid gives null instead of throwing.
            return Guid.TryParse(id, out var guid) ? FindConnection(guid) : null;
        }

        public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            return Vault.FindConnectionGroup(groupName, allowNull);
        }

        public static Connection[] FindConnectionGroups(string groupName)
        {
            return Vault.FindConnectionGroups(groupName);
        }

        public static Connection GetVirtualGroupConnection(string groupName)
        {
            return Vault.GetVirtualGroupConnection(groupName);
        }

        public static Connection CreateVirtualGroupConnection(string groupName)
        {
            // Does not use the current vault, so it works even when the data source is not ready.
            return ConnectionVault.CreateVirtualGroupConnection(groupName);
        }

        public static Connection CreateConnectionInstance(ConnectionType connectionType, bool isPrivate)
        {
            return new Connection { ConnectionType = connectionType, IsPrivate = isPrivate };
        }

        /// <summary>
        /// An entry made for a use, that is not saved.
        /// </summary>
        public static Connection CreateConnectionDynamicInstance(ConnectionType connectionType)
        {
            return CreateConnectionInstance(connectionType, false);
        }

        /// <summary>
        /// The local data source excludes no types.
        /// </summary>
        public static bool IsExcludedType(IConnectionTypeDescriptor descriptor)
        {
            return false;
        }

        /// <summary>
        /// The entry ready for use: a copy (when asked) with its variables replaced and the credentials of the
        /// credential entry it names; null when the user may not use it.
        /// </summary>
        public static Connection Prepare(Connection connection, bool createCopy, bool keepChildren, bool logUsage, bool resolveCredentials, bool applyVariables, bool checkSecurity, CredentialResolveMode mode)
        {
            // A refused entry returns null before any copy, credential work or log entry is made.
            if (checkSecurity && SecurityRoleManager.CanExecute(connection) != CanExecuteResult.Allowed)
            {
                return null;
            }

            // With applyVariables, createCopy is passed on to ApplyVariables. Without it, an entry
            // is cloned only when createCopy is set; otherwise the same instance is returned.
            var prepared = applyVariables ? VariableManager.ApplyVariables(createCopy, keepChildren, connection) : createCopy ? connection.Clone(true, keepChildren) : connection;
            if (resolveCredentials && !string.IsNullOrEmpty(prepared.CredentialConnectionID))
            {
                // Runs only when the prepared entry names a credential entry. The entry as passed
                // in is given alongside the prepared one.
                CredentialTypeManager.PrepareCredentials(prepared, prepared.CredentialConnectionID, CredentialRepositoryDestination.Host, connection, mode);
            }

            if (logUsage)
            {
                // Logs the name and id of the entry as passed in.
                LogManager.LogInfo($"Entry {connection.Name} [{connection.ID}] used");
            }

            return prepared;
        }

        /// <summary>
        /// The credentials of the credential entry of that id, for the entry that uses them.
        /// </summary>
        public static CredentialModeInfo GetCredentialResolved(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination)
        {
            // When the current vault has no match, it looks in the private vault.
            var credential = FindConnection(credentialConnectionID) ?? PrivateConnectionService.FindConnection(credentialConnectionID);
            // Always resolves in Password mode, whatever the caller uses elsewhere.
            return CredentialTypeManager.Resolve(credential, connection, destination, CredentialResolveMode.Password);
        }

        public static string ExtractUserName(Connection connection, bool replaceVariables)
        {
            // Credentials are read as for a Web data entry.
            var userName = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.Web).UserName;
            return replaceVariables ? VariableManager.ReplaceVariables(userName, connection) : userName;
        }

        public static string ExtractPassword(Connection connection, bool replaceVariables)
        {
            var password = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.Web).Password;
            return replaceVariables ? VariableManager.ReplaceVariables(password, connection) : password;
        }

        /// <summary>
        /// The comment of a browser extension's use of the entry, when the entry asks for one.
        /// </summary>
        public static string GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancelled)
        {
            return UIService.ShowOpenConnectionComment(connection, true, out cancelled);
        }

        /// <summary>
        /// Saves an entry in the vault the destination names (Current: the private vault for a private entry).
        /// </summary>
        public static void SaveConnection(ConnectionDataSource dataSource, Connection connection, string comment, ConnectionDataSourceDestination destination, bool log)
        {
            // Private always saves privately, and Current saves privately only for a private
            // entry; all else saves to the shared vault. The data source must be an
            // XmlConnectionDataSource, or the cast throws.
            var isPrivate = destination == ConnectionDataSourceDestination.Private || (destination == ConnectionDataSourceDestination.Current && connection.IsPrivate);
            ((XmlConnectionDataSource)dataSource).Save(connection, isPrivate);

            if (log)
            {
                // The comment is added after ": " only when it is not empty.
                LogManager.LogInfo($"Entry {connection.Name} [{connection.ID}] saved" + (string.IsNullOrEmpty(comment) ? string.Empty : ": " + comment));
            }
        }
    }
}
