/*
 * Edits the host, IP and host credentials of server, workstation, device and printer groups, the
 * four descriptors this editor is registered for. The constructor fills the entries from the
 * connection, and Save writes them back. OptionChanged listens for the credential source announced
 * by the general settings page and enables the grpCredentialConnectionID widgets only when that
 * mode is None. Save blanks any entry in that group that is disabled, so its value is not kept.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupServerConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupWorkstationConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupDeviceConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupPrinterConnectionTypeDescriptor))]
    public class PrinterGroupSettingsView : Gtk.Grid, ISettingPage, IOptionChangeAware
    {
        /// <summary>
        /// The connection Save writes to, kept from the constructor.
        /// </summary>
        private Connection conn;

        [Gtk.Builder.Object] private readonly Gtk.Entry txtDomain;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtPassword;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtHost;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtIp;
        [Gtk.Builder.Object] private readonly Gtk.Image imgShowPassword;
        [Gtk.Builder.Object] private readonly Gtk.Image imgBtnPasswordGen;
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup grpCredentialConnectionID;

        public PrinterGroupSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder(@"Views.Connections.GroupSettings.PrinterGroupSettingsView"))
        {
        }

        private PrinterGroupSettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // builder autoconnect agaisnt this instance
            builder.Autoconnect(this);

            // translate all widgets
            this.Translate();

            this.conn = connection;

            // Starts with the icon the toggle uses while the password is hidden.
            this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;

            this.LoadSettings(connection);
        }

        private void LoadSettings(Connection connection)
        {
            this.txtHost.Text = connection.GroupDetails.Host;
            this.txtIp.Text = connection.GroupDetails.IP;
            this.txtUsername.Text = connection.HostUserName;
            this.txtPassword.Text = connection.HostPassword;
            this.txtDomain.Text = connection.HostDomain;
        }

        /// <summary>
        /// Swaps both the password visibility and the icon, so the icon always shows the action the
        /// next click will take.
        /// </summary>
        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            if (this.txtPassword.Visibility)
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                this.txtPassword.Visibility = false;
            }
            else
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                this.txtPassword.Visibility = true;
            }           
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var res = UIManager.ShowPasswordGenerator(true, null);
            // An empty or null result, such as a closed generator, keeps the current password.
            this.txtPassword.Text = !string.IsNullOrEmpty(res) ? res : this.txtPassword.Text;
        }

        private void ShowPossibleHost(object sender, EventArgs args)
        {   
        }

        public bool Save()
        {
            // Entries that OptionChanged disabled are emptied before saving, so their old host
            // credentials are stored as empty strings.
            foreach (var child in this.grpCredentialConnectionID.Widgets)
            {
                if (child is Gtk.Entry entry)
                {
                    entry.Text = entry.Sensitive ? entry.Text : string.Empty;
                }
            }

            this.conn.GroupDetails.Host = this.txtHost.Text;
            this.conn.GroupDetails.IP = this.txtIp.Text;
            this.conn.HostDomain = this.txtDomain.Text;
            this.conn.HostUserName = this.txtUsername.Text;
            this.conn.HostPassword = this.txtPassword.Text;
            return true;
        }

        /// <summary>
        /// Reacts only to the "CredentialConnectionID" option carrying a CredentialSourceMode and
        /// ignores any other name or value type.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            if (optionName == "CredentialConnectionID" && option is CredentialSourceMode)
            {
                var mode = (CredentialSourceMode)option;

                foreach (var child in this.grpCredentialConnectionID.Widgets)
                {
                    child.Sensitive = mode == CredentialSourceMode.None;
                }
            }
        }
    }
}
