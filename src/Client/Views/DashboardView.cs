/*
 * Shows the selected entry's name in bold, its folder and its description. ShowConnection is
 * called with the entry, or with null to clear all three labels.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views
{
    /// <summary>
    /// The first tab: the selected entry's name, folder and description.
    /// </summary>
    public class DashboardView : Box
    {
        private readonly Label lblName = new Label { Xalign = 0 };
        private readonly Label lblFolder = new Label { Xalign = 0 };
        private readonly Label lblDescription = new Label { Xalign = 0, Wrap = true };

        public DashboardView() : base(Orientation.Vertical, 6)
        {
            BorderWidth = 12;
            PackStart(lblName, false, false, 0);
            PackStart(lblFolder, false, false, 0);
            PackStart(lblDescription, false, false, 0);
            ShowAll();
        }

        public void ShowConnection(Connection connection)
        {
            // The name is escaped because Markup is parsed. A name such as "A&B" would otherwise
            // be invalid markup.
            lblName.Markup = "<b>" + GLib.Markup.EscapeText(connection?.Name ?? string.Empty) + "</b>";
            // For a folder the parent folder's name is shown. For any other entry GroupMain is
            // shown.
            lblFolder.Text = connection == null ? string.Empty : connection.ConnectionType == ConnectionType.Group ? connection.ParentGroupName : connection.GroupMain;
            lblDescription.Text = connection?.Description ?? string.Empty;
        }
    }
}
