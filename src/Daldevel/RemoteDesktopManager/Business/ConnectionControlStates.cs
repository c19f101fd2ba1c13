using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What can be done with the selection of a connection source.
    /// </summary>
    public class ConnectionControlStates
    {
        public ConnectionControlStates(IConnectionSource source)
        {
            // Nothing can be added, edited or renamed while the service is not ready or the
            // application is locked.
            var ready = ConnectionService.IsReady && !LockService.IsLocked;
            var connection = source?.CurrentConnection;
            // A null source counts as no folder and no root selected.
            var isGroup = source?.IsGroupSelected == true;

            CanAdd = ready && SecurityManager.AllowAdd;
            // A folder or the root can be edited whenever the service is ready; other entries need
            // the security manager's consent. Renaming does not include the root case.
            CanEdit = ready && (isGroup || source?.IsConnectionRootSelected == true || SecurityManager.EnableEdit(connection));
            CanRename = ready && (isGroup || SecurityManager.EnableEdit(connection));
            IsAllowedByPrivateVaultCredentialPolicy = true;
        }

        public bool CanAdd { get; }

        public bool CanEdit { get; }

        public bool CanRename { get; }

        /// <summary>
        /// The local data source sets no policy on the credentials of the private vault.
        /// </summary>
        public bool IsAllowedByPrivateVaultCredentialPolicy { get; }
    }

    /// <summary>
    /// A connection source made of given entries (e.g. an entry about to be added).
    /// </summary>
    public class VirtualConnectionSource : IConnectionSource
    {
        /// <summary>
        /// The connections array must not be null, because CurrentConnection reads its Length.
        /// </summary>
        public VirtualConnectionSource(Connection[] connections)
        {
            CurrentConnections = connections;
        }

        /// <summary>
        /// Null when no entries were given; otherwise the first entry is taken as current.
        /// </summary>
        public Connection CurrentConnection => CurrentConnections.Length == 0 ? null : CurrentConnections[0];

        public Connection[] CurrentConnections { get; }

        public Connection[] CurrentConnectionsWithGroups => CurrentConnections;

        public string CurrentGroup => CurrentConnection?.GroupMain;

        public bool IsConnectionRootSelected => false;

        public bool IsGroupSelected => false;
    }
}
