/*
 * Edits the general settings of a group connection: its name, parent folder, jump label, the
 * "allow add entry in group" flag and where its credentials come from. The constructor fills the
 * widgets from the Connection, loads the folder list and fills the credential-source combo.
 * Changing the source shows or hides the matching widgets, reloads the credential list for Source
 * and Personal, and announces the mode under "CredentialConnectionID" so other pages can react.
 * Save checks the name, asks about an existing group with the same path, clears every credential
 * field, then writes only the fields of the chosen source. Sources are stored as fixed ID strings,
 * which GetCredentialSource turns back into a mode when the view opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Client.Helpers;
using Client.Interfaces;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

using Pango;

using Utils = Daldevel.Utils;

namespace Client.Views.Connections.GroupSettings
{
    public class GroupGeneralSettingsView : Gtk.Grid, ISettingPage
    {
        /// <summary>
        /// Column of the cbCredentials store that holds the Connection object itself;
        /// LoadCredentials appends rows as (NameFull, connection), so column 0 holds the display
        /// text.
        /// </summary>
        private const int COLUMN_CREDENTIAL_VALUE = 1;
        /// <summary>
        /// Column of the cbCredentialSource model that holds the CredentialSourceMode value;
        /// GetCurrentCredentialSourceMode reads it back and casts it to the enum.
        /// </summary>
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;

        #region Private Properties

        /// <summary>
        /// These fields are set by builder.Autoconnect in the constructor and stay null until it
        /// runs.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.Button btnJump;
        [Gtk.Builder.Object] private readonly Gtk.Button butCredentialSettings;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbFolderList;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbCredentials;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbCredentialSource;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkAllowCredsReveal;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkAllowAddEntryInGroup;
        [Gtk.Builder.Object] private readonly Gtk.Image imgConnectionImage;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtName;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtUserVaultSearch;

        private Connection Connection { get; }
        /// <summary>
        /// Parent folder path of the group, which GetCompleteGroupName joins with the name when
        /// saving.
        /// </summary>
        private string Group { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the builder definition for this view by resource name and passes it to the private
        /// constructor.
        /// </summary>
        public GroupGeneralSettingsView(Connection connection, bool isNew) : this(connection, isNew, BuilderHelper.CreateBuilder(@"Views.Connections.GroupSettings.GroupGeneralSettingsView"))
        {

        }

        /// <summary>
        /// The Grid wraps the native handle of the builder's "MainWidget", and Autoconnect must run
        /// before any widget field is used.
        /// </summary>
        private GroupGeneralSettingsView(Connection connection, bool isNew, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // builder autoconnect agaisnt this instance
            builder.Autoconnect(this);

            // translate all widgets
            this.Translate();

            this.Connection = connection;
            // A new group uses connection.Group as its parent as it is; for an existing one the
            // parent is the directory part of Group, taken through FileService.GetDirectoryName.
            this.Group = isNew ? connection.Group : FileService.GetDirectoryName(connection.Group);
            this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            this.txtName.Text = connection.Name;
            this.chkAllowAddEntryInGroup.Active = this.Connection.GroupDetails.AllowAddEntryInGroup;

            // Runs after Connection is set, because LoadGroups compares each folder with
            // Connection.Group to select it.
            this.LoadGroups();
            switch (connection.Jump.JumpType)
            {
                // Every jump type other than Off and Inherited looks up the jump connection by ID;
                // if it is not found, the label falls back to lblSession.
                default:
                    var connectionJump = ConnectionManager.FindConnection(connection.Jump.ConnectionID);
                    this.btnJump.Label = connectionJump?.NameExpanded ?? UIResources.lblSession;
                    break;
                case JumpType.Off:
                    this.btnJump.Label = UIResources.lblOff;
                    break;
                case JumpType.Inherited:
                    this.btnJump.Label = UIResources.lblInherited;
                    break;
            }

            // Limits the credential text to 60 characters and cuts it at the start, so the end of
            // a long NameFull path stays visible.
            var textCell = this.cbCredentials.Cells[0] as Gtk.CellRendererText;
            if (textCell != null)
            {
                textCell.MaxWidthChars = 60;
                textCell.Ellipsize = EllipsizeMode.Start;
            }

            this.FillCredentialSource();
            this.txtUserVaultSearch.Text = Connection.CredentialPrivateVaultSearchString;                        
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shows the credential list only for Source and Personal, the search box only for
        /// UserVault, and the settings button for the four modes that have a settings action in
        /// OnCredentialSettings.
        /// </summary>
        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            var mode = GetCurrentCredentialSourceMode();
            this.cbCredentials.Visible = mode == CredentialSourceMode.Source || mode == CredentialSourceMode.Personal;
            this.txtUserVaultSearch.Visible = mode == CredentialSourceMode.UserVault;

            // will show if mode is MyPersonalCredentials, Embedded, Source, or Personal
            this.butCredentialSettings.Visible = mode == CredentialSourceMode.MyPersonalCredentials ||
                                                 mode == CredentialSourceMode.Embedded ||
                                                 mode == CredentialSourceMode.Source ||
                                                 mode == CredentialSourceMode.Personal;

            if (mode == CredentialSourceMode.Source || mode == CredentialSourceMode.Personal)
            {
                LoadCredentials(mode);
            }

            // Listeners such as PrinterGroupSettingsView.OptionChanged match this name and use the
            // mode to enable or disable their own widgets.
            OptionChangeManager.SignalChanges(this, "CredentialConnectionID", mode);
        }

        /// <summary>
        /// The button's action depends on the current source; any mode without a case here does
        /// nothing.
        /// </summary>
        private void OnCredentialSettings(object sender, EventArgs args)
        {
            switch (this.GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.None:
                    break;
                case CredentialSourceMode.Source:
                case CredentialSourceMode.Personal:
                    this.BrowseCredentials();
                    break;
                case CredentialSourceMode.Embedded:
                    this.EditEmbeddedCredentialEntry();
                    break;
                case CredentialSourceMode.MyPersonalCredentials:
                    ActionManager.EditMyPersonalCredentials();
                    break;
            }
        }

        private void OnConfigureJump(object sender, EventArgs args)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false when the name is empty or when the user declines a duplicate group. Name
        /// and AllowAddEntryInGroup are written before the duplicate check, so they are already
        /// changed on the Connection when false comes from that check.
        /// </summary>
        public bool Save()
        {
            var name = this.TrimName(this.txtName.Text);

            if (string.IsNullOrEmpty(name))
            {
                this.Connection.Name = name = string.Empty;
            }

            if (string.IsNullOrEmpty(name))
            {
                UIService.ShowValidationMessage(MsgResources.GroupNameIsRequired);
                return false;
            }

            this.Connection.Name = name;
            this.Connection.GroupDetails.AllowAddEntryInGroup = this.chkAllowAddEntryInGroup.Active;

            // Must come after Connection.Name is set, because GetCompleteGroupName builds the path
            // from Connection.Name.
            var newGroup = this.GetCompleteGroupName();

            var groups = ConnectionService.FindConnectionGroups(newGroup);
            if (groups != null)
            {
                // Each other group (different ID) with the same full path asks the user once. A
                // single No stops the save, so with two matches the user may be asked twice.
                foreach (var group in groups)
                {
                    if (group.ID != this.Connection.ID)
                    {
                        if (UIService.ShowYesNoQuestionMessage(MsgResources.DuplicateGroupExists) ==
                            System.Windows.Forms.DialogResult.No)
                        {
                            return false;
                        }
                    }
                }
            }

            // Every credential field is cleared before the switch, so only the fields the chosen
            // mode sets survive. Modes with no case, such as Default or Prompt, leave
            // CredentialConnectionID empty, and GetCredentialSource reads that as None.
            this.Connection.Group = newGroup;
            this.Connection.PersonalConnectionID = string.Empty;

            this.Connection.CredentialConnectionSavedPath = string.Empty;
            this.Connection.CredentialConnectionID = string.Empty;
            this.Connection.CredentialConnectionSavedPath = string.Empty;
            this.Connection.CredentialConnectionGroup = string.Empty;
            this.Connection.PersonalConnectionID = string.Empty;
            this.Connection.CredentialDynamicValue = string.Empty;
            this.Connection.CredentialDynamicDescription = string.Empty;
            this.Connection.CredentialPrivateVaultSearchString = string.Empty;
            this.Connection.CredentialInheritedMode = CredentialInheritedMode.FromParentGroup;
            this.Connection.PamCredentialID = string.Empty;
            this.Connection.PamCredentialName = string.Empty;

            switch (this.GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.None:
                    break;
                case CredentialSourceMode.Source:
                {
                    // Stores the chosen entry's ID and its NameFull; LoadCredentials later uses
                    // NameFull to select it again. With no selection both fields stay empty.
                    if (cbCredentials.GetActiveIter(out var iter))
                    {
                        var credentials = cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_VALUE) as Connection;
                        this.Connection.CredentialConnectionID = credentials?.ID.ToString() ?? string.Empty;
                        this.Connection.CredentialConnectionSavedPath = credentials?.NameFull ?? string.Empty;
                    }
                    break;
                }

                case CredentialSourceMode.Personal:
                {
                    // Personal writes a fixed marker ID into CredentialConnectionID and keeps the
                    // chosen entry's own ID in PersonalConnectionID.
                    this.Connection.CredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    if (cbCredentials.GetActiveIter(out var iterator))
                    {
                        var credentials = cbCredentials.Model.GetValue(iterator, COLUMN_CREDENTIAL_VALUE) as Connection;
                        this.Connection.PersonalConnectionID = credentials?.ID.ToString() ?? string.Empty;
                    }
                    break;
                }

                case CredentialSourceMode.Manual:
                    this.Connection.CredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                    break;

                case CredentialSourceMode.MyPersonalCredentials:
                    this.Connection.CredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                    break;

                case CredentialSourceMode.Embedded:
                    this.Connection.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                    break;
                case CredentialSourceMode.Inherited:
                case CredentialSourceMode.Personnel:
                    this.Connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                    break;
                case CredentialSourceMode.UserVault:
                    this.Connection.CredentialConnectionID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                    // Only UserVault keeps the search text; every other mode leaves it cleared
                    // from the step above.
                    this.Connection.CredentialPrivateVaultSearchString = this.txtUserVaultSearch.Text;
                    break;
                case CredentialSourceMode.AdvancedVaultSearch:
                    this.Connection.CredentialConnectionID = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
                    break;
            }

            return true;
        }

        /// <summary>
        /// Trim('\\') removes backslashes only at the two ends, then TrimEnd removes trailing
        /// whitespace. Example: "\Servers\ " loses the leading backslash, since the last character
        /// is a space, then the space, giving "Servers\".
        /// </summary>
        private string TrimName(string name)
        {
            return Utils.StringUtils.NullToEmpty(name).Trim('\\').TrimEnd();
        }

        /// <summary>
        /// Opens the browse dialog over shared or private credential entries, depending on whether
        /// the mode is Source, and selects the returned entry in cbCredentials by ID. It does
        /// nothing when the dialog returns null, when the model is not a ListStore, or when that
        /// entry is already selected.
        /// </summary>
        private void BrowseCredentials()
        {
            var mode = this.GetCurrentCredentialSourceMode();

            var selectedConnection = ActionManager.BrowseCredentials(mode == CredentialSourceMode.Source ? ConnectionService.CredentialsAndCredentialDataEntries : PrivateConnectionService.CredentialsAndCredentialDataEntries);
            if (selectedConnection != null)
            {
                var store = this.cbCredentials.Model as Gtk.ListStore;
                if (store == null)
                {
                    return;
                }

                if (this.cbCredentials.GetActiveIter(out var currentIter))
                {
                    if (selectedConnection.ID == ((Connection)store.GetValue(currentIter, COLUMN_CREDENTIAL_VALUE)).ID)
                    {
                        return;
                    }
                }

                var index = 0;
                // index++ walks rows 0, 1, 2 and so on until IterNthChild returns false past the
                // last row; if no row has the ID, the selection stays as it was.
                while(store.IterNthChild(out var iter, index++))
                {
                    var connection = (Connection) store.GetValue(iter, COLUMN_CREDENTIAL_VALUE);
                    if (selectedConnection.ID == connection.ID)
                    {
                        this.cbCredentials.SetActiveIter(iter);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Edits a clone typed as Credential, so cancelling leaves this.Connection untouched; only
        /// on Accept are the clone's Credentials copied back.
        /// </summary>
        private void EditEmbeddedCredentialEntry()
        {
            var connection = this.Connection.Clone(true, false);
            connection.ConnectionType = ConnectionType.Credential;

            // With no embedded credentials yet, the user first picks a credential type, and
            // declining that stops before the editor opens.
            if (this.Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var selectionDlg = new Windows.AddConnectionWindow(new[] { ItemTypeEnum.Credential }, false);
                try
                {
                    var result = selectionDlg.Run();
                    if (result != (int)Gtk.ResponseType.Accept) // user hasn't accepted
                    {
                        return;
                    }

                    connection.Credentials.CredentialType = selectionDlg.SelectedConnection.Credentials.CredentialType;
                    connection.Credentials.ConnectionSubType = selectionDlg.SelectedConnection.Credentials.ConnectionSubType;
                }
                finally
                {
                    // Destroys the dialog on every path, including the early return.
                    selectionDlg.Destroy();
                }
            }

            // The editor is chosen from the credential type and subtype, taken either from the
            // picker or from the existing credentials.
            var editor = ConnectionEditorManager.GetEditor(connection, CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType), false,
                false, true);
            try
            {
                var result = editor.Run();
                if (result != (int)Gtk.ResponseType.Accept) // user hasn't accepted
                {
                    return;
                }

                this.Connection.Credentials = connection.Credentials;
            }
            finally
            {
                editor.Destroy();
            }
        }

        /// <summary>
        /// Builds the list of offered modes. Inherited is added only when there is no parent, and
        /// Personnel only for a Group connection. UserVault is added when the private service is
        /// current or not supported, and Personal when it is not current. AdvancedVaultSearch is
        /// left out only for an RDMSConnectionDataSource with PAM enabled and supported on a
        /// non-private connection. The last six modes are always added.
        /// </summary>
        private void FillCredentialSource()
        {
            var modes = new List<CredentialSourceMode>();

            if (this.Connection.Parent == null)
            {
                modes.Add(CredentialSourceMode.Inherited);
            }

            if (this.Connection.ConnectionType == ConnectionType.Group)
            {
                modes.Add(CredentialSourceMode.Personnel);
            }

            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported)
            {
                modes.Add(CredentialSourceMode.UserVault);
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                modes.Add(CredentialSourceMode.Personal);
            }

            var ds = DataSourceManager.DataSource as RDMSConnectionDataSource;
            if (ds != null)
            {
                if (!ds.ServerInfo.PamEnabled || !ds.SupportPAM || this.Connection.IsPrivate)
                {
                    modes.Add(CredentialSourceMode.AdvancedVaultSearch);
                }
            }
            else
            {
                modes.Add(CredentialSourceMode.AdvancedVaultSearch);
            }

            modes.Add(CredentialSourceMode.Default);
            modes.Add(CredentialSourceMode.Dynamic);
            modes.Add(CredentialSourceMode.CredentialGroup);
            modes.Add(CredentialSourceMode.Prompt);
            modes.Add(CredentialSourceMode.CredentialEntry);
            modes.Add(CredentialSourceMode.CredentialManager);

            // Selects the combo entry equal to the mode decoded from the stored
            // CredentialConnectionID.
            var credMode = this.GetCredentialSource(this.Connection.CredentialConnectionID);
            this.cbCredentialSource.PopulateLocalized<CredentialSourceMode>(value => value == credMode, modes.ToArray());
        }

        /// <summary>
        /// Joins the parent folder and the trimmed name with a backslash, e.g. Group "Sites" and
        /// name "Paris" give "Sites\Paris". An empty Group gives "Paris", and a Group equal to the
        /// trimmed name gives the name alone.
        /// </summary>
        private string GetCompleteGroupName()
        {
            var parentGroupName = this.Group;
            if (parentGroupName == this.TrimName(this.Connection.Name))
            {
                return this.TrimName(this.Connection.Name);
            }

            if (!string.IsNullOrEmpty(parentGroupName))
            {
                parentGroupName += "\\";
            }

            return parentGroupName + this.TrimName(this.Connection.Name);
        }

        /// <summary>
        /// Maps a mode to its fixed ID string. Source maps to the all-zero Guid string, and any
        /// mode without a case maps to an empty string.
        /// </summary>
        private string GetCredentialID(CredentialSourceMode mode)
        {
            switch (mode)
            {
                case CredentialSourceMode.None:
                    return string.Empty;

                case CredentialSourceMode.Embedded:
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";

                case CredentialSourceMode.Personnel:
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";

                case CredentialSourceMode.MyPersonalCredentials:
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";

                case CredentialSourceMode.Manual:
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";

                case CredentialSourceMode.Source:
                {
                    return Guid.Empty.ToString();
                }
                case CredentialSourceMode.Personal:
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";

                case CredentialSourceMode.UserVault:
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";

                case CredentialSourceMode.Inherited:
                {
                    return "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
                }
                case CredentialSourceMode.AdvancedVaultSearch:
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
            }
            return string.Empty;
        }

        /// <summary>
        /// A null or empty ID means None, and two different IDs both give Personnel. Any other
        /// non-empty value, such as the entry ID Save writes for Source, is read as Source.
        /// </summary>
        private CredentialSourceMode GetCredentialSource(string id)
        {
            if (string.IsNullOrEmpty(id))
                return CredentialSourceMode.None;

            switch (id)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.Embedded;

                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                    return CredentialSourceMode.Personnel;

                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.MyPersonalCredentials;

                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.Personal;

                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.Manual;

                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.UserVault;

                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    return CredentialSourceMode.AdvancedVaultSearch;

                default:
                    return CredentialSourceMode.Source;
            }
        }

        /// <summary>
        /// When no source row is active, the mode is taken as Manual.
        /// </summary>
        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            if (!this.cbCredentialSource.GetActiveIter(out var iter))
            {
                return CredentialSourceMode.Manual;
            }

            return (CredentialSourceMode)this.cbCredentialSource.Model.GetValue(iter, COLUMN_CREDENTIAL_SOURCE_VALUE);
        }

        /// <summary>
        /// Clears the list and refills it with shared or personal credentials by mode. The first
        /// row is selected, then any row whose NameFull equals the saved path replaces it, and the
        /// last such match wins.
        /// </summary>
        private void LoadCredentials(CredentialSourceMode mode)
        {
            var store = this.cbCredentials.Model as Gtk.ListStore;
            store?.Clear();

            var list = mode == CredentialSourceMode.Source ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();

            var isFirst = true;
            foreach (var c in list)
            {
                // If the model is not a ListStore, no row is added and TreeIter.Zero is used.
                var iter = store?.AppendValues(c.NameFull, c) ?? Gtk.TreeIter.Zero;

                if (isFirst || c.NameFull == this.Connection.CredentialConnectionSavedPath)
                {
                    this.cbCredentials.SetActiveIter(iter);
                }
                isFirst = false;
            }
        }

        /// <summary>
        /// Lists the distinct folder paths of all cached connections, taken from the private cache
        /// when the private service is current, and selects the one equal to Connection.Group.
        /// </summary>
        private void LoadGroups()
        {
            string[] cnGroups;            
            if (PrivateConnectionService.IsCurrent)
            {
                cnGroups = PrivateConnectionService.ConnectionsCache.Select(connection => connection.Group).Distinct().ToArray();
            }
            else
            {
                cnGroups = ConnectionService.ConnectionsCache.Select(connection => connection.Group).Distinct().ToArray();
            }

            foreach (var cnGroup in cnGroups)
            {
                var iter = (this.cbFolderList.Model as Gtk.ListStore)?.AppendValues(cnGroup) ?? Gtk.TreeIter.Zero;
                if (cnGroup == this.Connection.Group)
                {
                    this.cbFolderList.SetActiveIter(iter);
                }
            }
        }
        #endregion
    }
}
