/*
 * Edits the CyberArk user name and password kept in the user settings. The constructor fills both
 * entries from DataSourceService.UserSettings, and OK writes them back, saves the user settings
 * and responds Ok. Cancel responds Cancel and hides without writing anything, so edits are
 * discarded.
 */
using System;

using Gdk;

using Gtk;

using Client.Helpers;
using Client.Windows.Master;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class CyberArkMyAccountSettingsWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;

        [Builder.Object] private readonly Label lblTitle;

        public CyberArkMyAccountSettingsWindow()
            : this(BuilderHelper.CreateBuilder("Windows.CyberArkMyAccountSettingsWindow"))
        {
        }

        private CyberArkMyAccountSettingsWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.lblTitle.Text = BusinessResources.CredentialResolverConnectionType_CyberArk;

            this.txtUsername.Text = DataSourceService.UserSettings.CyberArkUsername;
            this.txtPassword.Text = DataSourceService.UserSettings.CyberArkPassword;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(Gtk.ResponseType.Cancel);
            this.Hide();
        }

        private void OnBtnOkClicked(object sender, EventArgs args)
        {
            // Both values are copied from the entries exactly as they stand, so a cleared field
            // stores an empty value.
            DataSourceService.UserSettings.CyberArkUsername = this.txtUsername.Text;
            DataSourceService.UserSettings.CyberArkPassword = this.txtPassword.Text;

            DataSourceService.SaveUserSettings();

            this.Respond(Gtk.ResponseType.Ok);
        }
    }
}
