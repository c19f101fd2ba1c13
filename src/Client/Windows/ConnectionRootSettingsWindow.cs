/*
 * Supplies only the root General page, which receives the IsNew flag. Page selection, saving and
 * option dispatch are left to the base settings window.
 */
using Gtk;
using Client.Views.Connections.RootSettings;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;

namespace Client.Windows
{
    public sealed class ConnectionRootSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionRootSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
            : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }
		
        protected override Widget GetGeneralSettings()
        {
            return new RootGeneralSettingsView(this.Connection, this.IsNew);
        }
    }
}
