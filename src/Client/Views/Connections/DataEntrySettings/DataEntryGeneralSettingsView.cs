/*
 * Adds a URL, a user name and a password to the base general page of a data entry. Which pair of
 * DataEntry fields these edit depends on whether the entry is a web entry. The constructor works
 * this out once into isWeb and SaveFields reuses it, so the values are written back to the same
 * pair they were read from.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    /// <summary>
    /// The general page of a data entry: name, folder, URL and the credentials of its type (web or account).
    /// </summary>
    public class DataEntryGeneralSettingsView : BaseGeneralSettingsView
    {
        private readonly bool isWeb;
        private readonly Entry txtUrl;
        private readonly Entry txtUsername;
        private readonly Entry txtPassword;

        public DataEntryGeneralSettingsView(Connection connection, string group) : base(connection, group)
        {
            var dataEntry = connection.DataEntry;
            // With types [Account, Web], Any finds Web and the web user name and password are
            // edited. With no Web type, or an empty list, the plain UserName and Password are
            // used.
            isWeb = dataEntry.ConnectionTypes.Any(t => t.DataEntryConnectionType == DataEntryConnectionType.Web);
            txtUrl = AddEntry(UIResources.lblUrl, dataEntry.Url);
            txtUsername = AddEntry("User name", isWeb ? dataEntry.WebUserName : dataEntry.UserName);
            txtPassword = AddEntry("Password", isWeb ? dataEntry.WebPassword : dataEntry.Password, true);
        }

        protected override void SaveFields()
        {
            var dataEntry = Connection.DataEntry;
            // The URL is written whichever pair of credentials is in use.
            dataEntry.Url = txtUrl.Text;
            if (isWeb)
            {
                dataEntry.WebUserName = txtUsername.Text;
                dataEntry.WebPassword = txtPassword.Text;
            }
            else
            {
                dataEntry.UserName = txtUsername.Text;
                dataEntry.Password = txtPassword.Text;
            }
        }
    }
}
