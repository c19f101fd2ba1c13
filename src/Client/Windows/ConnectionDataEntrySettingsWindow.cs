/*
 * Supplies only the data-entry General page, built from the connection and its group. Page
 * selection, saving and option dispatch are left to the base settings window.
 */
using Gtk;

using Client.Views.Connections.DataEntrySettings;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
    public sealed class ConnectionDataEntrySettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionDataEntrySettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
            : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }
		
        protected override Widget GetGeneralSettings()
        {
            return new DataEntryGeneralSettingsView(this.Connection, this.Connection.Group);
        }
    }
}
