/*
 * Builds a modal settings window for one connection by filling a stack with pages. The pages are
 * chosen from the connection's type, the data source's capabilities and the constructor flags.
 * Subclasses supply the General page through GetGeneralSettings. A type-specific page comes from
 * the settings view factory and is rebuilt when the user picks another type descriptor. The window
 * registers with OptionChangeManager so that DispatchSignal forwards an option change from one
 * page to the other pages, and it unregisters on Destroy. Save asks each ISettingPage to save in
 * stack order and closes with Accept only when none fails.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Gtk;

using Client.Helpers;
using Client.Interfaces;
using Client.Views;
using Client.Views.Connections;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class BaseConnectionSettingsWindow : BaseModalDialog, IOptionChangeDispatcher
    {
        [Builder.Object] private readonly Button butChangeType;
        [Builder.Object] private readonly Stack settingsStack;
        /// <summary>
        /// Holds the page created from the current descriptor, so AddCustomView can remove it
        /// before adding a replacement when the type changes.
        /// </summary>
        private Widget customizedView;

        public bool IsReady { get; set; }

        protected Connection Connection { get; }
        /// <summary>
        /// Settable because OnChangeType replaces it with the user's choice; subclasses read the
        /// current value in Save.
        /// </summary>
        protected IConnectionTypeDescriptor Descriptor { get; set; }
        protected bool IsNew { get; }

        /// <summary>
        /// This body runs after the chained constructor has registered the window and added every
        /// page. OptionChangeManager is therefore told the dispatcher is ready only once the stack
        /// is complete.
        /// </summary>
        protected BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
            : this(connection, typeDescriptor, isNew, showGeneral, canChangeType, BuilderHelper.CreateBuilder("Windows.BaseConnectionSettingsWindow"))
        {
            OptionChangeManager.SignalDispatcherReady(this);
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        private BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral, bool canChangeType, Builder builder) : base(builder.GetObject("SettingsWindow").Handle)
        {
            // Assigned first because the virtual GetGeneralSettings called below runs subclass
            // overrides that read Connection, before any subclass constructor body has run.
            this.Connection = connection;

            // Binds butChangeType and settingsStack, which must be bound before the steps below
            // touch them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            OptionChangeManager.RegisterDispatcher(this);

            this.Title = connection.Name;

            this.Descriptor = typeDescriptor;
            this.IsNew = isNew;

            // When the type may change, the whole block below is skipped. The window then holds at
            // most the General page and the type-specific page.
            this.butChangeType.Visible = canChangeType;


            // The General page needs both the showGeneral flag and a non-null view; the base
            // GetGeneralSettings returns null, so a plain base window gets none.
            if (showGeneral)
            {
                var view = this.GetGeneralSettings();

                if(view != null)
                {
                    this.settingsStack.AddTitled(view, "tabGeneral", UIResources.lblGeneral);
                }
            }

	        // Added after General, so the type-specific page follows it; pages appear in the order
	        // they are added.
	        this.AddCustomView();

	        if (!canChangeType)
            {
                // Non-root entries get description, user interface and custom field pages; the
                // root gets only its own user interface page.
                if (this.Connection.ConnectionType != ConnectionType.Root)
                {
                    this.settingsStack.AddTitled(new ConnectionMoreInformationSettingsView(connection), "tabMoreInformationSettings", UIResources.gbDescription);
                    this.settingsStack.AddTitled(new ConnectionUserInterfaceSettingsView(connection), "tabUserInterfaceSettings", UIResources.gbUserInterface);
                    this.settingsStack.AddTitled(new ConnectionCustomFieldsSettingsView(connection), "tabCustomFieldsSettings", UIResources.gbCustomFields);
                }
                else
                {
                    this.settingsStack.AddTitled(new ConnectionRootUserInterfaceSettingsView(connection), "tabRootUserInterfaceSettings", UIResources.gbUserInterface);
                }

                // Security
                if (DataSourceManager.DataSource.IsSecuritySupported)
                {
                    // The permissions page requires that the current vault is not the private one,
                    // that the entry is not a child and that the data source is not Shared.
                    if (!PrivateConnectionManager.IsCurrent && this.Connection != null && !this.Connection.IsChild && ConnectionManager.DataSource.DataSourceType != DataSourceType.Shared)
                    {
                        this.settingsStack.AddTitled(new ConnectionPermissionsSettingsView(connection), "tabPermissionsSettings", UIResources.gbPermissions);
                    }
                }

                // Password Management
                if (ConnectionDefinitionManager.IsSessionType(this.Connection) || ConnectionDefinitionManager.IsCredentialType(this.Connection) || ConnectionDefinitionManager.IsDataEntryType(this.Connection) || ConnectionDefinitionManager.IsGroupType(this.Connection))
                {
                    // Session, credential, data-entry and group entries get a password management
                    // page unless they are playlists or sync entries.
                    if (!ConnectionDefinitionManager.IsPlaylistType(this.Connection) && !ConnectionDefinitionManager.IsSyncType(this.Connection))
                    {
                        this.settingsStack.AddTitled(new ConnectionPasswordManagementSettingsView(connection), "tabPasswordManagementSettings", UIResources.gbPasswordManagement);
                    }
                }

                // Security
                if (this.Connection.ConnectionType != ConnectionType.Root || ConnectionManager.DataSource.IsSecuritySupported)
                {
                    // Added for every non-root entry, and for the root only when the data source
                    // supports security.
                    this.settingsStack.AddTitled(new ConnectionSecuritySettingsView(connection), "tabSecuritySettings", UIResources.gbSecuritySettings);
                }

                // Session Recording
                if ((ConnectionDefinitionManager.IsSessionType(this.Connection) && ConnectionTypeManager.SupportSessionRecording(this.Connection.ConnectionType, this.Connection.ConnectionSubType)) || ConnectionDefinitionManager.IsGroupType(this.Connection) || this.Connection.ConnectionType == ConnectionType.Root)
                {
                    // Needs an eligible entry and a data source that supports recording. An
                    // eligible entry is a session whose type and subtype support recording, a
                    // group, or the root.
                    if (Daldevel.RemoteDesktopManager.Managers.SessionRecordingManager.IsSupported(DataSourceManager.DataSource))
                    {
                        this.settingsStack.AddTitled(new ConnectionSessionRecordingSettingsView(connection), "tabSessionRecordingSettings", UIResources.gbSessionRecording);
                    }
                }

                // The root alone gets this extra settings page.
                if(this.Connection.ConnectionType == ConnectionType.Root)
                {
					this.settingsStack.AddTitled(new ConnectionRootSettingsView(connection), "tabRootSettings", UIResources.gbSettings);
                }

                if (ConnectionDefinitionManager.IsSessionType(this.Connection) || ConnectionDefinitionManager.IsContactType(this.Connection) || ConnectionDefinitionManager.IsDataEntryType(this.Connection))
                {
                    // Sub-connections are offered for session, contact and data entries, when the
                    // feature is supported and the entry is not a playlist, sync entry or root.
                    if (SubConnectionManager.IsSupported && !ConnectionDefinitionManager.IsPlaylistType(this.Connection) && !ConnectionDefinitionManager.IsSyncType(this.Connection) && this.Connection.ConnectionType != ConnectionType.Root)
                    {
                        this.settingsStack.AddTitled(new ConnectionSubConnectionsSettingsView(connection), "tabSubConnectionsSettings", UIResources.gbSubConnections);
                    }
                }

                // Log
                if (ConnectionDefinitionManager.IsSessionType(this.Connection) || ConnectionDefinitionManager.IsDataEntryType(this.Connection) || ConnectionDefinitionManager.IsCredentialType(this.Connection))
                {
                    // A log page needs log support in the data source. Private entries qualify
                    // only when the data source settings include private vault logs.
                    if (ConnectionManager.DataSource.Log.IsSupported && this.Connection != null)
                    {
                        if (!this.Connection.IsPrivate || DataSourceManager.DataSourceSettings.IncludePrivateVaultLogs)
                        {
                            if (!ConnectionDefinitionManager.IsPlaylistType(this.Connection) && !ConnectionDefinitionManager.IsSyncType(this.Connection) && this.Connection.ConnectionType != ConnectionType.Root)
                            {
                                // A data entry always takes the data-entry log view. Otherwise, a
                                // VPN entry gets the VPN log view and other session or credential
                                // entries get the session log view.
                                if (ConnectionDefinitionManager.IsDataEntryType(connection))
                                {
                                    this.settingsStack.AddTitled(new ConnectionDataEntryLogSettingsView(connection), "tabDataEntryLogSettings", UIResources.gbLogs);
                                }
                                else if (ConnectionDefinitionManager.IsSessionType(connection) || ConnectionDefinitionManager.IsCredentialType(connection))
                                {
                                    if (connection.ConnectionType == ConnectionType.VPN)
                                    {
                                        this.settingsStack.AddTitled(new ConnectionVPNLogSettingsView(connection), "tabVPNLogSettings", UIResources.gbLogs);
                                    }
                                    else
                                    {
                                        this.settingsStack.AddTitled(new ConnectionSessionLogSettingsView(connection), "tabSessionLogSettings", UIResources.gbLogs);
                                    }
                                }
                            }
                        }
                    }
                }

                // Every non-root entry gets the advanced page.
                if (this.Connection.ConnectionType != ConnectionType.Root)
                {
                    this.settingsStack.AddTitled(new ConnectionAdvancedSettingsView(connection), "tabAdvancedSettings", UIResources.gbAdvanced);
                }

                // Home Page
                if (ConnectionDefinitionManager.IsSessionType(this.Connection) && !ConnectionDefinitionManager.IsPlaylistType(this.Connection) && !ConnectionDefinitionManager.IsSyncType(this.Connection) && this.Connection.ConnectionType != ConnectionType.Root)
                {
                    // Home page and wake-on-LAN pages are added together, only for session entries
                    // that are not playlists, sync entries or the root.
                    this.settingsStack.AddTitled(new ConnectionHomePageSettingsView(connection), "tabHomePageSettings", UIResources.gbHomePage);

                    this.settingsStack.AddTitled(new ConnectionWakeOnLanSettingsView(connection), "tabWakeOnLanSettings", UIResources.gbWakeOnLAN);
                }
            }
        }

        /// <summary>
        /// Removes the dispatcher registered in the constructor, after the base has destroyed the
        /// window.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            OptionChangeManager.UnregisterDispatcher(this);
        }

        /// <summary>
        /// Skips the sending page so it does not receive its own change. For example, with General,
        /// custom and Advanced pages, a change from General reaches only the custom and Advanced
        /// pages, and only those that implement IOptionChangeAware.
        /// </summary>
        public void DispatchSignal(object sender, string optionName, object option)
        {
            foreach (var view in this.settingsStack.Children)
            {
                if (view != sender)
                {
                    var settingsView = view as IOptionChangeAware;

                    if (settingsView != null)
                    {
                        settingsView.OptionChanged(optionName, option);
                    }
                }
            }
        }

        /// <summary>
        /// Returning null means no General page is added.
        /// </summary>
        protected virtual Widget GetGeneralSettings()
        {
            return null;
        }

        /// <summary>
        /// Pages save in stack order and the loop stops at the first Save that returns false. Pages
        /// before that one have already saved, and the window stays open. Children that are not
        /// ISettingPage are skipped, and only a full pass responds Accept and hides.
        /// </summary>
        protected virtual void Save()
        {
            bool hasError = false;

            foreach (var view in this.settingsStack.Children)
            {
                var settingsView = view as ISettingPage;

                if (settingsView != null)
                {
                    if (!settingsView.Save())
                    {
                        hasError = true;
                        break;
                    }
                }
            }

            if (!hasError)
            {
                this.Respond(Gtk.ResponseType.Accept);
                this.Hide();
            }
        }

        /// <summary>
        /// Called once in the constructor, while customizedView is still null, and again after each
        /// type change. The new page is added only if the factory returns one, titled with the
        /// descriptor's name. On later calls it is appended after the existing pages.
        /// </summary>
        private void AddCustomView()
        {
	        if (this.customizedView != null)
	        {
				this.settingsStack.Remove(this.customizedView);
			}

	        this.customizedView = SettingsViewFactories.SettingsView.Create(this.Descriptor, this.Connection);

			if (this.customizedView != null)
	        {
		        this.settingsStack.AddTitled(this.customizedView, "tabCustomizedSettings", this.Descriptor.Name);
	        }
        }

        /// <summary>
        /// Descriptor changes only when the selection dialog returns Ok. The finally block destroys
        /// the dialog even if Run or AddCustomView throws.
        /// </summary>
        private void OnChangeType(object sender, EventArgs args)
        {
            var selectionDialog = new Select.TypeDescriptorSelectionWindow(this.Connection.ConnectionType, Descriptor);

            try
            {
                if (selectionDialog.Run() == (int)Gtk.ResponseType.Ok)
                {
                    this.Descriptor = selectionDialog.SelectedDescriptor;
					this.AddCustomView();
                }
            }
            finally
            {
                selectionDialog.Destroy();
            }
        }

        private void OnSave(object sender, EventArgs args)
        {
            this.Save();
        }

        /// <summary>
        /// Only hides the window; unlike Save, it emits no response here.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            this.Hide();
        }
    }
}
