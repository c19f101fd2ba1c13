/*
 * Edits the X11 forwarding options of an SSH connection. The constructor fills the checkbox,
 * protocol combo and text entries from connection.Terminal, and Save copies them back. Toggling
 * the checkbox enables or disables the grid of detail fields. The browse handler lets the user
 * pick the authority file with a file dialog.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsX11ForwardingView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// Column of protocolStore that holds the X11AuthenticationProtocol value of each row.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        [Builder.Object]
        private readonly CheckButton ckbEnableX11Forwarding;
        [Builder.Object]
        private readonly Grid grid;
        [Builder.Object]
        private readonly Entry txtXDisplayLocation;
        [Builder.Object]
        private readonly ComboBox cbProtocol;
        [Builder.Object]
        private readonly ListStore protocolStore;
        [Builder.Object]
        private readonly Entry txtXAuthorityFile;

        public SshShellConnectionSettingsX11ForwardingView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsX11ForwardingView")) { }

        private SshShellConnectionSettingsX11ForwardingView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            LoadSettings(connection);
        }

        public override bool Save(Connection connection)
        {
            // Without a selected protocol Save fails before writing any field, so the connection
            // is left untouched.
            if (!cbProtocol.GetActiveIter(out TreeIter selectedProtocolType))
                return false;

            connection.Terminal.X11Protocol = (X11AuthenticationProtocol)protocolStore.GetValue(selectedProtocolType, COMBOBOX_INDEX_VALUE);
            connection.Terminal.UseX11Forwarding = ckbEnableX11Forwarding.Active;
            connection.Terminal.X11DisplayLocation = txtXDisplayLocation.Text;
            connection.Terminal.X11AuthorityFilePath = txtXAuthorityFile.Text;
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            // The predicate compares each value with the stored protocol, and
            // X11AuthenticationProtocol.Custom is passed as an extra argument to
            // PopulateLocalized.
            cbProtocol.PopulateLocalized(c => c == connection.Terminal.X11Protocol, X11AuthenticationProtocol.Custom);
            ckbEnableX11Forwarding.Active = connection.Terminal.UseX11Forwarding;
            txtXDisplayLocation.Text = connection.Terminal.X11DisplayLocation;
            txtXAuthorityFile.Text = connection.Terminal.X11AuthorityFilePath;
        }

        private void OnEnableForwardingToggle(object sender, EventArgs args)
        {
            // Only the grid's sensitivity changes; the entries keep their text, and Save stores it
            // even when forwarding is off.
            grid.Sensitive = ckbEnableX11Forwarding.Active;
        }

        private void OnBrowseAuthorityFile(object sender, EventArgs args)
        {
            // The dialog is parented to the current modal window and opens in the user's home
            // folder. The entry changes only on Accept, and Destroy runs on every path out of Run.
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
                                               UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            if (dialog.Run() == (int)ResponseType.Accept)
                txtXAuthorityFile.Text = dialog.Filename;
            dialog.Destroy();
        }
    }
}
