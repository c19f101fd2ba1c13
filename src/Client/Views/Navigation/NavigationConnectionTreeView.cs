/*
 * Shows the entries of a vault as a tree. The constructor builds a GTK tree over a filtered
 * TreeStore with an icon and a text column. It wraps that native tree in a ConnectionTreeView,
 * which does the loading and selection work. Double-click opens entries, and selection changes
 * refresh the main window's control states. The refresh methods reload ConnectionService, and the
 * private subclass reloads PrivateConnectionService instead.
 */
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Navigation
{
    /// <summary>
    /// The vault's tree of entries in the navigation panel.
    /// </summary>
    public class NavigationConnectionTreeView : ScrolledWindow
    {
        public NavigationConnectionTreeView() : this(ConnectionViewMode.Normal)
        {
        }

        protected NavigationConnectionTreeView(ConnectionViewMode viewMode)
        {
            var store = new TreeStore(typeof(Pixbuf), typeof(string), typeof(object), typeof(bool));
            // A null root path makes the filter show the whole store.
            var treeView = new TreeView(new TreeModelFilter(store, null)) { HeadersVisible = false };
            var column = new TreeViewColumn();
            var image = new CellRendererPixbuf();
            var text = new CellRendererText();
            column.PackStart(image, false);
            column.AddAttribute(image, "pixbuf", 0);
            column.PackStart(text, true);
            column.AddAttribute(text, "text", 1);
            treeView.AppendColumn(column);

            // ConnectionTreeView is built on the same native tree through its Handle, so it is
            // that wrapper, not treeView, that is added to the scrolled window.
            ConnectionTree = new ConnectionTreeView(treeView.Handle) { ViewMode = viewMode };
            ConnectionTree.Selection.Mode = SelectionMode.Multiple;
            ConnectionTree.OnDoubleClick = source =>
            {
                // Double-clicking a folder or the root opens nothing; only entries are opened.
                if (!source.IsGroupSelected && !source.IsConnectionRootSelected)
                {
                    ActionManager.OpenConnection(source.CurrentConnection);
                }
            };
            // The null-conditional call does nothing while there is no main window.
            ConnectionTree.OnSelectionChange = source => UIService.FrmMain?.SetControlStates();
            Add(ConnectionTree);
            ShowAll();
        }

        public ConnectionTreeView ConnectionTree { get; }

        /// <summary>
        /// Reads the data source again and shows its entries.
        /// </summary>
        public void ChangeDatasource()
        {
            // Reloads the service and then the tree, passing true for saveState.
            // RefreshDataSources reloads only the service, so its caller must call
            // RefreshRepositories for the tree to change.
            ConnectionService.RefreshConnections();
            RefreshRepositories(true);
        }

        public void RefreshDataSources()
        {
            ConnectionService.RefreshConnections();
        }

        public void RefreshRepositories(bool saveState)
        {
            ConnectionTree.LoadConnectionList(ConnectionService.Connections, saveState);
        }
    }

    /// <summary>
    /// The private vault's tree ("My vault").
    /// </summary>
    public class NavigationPersonalConnectionTreeView : NavigationConnectionTreeView
    {
        public NavigationPersonalConnectionTreeView() : base(ConnectionViewMode.Private)
        {
        }

        public void LoadPersonalConnections()
        {
            PrivateConnectionService.Refresh();
            // This overload is called without a saveState argument.
            ConnectionTree.LoadConnectionList(PrivateConnectionService.Connections);
        }
    }
}
