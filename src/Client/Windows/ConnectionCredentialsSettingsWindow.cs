/*
 * Settings window for credential entries that supplies the credential General page. Save stamps
 * the chosen descriptor's credential type and subtype onto Connection.Credentials, then runs the
 * base Save.
 */
using Gtk;
using Client.Views.Connections.CredentialSettings;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
    public sealed class ConnectionCredentialsSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionCredentialsSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
            : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }
		
        protected override Widget GetGeneralSettings()
        {
            return new CredentialGeneralSettingsView(this.Connection, this.Connection.Group);
        }

        protected override void Save()
        {
            // Written before base.Save, so it reflects the type picked through the change-type
            // dialog. It stays set even if a page then fails and the window remains open.
            this.Connection.Credentials.CredentialType = CredentialResolverConnectionTypeDescriptor.ToCredentialResolverConnectionType(this.Descriptor.TypeValue);
            this.Connection.Credentials.ConnectionSubType = this.Descriptor.SubType;

            base.Save();
        }
    }
}
