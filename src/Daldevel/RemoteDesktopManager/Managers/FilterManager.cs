using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Which entries the filter of the main window shows.
    /// </summary>
    public static class FilterManager
    {
        public static string LastAppliedFilter { get; set; }

        /// <summary>
        /// An entry is included when its name contains the filter text (any case), and, when the option asks
        /// for favorites only, when it is a favorite. The root (no entry) is included when there is no filter.
        /// </summary>
        public static bool Include(Connection connection, bool ignoreFavorites)
        {
            // No main window means no filter text, so every entry passes the name test.
            var filter = UIService.FrmMain?.FilterText;
            if (connection == null)
            {
                return string.IsNullOrEmpty(filter);
            }

            // ignoreFavorites true skips the favorites-only option.
            if (!ignoreFavorites && OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter && !connection.IsFavorite)
            {
                return false;
            }

            // E.g. filter "web" keeps "My WebServer". An entry with no name is tested as empty
            // text.
            return string.IsNullOrEmpty(filter) || (connection.Name ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public static class ConnectionStateManager
    {
        /// <summary>
        /// The states of the entries (connected, ...) are read from the opened sessions when the tree loads: nothing is kept to refresh.
        /// </summary>
        public static void RefreshConnectionStates()
        {
        }
    }
}
