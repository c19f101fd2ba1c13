/*
 * Supplies only the group General page, which receives the IsNew flag instead of a group name.
 * Everything else is left to the base settings window.
 */
using Gtk;
using Client.Views.Connections.GroupSettings;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
    public sealed class ConnectionGroupSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionGroupSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
            : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }
		
        protected override Widget GetGeneralSettings()
        {
            return new GroupGeneralSettingsView(this.Connection, this.IsNew);
        }
    }
}
