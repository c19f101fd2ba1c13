/*
 * Shows the given entries in a one-column list inside a modal dialog and exposes the row the user
 * picked. Each row stores the display name in column 0 and the Connection itself in column 1,
 * which SelectedConnection reads back. Activating a row, by double-click or Enter, responds Ok.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Windows.Master
{
    /// <summary>
    /// Lists entries and lets the user pick one.
    /// </summary>
    public class SelectEntryDialog : Dialog
    {
        private readonly TreeView list;

        public SelectEntryDialog(Connection[] connections)
            : base("Select an entry", UIService.GetCurrentModalWindow(), DialogFlags.Modal, "Cancel", ResponseType.Cancel, "OK", ResponseType.Ok)
        {
            var store = new ListStore(typeof(string), typeof(Connection));
            foreach (var connection in connections)
            {
                store.AppendValues(connection.NameFull, connection);
            }

            list = new TreeView(store) { HeadersVisible = false };
            list.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
            // Preselects the first row so OK works without a click. With an empty array there is
            // no such row, and SelectedConnection stays null.
            list.Selection.SelectPath(new TreePath("0"));
            list.RowActivated += (sender, args) => Respond(ResponseType.Ok);
            SetDefaultSize(360, 240);
            ContentArea.PackStart(new ScrolledWindow { list }, true, true, 0);
            ContentArea.ShowAll();
        }

        /// <summary>
        /// Null when no row is selected or when column 1 holds no Connection.
        /// </summary>
        public Connection SelectedConnection => list.Selection.GetSelected(out var model, out var iter) ? model.GetValue(iter, 1) as Connection : null;
    }
}
