using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entries of the user's private vault ("My vault").
    /// </summary>
    public static class PrivateConnectionService
    {
        public static bool IsSupported => DataSourceManager.DataSource?.IsPrivateVaultSupported == true;

        public static bool IsReady => IsSupported && ConnectionService.IsReady;

        /// <summary>
        /// True while the private vault is the one shown.
        /// </summary>
        public static bool IsCurrent => UIService.ViewMode == ViewMode.MyVault;

        private static ConnectionVault Vault => IsReady ? DataSourceManager.LocalDataSource.PrivateVault : new ConnectionVault();

        public static Connection[] Connections => Vault.Connections;

        public static Connection[] ConnectionsCache => Vault.Connections;

        public static Connection[] ConnectionWithSubConnections => Vault.ConnectionWithSubConnections;

        public static Connection[] CredentialsAndCredentialDataEntries => Vault.CredentialsAndCredentialDataEntries;

        public static void Refresh()
        {
            ConnectionService.RefreshConnections();
        }

        public static Connection FindConnection(string id)
        {
            return Guid.TryParse(id, out var guid) ? Vault.FindConnection(guid) : null;
        }

        public static Connection FindConnectionGroup(string groupName, bool allowNull)
        {
            return Vault.FindConnectionGroup(groupName, allowNull);
        }
    }
}
