/*
 * Supplies the General page for ordinary connections. The page receives the connection's group, or
 * the connection's own name when the group is an empty string.
 */
using Client.Views.Connections.ConnectionSettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
    public sealed class ConnectionSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
            : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }

        protected override Widget GetGeneralSettings()
        {
            // Only an exact empty string falls back to the name; for example, Group "" passes
            // Name, while a null Group is passed through unchanged.
            return new ConnectionGeneralSettingsView(this.Connection, this.Connection.Group == string.Empty ? this.Connection.Name : this.Connection.Group);
        }
    }
}
