/*
 * Offers four search options as check items. Each item starts from the option's current value.
 * When toggled, it writes the option, saves the options and reapplies the main window's filter.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// The options of the search box.
    /// </summary>
    public class SearchMenu : Menu
    {
        public SearchMenu()
        {
            var options = OptionManager.Options;
            // The setter lambdas write into the options object read once above, not into a fresh
            // OptionManager.Options.
            Add("Filter only on Enter key", options.FilterTreeListOnlyOnEnterKeySearchOption, value => options.FilterTreeListOnlyOnEnterKeySearchOption = value);
            Add("Include sub connections", options.IncludeSubConnectionsInFilter, value => options.IncludeSubConnectionsInFilter = value);
            Add("Favorites only", options.IncludeOnlyFavoriteOnlyInFilter, value => options.IncludeOnlyFavoriteOnlyInFilter = value);
            Add("Disable smart auto expand", options.DisableSmartAutoExpandFilter, value => options.DisableSmartAutoExpandFilter = value);
            ShowAll();
        }

        private void Add(string label, bool active, Action<bool> setOption)
        {
            var item = new CheckMenuItem(label) { Active = active };
            item.Toggled += (sender, args) =>
            {
                setOption(item.Active);
                // Saving happens on every toggle, before the filter is reapplied, so the new value
                // is stored even if no main window is set.
                OptionManager.SaveOptions(false);
                UIService.FrmMain?.ApplyFilter();
            };
            Append(item);
        }
    }
}
