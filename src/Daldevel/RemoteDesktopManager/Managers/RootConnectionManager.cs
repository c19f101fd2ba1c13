using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Exceptions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The root entry of the current data source (its settings and name in the tree).
    /// </summary>
    public static class RootConnectionManager
    {
        public const string DEFAULT_ROOT_NAME = "Root";

        /// <summary>
        /// Throws RootException rather than returning null when there is no local data source or it
        /// is not ready. Callers must check first or catch it.
        /// </summary>
        public static Connection RootConnection
        {
            get
            {
                var dataSource = DataSourceManager.LocalDataSource;
                if (dataSource == null || !dataSource.IsReady)
                {
                    throw new RootException("The data source is not open.");
                }

                return dataSource.Root;
            }
        }
    }

    public static class FavoriteManager
    {
        /// <summary>
        /// The favorite entries of the vault.
        /// </summary>
        public static Connection[] GetFavorites(FavoriteView view)
        {
            // Returns every favorite entry, sub connections included, whatever the view.
            return Kernel.ConnectionService.ConnectionWithSubConnections.Where(c => c.IsFavorite).ToArray();
        }
    }

    /// <summary>
    /// The local data source has no repositories and is never offline.
    /// </summary>
    public static class RepositoryManager
    {
        public static bool IsLocked => false;
    }

    public static class OfflineManager
    {
        /// <summary>
        /// Always false, so IsOnlineOrWritableOffline is always true.
        /// </summary>
        public static bool IsOffline => false;

        public static bool IsOnlineOrWritableOffline => !IsOffline;
    }
}
