/*
 * Gives credential entries their pages. The general page reuses BaseGeneralSettingsView unchanged.
 * The API key page is chosen through its EditorForTypeDescriptor attribute, which
 * SettingsViewFactory matches against the descriptor's type. That page is a two-column grid of
 * labels and entries filled from connection.Credentials. Save copies the three texts back into the
 * credentials.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The general page of a credential entry: name and folder (the fields of its type are on the type's page).
    /// </summary>
    public class CredentialGeneralSettingsView : BaseGeneralSettingsView
    {
        /// <summary>
        /// The entry and its group are passed straight to the base page, which supplies all of this
        /// page's fields.
        /// </summary>
        public CredentialGeneralSettingsView(Connection connection, string group) : base(connection, group)
        {
        }
    }

    /// <summary>
    /// The page of an API key credential: the API id, key and URL.
    /// </summary>
    [EditorForTypeDescriptor(typeof(ApiKeyCredentialResolverConnectionTypeDescriptor))]
    public class ApiKeyCredentialSettingsView : Grid, ISettingPage
    {
        private readonly Connection connection;
        private readonly Entry txtApiID;
        private readonly Entry txtApiKey;
        private readonly Entry txtUrl;

        public ApiKeyCredentialSettingsView(Connection connection)
        {
            this.connection = connection;
            RowSpacing = 6;
            ColumnSpacing = 12;
            BorderWidth = 12;
            // Rows 0, 1 and 2 hold the id, key and URL. Only the key is passed visible false, so
            // it is the one shown masked.
            txtApiID = Add(0, Daldevel.RemoteDesktopManager.Properties.UIResources.lblApiID, connection.Credentials.APIID, true);
            txtApiKey = Add(1, Daldevel.RemoteDesktopManager.Properties.UIResources.lblApiKey, connection.Credentials.APIKey, false);
            txtUrl = Add(2, Daldevel.RemoteDesktopManager.Properties.UIResources.lblUrl, connection.Credentials.APIUrl, true);
            // The grid is not a ConnectionTabSettingsView, so it shows its own widgets here;
            // otherwise they would stay hidden.
            ShowAll();
        }

        public bool Save()
        {
            // Values are stored exactly as typed; a credential that was null is saved back as an
            // empty string.
            connection.Credentials.APIID = txtApiID.Text;
            connection.Credentials.APIKey = txtApiKey.Text;
            connection.Credentials.APIUrl = txtUrl.Text;
            return true;
        }

        /// <summary>
        /// Puts the label in column 0 and the entry in column 1 of the given row. Hexpand makes the
        /// entry take the spare width. The entry is returned so the constructor can keep it for
        /// Save.
        /// </summary>
        private Entry Add(int row, string label, string value, bool visible)
        {
            var entry = new Entry(value ?? string.Empty) { Visibility = visible, Hexpand = true };
            Attach(new Label(label) { Xalign = 0 }, 0, row, 1, 1);
            Attach(entry, 1, row, 1, 1);
            return entry;
        }
    }
}
