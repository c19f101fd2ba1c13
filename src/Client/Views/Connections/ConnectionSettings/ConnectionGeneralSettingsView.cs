/*
 * Adds host, port, user name, password and an embedded-terminal check below the base rows, but
 * only for the Putty connection type. For every other type it adds nothing, its fields stay null,
 * and SaveFields writes nothing.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// The general page of a session: name, folder, and for a PuTTY session its host, credentials and whether it opens in the embedded terminal.
    /// </summary>
    public class ConnectionGeneralSettingsView : BaseGeneralSettingsView
    {
        private readonly Entry txtHost;
        private readonly SpinButton spinPort;
        private readonly Entry txtUsername;
        private readonly Entry txtPassword;
        private readonly CheckButton chkEmbedded;

        public ConnectionGeneralSettingsView(Connection connection, string group) : base(connection, group)
        {
            // The early return leaves all five fields null, which SaveFields detects through
            // txtHost.
            if (connection.ConnectionType != ConnectionType.Putty)
            {
                return;
            }

            txtHost = AddEntry("Host", connection.Putty.Host);
            spinPort = new SpinButton(0, 65535, 1) { Value = connection.Putty.Port };
            AddRow("Port", spinPort);
            txtUsername = AddEntry("User name", connection.Putty.Username);
            txtPassword = AddEntry("Password", connection.Putty.Password, true);
            // SubMode 2 marks the embedded terminal. Saving writes 2 when this is checked and 0
            // otherwise, so any other SubMode value becomes 0 once the page is saved unchecked.
            chkEmbedded = new CheckButton("Open in the embedded terminal") { Active = connection.SubMode == 2 };
            AddRow(string.Empty, chkEmbedded);
        }

        protected override void SaveFields()
        {
            if (txtHost == null)
            {
                return;
            }

            Connection.Putty.Host = txtHost.Text;
            Connection.Putty.Port = spinPort.ValueAsInt;
            Connection.Putty.Username = txtUsername.Text;
            Connection.Putty.Password = txtPassword.Text;
            Connection.SubMode = chkEmbedded.Active ? 2 : 0;
        }
    }
}
