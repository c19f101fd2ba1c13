/*
 * Hosts the application's main GTK window: a header menu, a navigation panel that switches between
 * the shared vault tree, a personal vault tree and an opened-sessions list, a notebook of embedded
 * session tabs, and a lock screen. The constructor loads the widgets from a builder definition and
 * registers the window with the static managers. Most connection queries and selection calls are
 * forwarded to whichever tree matches UIManager.ViewMode. Search text goes through a 500 ms
 * debounce timer into ApplyFilter, and control-state refreshes can be suppressed by nested
 * DisableSetControlStates/EnableSetControlStates pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Menus;
using Client.Objects;
using Client.Views;
using Client.Views.Controls;
using Client.Views.Navigation;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Window = Gtk.Window;
using LayoutManager = Daldevel.RemoteDesktopManager.Services.Managers.LayoutManager;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;

namespace Client.Windows
{
    public class MainWindow : BaseWindow, ILinuxMainForm
    {
        /// <summary>
        /// True while at least one DisableSetControlStates call has not yet been matched by an
        /// EnableSetControlStates call; SetControlStates returns immediately in that case.
        /// </summary>
        protected bool IsDisableSetControlStates => disableSetControlStatesCount > 0;

        /// <summary>
        /// Fields marked Builder.Object are filled by builder.Autoconnect in the constructor from
        /// the builder objects with the same ids, so they are null until that call has run.
        /// </summary>
        [Builder.Object] private readonly Button butLockApplication; 
        [Builder.Object] private readonly RadioButton butNavFavorites; 
        [Builder.Object] private readonly RadioButton butNavMRU; 
        [Builder.Object] private readonly RadioButton butNavMyVault; 
        [Builder.Object] private readonly RadioButton butNavOpenedSessions; 
        [Builder.Object] private readonly RadioButton butNavVault; 
        [Builder.Object] private readonly ToggleButton butToggleMenu; 
        [Builder.Object] private readonly Button butSearchMenu;
        [Builder.Object] private readonly Button butQuickConnect; 
        [Builder.Object] private readonly Notebook tabContainer; 
        [Builder.Object] private readonly Box headerBox; 
        [Builder.Object] private readonly Stack mainStack; 
        [Builder.Object] private readonly Box navigationPanel; 
        [Builder.Object] private readonly Stack navigationStack; 
        [Builder.Object] private readonly Entry txtSearchEntry; 
        [Builder.Object] private readonly Paned splitView; 

        /// <summary>
        /// Header buttons whose sensitivity follows an action state; RefreshActionButtons updates
        /// each one from the current tree selection.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();
        private readonly MainMenu mainMenu = new MainMenu();

        /// <summary>
        /// One-shot debounce timer: OnSearchChanged restarts it on each keystroke and
        /// SearchTimer_Tick stops it before applying the filter.
        /// </summary>
        private readonly System.Timers.Timer searchTimer;

        /// <summary>
        /// The three navigation views are created lazily the first time their mode is shown, so any
        /// of them can still be null.
        /// </summary>
        private NavigationConnectionTreeView connectionTreeView;
        /// <summary>
        /// Nesting depth of DisableSetControlStates calls; EnableSetControlStates clamps it back to
        /// zero.
        /// </summary>
        private int disableSetControlStatesCount;
        private NavigationOpenedSessionsView openedSessionsView;
        private NavigationPersonalConnectionTreeView personalConnectionTreeView;
        /// <summary>
        /// Created on the first Lock call and then kept as the "LockScreen" child of mainStack.
        /// </summary>
        private LockedScreenView lockedScreenView;

        public MainWindow() : this(BuilderHelper.CreateBuilder("Windows.MainWindow"))
        {
        }

        /// <summary>
        /// Wraps the native window the builder created. Autoconnect must run before anything else
        /// here, because every later step uses the builder-bound fields.
        /// </summary>
        private MainWindow(Builder builder) : base(builder.GetObject("MainWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            headerBox.PackStart(mainMenu, false, true, 0);

            // The tab container has to be assigned before OpenDashboard so the dashboard has a
            // notebook to open into.
            EmbeddedViewManager.TabContainer = tabContainer;
            EmbeddedViewManager.OpenDashboard();

            MainFormManager.CheckRegistration();

            if (OptionManager.Options.CheckForUpdateAtStartup && !OptionManager.Options.DisableAutoUpdate)
            {
                UpdateService.CheckForUpdateAsync(true, true);
            }

            // Registers this instance as the main form before any later step or deferred call can
            // look it up through UIManager.
            UIManager.FrmMain = this;
            UIService.MainFormReady = true;

            // Create search timer for filtering.
            searchTimer = new System.Timers.Timer(500);
            searchTimer.Elapsed += SearchTimer_Tick;

            actionButtons.Add(new ActionButton(butLockApplication) { ActionState = ActionStateManager.LockApplicationState });
            actionButtons.Add(new ActionButton(butQuickConnect) { ActionState = ActionStateManager.ShowQuickConnectState });

            // Starts in the shared vault mode; the matching navigation view is created later, when
            // RefreshViewBase runs for this mode.
            UIManager.ViewMode = ViewMode.Vault;

            // Layout restoration is queued with a 100 ms argument rather than run inline, so
            // window size and pane state are applied after the window is shown.
            ThreadManager.Push(() =>
            {
                RestoreLayout(); // we need to restore layout after showing the main form
            }, 100);

            // If the application is already locked at startup, the lock screen is shown before the
            // user can reach the main view.
            if (LockService.IsLocked)
            {
                Lock();
            }
        }

        #region IMainForm implementation
        public IForm ActiveMdiChild { get; }

        public bool IsMinimised { get; }

        public IEnumerable<IForm> MdiChildren { get; }

        /// <summary>
        /// MyVault reads from the personal tree, and every other mode reads from the shared vault
        /// tree; the result is null while the chosen tree view has not been created.
        /// </summary>
        public Connection CurrentConnection
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.CurrentConnection
                    : connectionTreeView?.ConnectionTree.CurrentConnection;
            }
        }

        public Connection[] CurrentConnections { get; }

        public Connection[] CurrentConnectionsWithGroups
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups
                    : connectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups;
            }
        }

        public Connection CurrentConnectionWithGroup
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.CurrentConnectionWithGroup
                    : connectionTreeView?.ConnectionTree.CurrentConnectionWithGroup;
            }
        }

        public Connection CurrentFocusedConnection
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.CurrentFocusedConnection
                    : connectionTreeView?.ConnectionTree.CurrentFocusedConnection;
            }
        }

        public string CurrentGroup
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.CurrentGroup
                    : connectionTreeView?.ConnectionTree.CurrentGroup;
            }
        }

        public Connection CurrentGroupConnection
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.CurrentGroupConnection
                    : connectionTreeView?.ConnectionTree.CurrentGroupConnection;
            }
        }

        /// <summary>
        /// Comparing the nullable result with true turns a missing tree view into false rather than
        /// null.
        /// </summary>
        public bool IsConnectionRootSelected
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.IsConnectionRootSelected == true
                    : connectionTreeView?.ConnectionTree.IsConnectionRootSelected == true;
            }
        }

        public bool IsGroupSelected
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree.IsGroupSelected == true
                    : connectionTreeView?.ConnectionTree.IsGroupSelected == true;
            }
        }
        
        public ConnectionRootType RootType { get; }

        /// <summary>
        /// Returns the same text as Filter, which OnSearchChanged sets from the search entry.
        /// </summary>
        public String FilterText => Filter;

        public ITreeConnectionSource CurrentAllConnectionTree { get; }

        public bool ExecutingFirstLoad { get; set; }

        public string Filter { get; set; }

        /// <summary>
        /// Tree used for selection queries and action-button states; like the other getters, it is
        /// the personal tree only in MyVault mode.
        /// </summary>
        public ITreeConnectionSource TreeSource
        {
            get
            {
                return UIManager.ViewMode == ViewMode.MyVault
                    ? personalConnectionTreeView?.ConnectionTree
                    : connectionTreeView?.ConnectionTree;
            }
        }

        public void ActivateMdiChild(IForm form)
        {
        }

        public void BeginRefreshView(bool checkOnline)
        {
        }

        public void BeginRename()
        {
        }

        public void EndRefreshView(bool checkOnline)
        {
        }

        public void ExpandGroup(string groupName, ConnectionRootType connectionRootType)
        {
        }

        public void NotifyCurrentConnectionListChanged()
        {
        }

        public void RefreshView(bool checkOnline)
        {
            RefreshViewBase(checkOnline);
        }

        /// <summary>
        /// Does the same work as RefreshView; both delegate to RefreshViewBase.
        /// </summary>
        public void RefreshViewChangeRepository(bool checkOnline)
        {
            RefreshViewBase(checkOnline);
        }

        /// <summary>
        /// Always targets the shared vault tree, whatever the current view mode.
        /// </summary>
        public void SaveTreeState()
        {
            connectionTreeView.ConnectionTree.SaveTreeState();
        }

        public Gdk.Window GetMainWindow() => base.Window;

        /// <summary>
        /// Routes the selection to the tree of the current mode; nothing happens if that tree view
        /// does not exist yet.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            if (UIManager.ViewMode == ViewMode.MyVault)
            {
                personalConnectionTreeView?.ConnectionTree.SelectConnection(connection, extendSelection);
            }
            else
            {
                connectionTreeView?.ConnectionTree.SelectConnection(connection, extendSelection);
            }
        }

        public void SelectConnection(Connection connection)
        {
            SelectConnection(connection, false);
        }

        public void SelectConnections(Connection[] connections)
        {
        }

        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            if (UIManager.ViewMode == ViewMode.MyVault)
            {
                personalConnectionTreeView?.ConnectionTree.SelectGroup(groupName, connectionRootType);
            }
            else
            {
                connectionTreeView?.ConnectionTree.SelectGroup(groupName, connectionRootType);
            }
        }

        /// <summary>
        /// Flips the panel's visibility, so the outcome depends on its current state; RestoreLayout
        /// relies on the panel starting visible.
        /// </summary>
        public void ToggleNavigation()
        {
            navigationPanel.Visible = !navigationPanel.Visible;
        }

        /// <summary>
        /// Applies Filter to the tree of the current mode and records it as the last applied
        /// filter. Tree state is saved only on the transition from no filter to a filter, or on
        /// every call when smart auto-expand is disabled, so the pre-filter expansion can be
        /// restored later.
        /// </summary>
        public void ApplyFilter()
        {
            if (string.IsNullOrEmpty(FilterManager.LastAppliedFilter) || OptionManager.Options.DisableSmartAutoExpandFilter)
            {
                SaveTreeState();
            }

            switch (UIManager.ViewMode)
            {
                case ViewMode.Vault:
                    connectionTreeView.ConnectionTree.ApplyFilter(FilterText);
                    // Clearing the filter in Vault mode restores the saved expansion. When nothing
                    // ends up selected, the saved selection is reloaded as well; for example,
                    // typing "web" and then erasing it brings back the expansion and selection
                    // from before the search.
                    if (string.IsNullOrEmpty(Filter))
                    {
                        connectionTreeView.ConnectionTree.LoadTreeState();

                        if (connectionTreeView.ConnectionTree.CurrentConnectionsOrFolders.Length == 0)
                        {
                            connectionTreeView.ConnectionTree.Selection.UnselectAll();
                            connectionTreeView.ConnectionTree.LoadSelectionState();
                        }
                    }

                    break;
                case ViewMode.MyVault:
                    personalConnectionTreeView.ConnectionTree.ApplyFilter(FilterText);
                    break;
            }

            (UIManager.ViewMode == ViewMode.MyVault ? personalConnectionTreeView : connectionTreeView).ConnectionTree.ScrollToSelectedConnection();
            // Stored after filtering so the next call can tell whether it is leaving an unfiltered
            // state.
            FilterManager.LastAppliedFilter = Filter;
        }

        public bool CanFocusFilter()
        {
            return false;
        }

        public void CheckForUpdate()
        {
        }

        /// <summary>
        /// Calls nest: Disable, Disable, Enable leaves the count at 1 and states suppressed; only
        /// the second Enable brings it to 0 and runs SetControlStates.
        /// </summary>
        public void DisableSetControlStates()
        {
            ++disableSetControlStatesCount;
        }

        public void EnableSetControlStates(bool shouldSetControlStates = true)
        {
            // An unmatched Enable would drive the count negative, so it is clamped to 0 and still
            // triggers a refresh.
            --disableSetControlStatesCount;

            if (disableSetControlStatesCount <= 0)
            {
                disableSetControlStatesCount = 0;
                if (shouldSetControlStates)
                {
                    SetControlStates();
                }
            }
        }

        public void FocusFilter()
        {
        }

        /// <summary>
        /// Reloads the shared tree from ConnectionManager.Connections; saveState is passed through
        /// to the tree's loader.
        /// </summary>
        public void LoadAllConnectionView(bool saveState)
        {
            connectionTreeView.ConnectionTree.LoadConnectionList(ConnectionManager.Connections, saveState);
        }

        /// <summary>
        /// Shows the lock screen and disables the lock, quick-connect and menu-toggle buttons;
        /// Unlock re-enables those same three buttons.
        /// </summary>
        public void Lock()
        {
            if (lockedScreenView == null)
            {
                lockedScreenView = new LockedScreenView();
                mainStack.AddNamed(lockedScreenView, "LockScreen");
            }

            butLockApplication.Sensitive = false;
            butQuickConnect.Sensitive = false;
            butToggleMenu.Sensitive = false;

            mainStack.SetVisibleChildFull("LockScreen", StackTransitionType.SlideUp);
        }

        public void RefreshAllConnectionView(bool saveState, bool checkOnline)
        {
            // The tree is reloaded only when RefreshConnections reports true; otherwise connection
            // states and the tree are left as they were.
            if (ConnectionManager.RefreshConnections())
            {
                ConnectionStateManager.RefreshConnectionStates();

                LoadAllConnectionView(saveState);
            }
        }

        public void RefreshDataSources()
        {
            connectionTreeView.RefreshDataSources();
            connectionTreeView.RefreshRepositories(false);
        }

        public void RefreshDashboard()
        {
            EmbeddedViewManager.RefreshDashboard(this);
        }

        public void RefreshRepositories()
        {
            connectionTreeView.RefreshRepositories(false);
        }

        public void RefreshSelectedDataSource()
        {
            connectionTreeView.ChangeDatasource();
        }

        /// <summary>
        /// Resets the window to 1024×890 and moves the split divider fully to the left.
        /// </summary>
        public void ReinitializeWindow()
        {
            base.Window.Resize(1024, 890);
            splitView.Position = 0;
        }

        /// <summary>
        /// Stores the current window size and divider position; RestoreLayout reads the same
        /// LayoutInfo back at startup.
        /// </summary>
        public void SaveLayout()
        {
            LayoutManager.SaveLayout(new LayoutInfo()
            {
                WindowWidth = base.Window.Width,
                WindowHeight = base.Window.Height,
                SplitViewDividerX = splitView.Position
            });
        }

        public void SelectDataSource(Guid dataSourceId)
        {
        }

        /// <summary>
        /// Refreshes the menu, the embedded views and the action buttons, and shows the personal
        /// vault button only when a data source is loaded and private connections are supported.
        /// </summary>
        public void SetControlStates()
        {
            if (IsDisableSetControlStates)
                return;

            mainMenu?.SetControlStates();

            EmbeddedViewManager.SetControlStates();

            butNavMyVault.Visible = DataSourceManager.DataSource != null && PrivateConnectionManager.IsSupported;

            RefreshActionButtons();

            // If the personal vault button has just been hidden while MyVault is the active mode,
            // the mode falls back to Vault so it never points at a hidden view.
            if (!butNavMyVault.Visible && UIManager.ViewMode == ViewMode.MyVault)
                UIManager.ViewMode = ViewMode.Vault;
        }

        public void ShowSearch(bool forceShow)
        {
        }

        /// <summary>
        /// Switches back to the builder-defined "MainView" child and always reports success.
        /// </summary>
        public bool Unlock()
        {
            mainStack.SetVisibleChildFull("MainView", StackTransitionType.SlideDown);

            butLockApplication.Sensitive = true;
            butQuickConnect.Sensitive = true;
            butToggleMenu.Sensitive = true;

            return true;
        }

        /// <summary>
        /// Updates the shared tree first, then refreshes the sessions list or the personal tree
        /// when one of those is the active mode.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            connectionTreeView.ConnectionTree.UpdateConnectedConnection(id, groupName, remoteAppName);

            RefreshOtherViews();
        }

        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            connectionTreeView.ConnectionTree.UpdateDisconnectedConnection(id, groupName, remoteAppName);

            RefreshOtherViews();
        }

        #endregion

        public void RefreshFavoritesConnectionView()
        {
        }

        /// <summary>
        /// Only Sessions and MyVault modes are refreshed here; Vault and Favorites are left as they
        /// are.
        /// </summary>
        protected void RefreshOtherViews()
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.Sessions:
                    // Passing true re-reads connections and leaves the sessions view with auto
                    // refresh on.
                    RefreshOpenedConnectionView(true);
                    break;
                case ViewMode.MyVault:
                    personalConnectionTreeView.LoadPersonalConnections();
                    break;
            }
        }

        /// <summary>
        /// Opens the embedded tab menu only for button 3, the right mouse button in GDK.
        /// </summary>
        private void OnTabClicked(object sender, ButtonReleaseEventArgs args)
        {
            if (args.Event.Button != 3)
            {
                return;
            }

            EmbeddedViewManager.OpenEmbeddedMenu();
        }

        private void OnNavFavorites(object sender, EventArgs args)
        {
            RefreshFavoritesConnectionView();
            butSearchMenu.Sensitive = false;
        }

        /// <summary>
        /// The guards ignore deactivation events and any event arriving when Sessions is already
        /// the mode, for example when RefreshViewBase sets the button active itself.
        /// </summary>
        private void OnNavOpenedSessions(object sender, EventArgs args)
        {
            var button = sender as RadioButton;
            {
                if (button is null || !button.Active || UIManager.ViewMode == ViewMode.Sessions) return;

                butSearchMenu.Sensitive = false;
                UIManager.ViewMode = ViewMode.Sessions;
            }
        }

        /// <summary>
        /// Creates the sessions view once, keyed in navigationStack by its runtime type name, and
        /// shows it with no transition.
        /// </summary>
        private void OnNavOpenedSessions()
        {
            if (openedSessionsView is null)
            {
                openedSessionsView = new NavigationOpenedSessionsView();
                navigationStack.AddNamed(openedSessionsView, openedSessionsView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(openedSessionsView.GetType().ToString(), StackTransitionType.None);
        }
        /// <summary>
        /// Clears the search box so a filter typed in the previous mode is not carried into the
        /// personal vault.
        /// </summary>
        private void OnNavPersonalVault(object sender, EventArgs args)
        {
            var button = sender as RadioButton;
            if (button is null || !button.Active || UIManager.ViewMode == ViewMode.MyVault) return;

            txtSearchEntry.Text = string.Empty;
            butSearchMenu.Sensitive = true;
            UIManager.ViewMode = ViewMode.MyVault;
            
        }
        /// <summary>
        /// Same lazy create-and-show pattern as the other navigation overloads, using the personal
        /// tree view's type name as the stack key.
        /// </summary>
        private void OnNavPersonalVault()
        {
            if (personalConnectionTreeView is null)
            {
                personalConnectionTreeView = new NavigationPersonalConnectionTreeView();
                navigationStack.AddNamed(personalConnectionTreeView, personalConnectionTreeView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(personalConnectionTreeView.GetType().ToString(), StackTransitionType.None);
        }

        /// <summary>
        /// Same guards as the personal vault handler; the search box is cleared on each real switch
        /// into Vault mode.
        /// </summary>
        private void OnNavVault(object sender, EventArgs args)
        {
            var button = sender as RadioButton;
            if (button is null || !button.Active || UIManager.ViewMode == ViewMode.Vault) return;

            txtSearchEntry.Text = string.Empty;
            butSearchMenu.Sensitive = true;
            UIManager.ViewMode = ViewMode.Vault;
        }

        /// <summary>
        /// Creates the shared vault tree view on first use; until then every Vault-mode query above
        /// returns null.
        /// </summary>
        private void OnNavVault()
        {
            if (connectionTreeView is null)
            {
                connectionTreeView = new NavigationConnectionTreeView();
                navigationStack.AddNamed(connectionTreeView, connectionTreeView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(connectionTreeView.GetType().ToString(), StackTransitionType.None);
        }

        /// <summary>
        /// Filter is always updated, but the debounce timer runs only when filtering is not
        /// restricted to the Enter key; in that mode OnSearchEnter applies the filter instead.
        /// </summary>
        private void OnSearchChanged(object sender, EventArgs args)
        {
            if (!(sender is SearchEntry entry))
                return;

            Filter = entry.Text;

            if (!OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption)
            {
                // Stop followed by Start restarts the 500 ms countdown, so typing "abc" quickly
                // applies the filter once, 500 ms after the last key.
                searchTimer.Stop();
                searchTimer.Start();
            }
        }

        private void RefreshActionButtons()
        {
            // States are computed once from the current tree and shared by all action buttons.
            var states = new ConnectionControlStates(TreeSource);

            actionButtons.ForEach(button =>
            {
                button.SetControlState(TreeSource, states);
            });
        }

        /// <summary>
        /// With null it only redraws the sessions list. Otherwise it re-reads connections,
        /// refreshes with auto refresh turned off, and then sets AutoRefresh to the given value;
        /// for example, true ends with auto refresh on.
        /// </summary>
        private void RefreshOpenedConnectionView(bool? autoRefresh)
        {
            if (autoRefresh is null)
            {
                openedSessionsView.RefreshOpenedSessions();
                return;
            }

            ConnectionManager.RefreshConnections();

            openedSessionsView.AutoRefresh = false;
            openedSessionsView.RefreshOpenedSessions();
            openedSessionsView.AutoRefresh = autoRefresh.Value;
        }

        /// <summary>
        /// Activates the radio button of the current mode, makes sure its navigation view exists
        /// and is shown, reloads that view's data and then reapplies the filter. Exceptions are
        /// written to the console, and control states are refreshed in every case.
        /// </summary>
        private void RefreshViewBase(bool checkOnline)
        {
            try
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.Vault:
                        // Activating the button can raise its handler, which returns early because
                        // the mode is already Vault.
                        butNavVault.Active = true;
                        OnNavVault();
                        RefreshAllConnectionView(true, checkOnline);
                        break;
                    case ViewMode.MyVault:
                        butNavMyVault.Active = true;
                        OnNavPersonalVault();
                        personalConnectionTreeView.LoadPersonalConnections();
                        break;
                    case ViewMode.Sessions:
                        butNavOpenedSessions.Active = true;
                        OnNavOpenedSessions();
                        openedSessionsView.RefreshOpenedSessions();
                        break;
                    // Favorites activates no navigation button and creates no view here.
                    case ViewMode.Favorites:
                        RefreshFavoritesConnectionView();
                        break;
                }

                ApplyFilter();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                SetControlStates();
            }
        }
        /// <summary>
        /// When auto-focus is enabled, selects the connection of the newly shown session tab in the
        /// tree of the current mode. This happens only if the connection still exists in the
        /// current data source and its private flag matches that mode.
        /// </summary>
        private void OnTabChanged(object sender, SwitchPageArgs args)
        {
            if (!OptionManager.Options.AutoFocusItemOnTabSelect)
            {
                return;
            }

            // Make sure the connection wasn't already set as current.
            if (EmbeddedViewManager.IsConnectionFocused(CurrentConnection))
            {
                return;
            }

            // Only tabs that host a connection container carry a connection to select.
            if (!(tabContainer.CurrentPageWidget is IFormConnectionContainer connectionContainer))
            {
                return;
            }

            Connection activeSessionConnection = connectionContainer.EmbeddedView.Connection;

            List<Connection> connections =
                DataSourceManager.GetCurrentDataSource().GetConnections().ToList();

            // Matches by ID against the current data source, so a session whose connection has
            // since been removed selects nothing.
            bool isConnectionExist = false;
            foreach (Connection connection in connections)
            {
                if (connection.ID == activeSessionConnection.ID)
                {
                    isConnectionExist = true;
                    break;
                }
            }

            // Skips reselection when the shared tree already has this connection current.
            if (connectionTreeView.ConnectionTree.CurrentConnection?.ID == activeSessionConnection.ID)
                return;

            // Vault mode takes only non-private connections, and MyVault mode only private ones;
            // the Sessions and Favorites modes select nothing.
            if (UIManager.ViewMode == ViewMode.Vault && !activeSessionConnection.IsPrivate && isConnectionExist)
            {
                connectionTreeView.ConnectionTree.SelectConnection(activeSessionConnection);
            }
            else if (UIManager.ViewMode == ViewMode.MyVault && activeSessionConnection.IsPrivate && isConnectionExist)
            {
                personalConnectionTreeView.ConnectionTree.SelectConnection(activeSessionConnection);
            }
        }

        /// <summary>
        /// Flips and saves the top-pane option, then inverts the menu's visibility to match.
        /// </summary>
        void OnToggleTopPane(object sender, EventArgs args)
        {
            OptionManager.Options.ShowTopSectionPane = !OptionManager.Options.ShowTopSectionPane;
            OptionManager.SaveOptions(false);
            mainMenu.Visible = !mainMenu.Visible;
        }

        /// <summary>
        /// Applies the saved pane options, then the stored divider, size and startup state. Without
        /// a saved layout, only the pane options are applied.
        /// </summary>
        private void RestoreLayout()
        {
            if (!OptionManager.Options.ShowSessionSectionPane)
            {
                ToggleNavigation();
            }
            if (!OptionManager.Options.ShowTopSectionPane)
            {
                // The handler is detached while the toggle is set to inactive, so the change does
                // not run OnToggleTopPane and flip and save the option a second time.
                butToggleMenu.Toggled -= OnToggleTopPane;
                mainMenu.Visible = false;
                butToggleMenu.Active = false;
                butToggleMenu.Toggled += OnToggleTopPane;
            }

            var layoutInfo = LayoutManager.LoadLayout<LayoutInfo>();
            if (layoutInfo == null)
                return;

            splitView.Position = layoutInfo.SplitViewDividerX;

            // A maximised start ignores the stored size; a minimised start first resizes, so the
            // window comes back at its stored size.
            if (OptionManager.Options.StartupFormState == StartupFormState.Maximise)
            {
                Maximize();
            }
            else
            {
                base.Window.Resize(layoutInfo.WindowWidth, layoutInfo.WindowHeight);

                if (OptionManager.Options.StartupFormState == StartupFormState.Minimize)
                {
                    Iconify();
                }
            }
        }

        /// <summary>
        /// AutoReset is left at its default, so stopping here keeps the timer from firing again
        /// every 500 ms.
        /// </summary>
        private void SearchTimer_Tick(object sender, EventArgs args)
        {
            searchTimer.Stop();

            ThreadManager.Invoke(ApplyFilter);
        }

        /// <summary>
        /// Setting RetVal to true keeps GTK from closing the window when QuitApplication returns
        /// false.
        /// </summary>
        private void Window_DeleteEvent(object sender, DeleteEventArgs a)
        {
            if (!ActionManager.QuitApplication())
                a.RetVal = true;
        }

        /// <summary>
        /// Only transitions that include the Iconified flag are passed to the minimise handling.
        /// </summary>
        private void Window_StateEvent(object sender, WindowStateEventArgs args)
        {
            if (args.Event.NewWindowState.HasFlag(WindowState.Iconified))
            {
                UIManager.MinimizeApplication();
            }
        }

        private void OnSearchMenu(object sender, EventArgs args)
        {
            new SearchMenu().Popup();
        }

        /// <summary>
        /// Applies the filter only when filtering waits for the Enter key; otherwise the debounce
        /// timer has already scheduled it.
        /// </summary>
        private void OnSearchEnter(object sender, EventArgs args)
        {
            if (OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption)
                ThreadManager.Invoke(ApplyFilter);
        }

    }
}
