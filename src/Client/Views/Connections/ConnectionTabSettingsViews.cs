/*
 * Builds the tabs of an entry's settings window as vertical GTK boxes with 6 px spacing and a 12
 * px border, and the base class shows each tab's widgets once the tab is placed in the window.
 * Each subclass takes the entry in its constructor and packs its own widgets there. The pages that
 * implement ISettingPage copy the entry's values into their widgets at construction and write them
 * back only when Save is called. Until then the entry is left as it was. Save returns true in
 * every case, with no check of what was typed. A null text value is shown as an empty string, so
 * saving afterwards stores an empty string in its place.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// A tab of the settings window whose concern holds no field of the entry in this client.
    /// </summary>
    public abstract class ConnectionTabSettingsView : Box
    {
        /// <summary>
        /// Orientation.Vertical with spacing 6 stacks the children top to bottom with 6 pixels
        /// between them; every subclass inherits this layout.
        /// </summary>
        protected ConnectionTabSettingsView() : base(Orientation.Vertical, 6)
        {
            BorderWidth = 12;
        }

        /// <summary>
        /// Shows its fields once added to the settings window (they are built in code, hidden).
        /// </summary>
        protected override void OnParentSet(Widget previousParent)
        {
            // GTK raises this whenever the parent changes, including when the tab is removed and
            // the parent becomes null, so ShowAll runs on removal too.
            base.OnParentSet(previousParent);
            ShowAll();
        }
    }

    public class ConnectionUserInterfaceSettingsView : ConnectionTabSettingsView
    {
        public ConnectionUserInterfaceSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionCustomFieldsSettingsView : ConnectionTabSettingsView
    {
        public ConnectionCustomFieldsSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionRootUserInterfaceSettingsView : ConnectionTabSettingsView
    {
        public ConnectionRootUserInterfaceSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionPermissionsSettingsView : ConnectionTabSettingsView
    {
        public ConnectionPermissionsSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionPasswordManagementSettingsView : ConnectionTabSettingsView
    {
        public ConnectionPasswordManagementSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionSessionRecordingSettingsView : ConnectionTabSettingsView
    {
        public ConnectionSessionRecordingSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionRootSettingsView : ConnectionTabSettingsView
    {
        public ConnectionRootSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionDataEntryLogSettingsView : ConnectionTabSettingsView
    {
        public ConnectionDataEntryLogSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionVPNLogSettingsView : ConnectionTabSettingsView
    {
        public ConnectionVPNLogSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionSessionLogSettingsView : ConnectionTabSettingsView
    {
        public ConnectionSessionLogSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionAdvancedSettingsView : ConnectionTabSettingsView
    {
        public ConnectionAdvancedSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionHomePageSettingsView : ConnectionTabSettingsView
    {
        public ConnectionHomePageSettingsView(Connection connection)
        {
        }
    }

    public class ConnectionWakeOnLanSettingsView : ConnectionTabSettingsView
    {
        public ConnectionWakeOnLanSettingsView(Connection connection)
        {
        }
    }

    /// <summary>
    /// The sub connections of the entry.
    /// </summary>
    public class ConnectionSubConnectionsSettingsView : ConnectionTabSettingsView
    {
        public ConnectionSubConnectionsSettingsView(Connection connection)
        {
            // Adds one left-aligned label per child, in the order of connection.Children; with no
            // children the tab stays empty. The false, false flags keep each label at its natural
            // height instead of spreading the labels over the tab.
            foreach (var child in connection.Children)
            {
                PackStart(new Label(child.Name) { Xalign = 0 }, false, false, 0);
            }
        }
    }

    /// <summary>
    /// The description of the entry.
    /// </summary>
    public class ConnectionMoreInformationSettingsView : ConnectionTabSettingsView, ISettingPage
    {
        private readonly Connection connection;
        private readonly TextView txtDescription = new TextView { WrapMode = WrapMode.Word };

        public ConnectionMoreInformationSettingsView(Connection connection)
        {
            this.connection = connection;
            // A null description is shown as empty, so Save later writes an empty string where
            // there was null.
            txtDescription.Buffer.Text = connection.Description ?? string.Empty;
            // Expand and fill are both true so the text area takes the whole tab, and the scrolled
            // window lets a long description scroll instead of growing the window.
            PackStart(new ScrolledWindow { txtDescription }, true, true, 0);
        }

        public bool Save()
        {
            // The buffer text is stored as typed, trailing newlines included.
            connection.Description = txtDescription.Buffer.Text;
            return true;
        }
    }

    /// <summary>
    /// What opening the entry asks first: a message with its passcode, and a comment (required or not, with a ticket number or not).
    /// </summary>
    public class ConnectionSecuritySettingsView : ConnectionTabSettingsView, ISettingPage
    {
        private readonly Connection connection;
        private readonly Entry txtMessage = new Entry();
        /// <summary>
        /// Visibility false shows the passcode as masked characters while it is typed.
        /// </summary>
        private readonly Entry txtPassCode = new Entry { Visibility = false };
        private readonly CheckButton chkCommentPrompt = new CheckButton("Ask for a comment when opening");
        private readonly CheckButton chkCommentRequired = new CheckButton("The comment is required");
        private readonly CheckButton chkTicketRequired = new CheckButton("The ticket number is required");

        public ConnectionSecuritySettingsView(Connection connection)
        {
            this.connection = connection;
            // The message and passcode are read from connection.Events, while the three comment
            // flags are read from the connection itself; Save writes each value back to the same
            // place it was read from.
            txtMessage.Text = connection.Events.BeforeConnectionPromptMessage ?? string.Empty;
            txtPassCode.Text = connection.Events.BeforeConnectionPassCode ?? string.Empty;
            chkCommentPrompt.Active = connection.OpenCommentPrompt;
            chkCommentRequired.Active = connection.OpenCommentRequired;
            chkTicketRequired.Active = connection.OpenCommentTicketRequired;

            PackStart(new Label("Message before opening") { Xalign = 0 }, false, false, 0);
            PackStart(txtMessage, false, false, 0);
            PackStart(new Label("Passcode") { Xalign = 0 }, false, false, 0);
            PackStart(txtPassCode, false, false, 0);
            PackStart(chkCommentPrompt, false, false, 0);
            PackStart(chkCommentRequired, false, false, 0);
            PackStart(chkTicketRequired, false, false, 0);
        }

        public bool Save()
        {
            // All five values are written on every save. The three check buttons are stored
            // independently, so "required" can be saved on while the prompt itself is off.
            connection.Events.BeforeConnectionPromptMessage = txtMessage.Text;
            connection.Events.BeforeConnectionPassCode = txtPassCode.Text;
            connection.OpenCommentPrompt = chkCommentPrompt.Active;
            connection.OpenCommentRequired = chkCommentRequired.Active;
            connection.OpenCommentTicketRequired = chkTicketRequired.Active;
            return true;
        }
    }
}
