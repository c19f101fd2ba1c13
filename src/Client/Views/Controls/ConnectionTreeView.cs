/*
 * Shows connections in a GTK tree whose model is a TreeModelFilter over a TreeStore with four
 * columns: icon, display name, a tag object and a visibility flag. LoadConnectionList clears the
 * store, adds a session root row, builds group rows from backslash-separated group paths and
 * appends a row for each connection under its group, with groupNodes caching group rows by full
 * path. The selection properties read the tag column of the selected rows and turn group rows into
 * the connections beneath them. ApplyFilter only rewrites the visibility column and refilters, so
 * filtering does not rebuild the store. Expansion state is saved and restored around reloads
 * through ConnectionTreeStateHelper, and mouse, keyboard and selection events are forwarded to the
 * OnDoubleClick, OnRightClick and OnSelectionChange callbacks.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.ServicesCore.Services;
using Daldevel.RemoteDesktopManager.Forms;
using Client.Windows;
using System.Linq;
using Gdk;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;


    /// <summary><para><see cref="T:Gtk.TreeView" /> implementation of <see cref="T:Daldevel.RemoteDesktopManager.Forms.ITreeConnectionSource" />.</para></summary>
namespace Client.Views.Controls {
/// <summary>
/// Tag column values: a Connection for connection rows, a StringTag with the full backslash path
/// for group rows and placeholder rows, and an IntTag holding SESSION_ROOT_TAG for the session
/// root.
/// </summary>
public class ConnectionTreeView : TreeView, ITreeConnectionSource {
		#region Fields

		/// <summary>The connection tree column image.</summary>
		private const int CONN_TREE_COLUMN_IMAGE = 0;

		/// <summary>The connection tree column name.</summary>
		private const int CONN_TREE_COLUMN_NAME = 1;

		/// <summary>The connection tree column visible.</summary>
		private const int CONN_TREE_COLUMN_VISIBLE = 3;

		/// <summary>The connection tree column tag.</summary>
		public const int CONN_TREE_COLUMN_TAG = 2;

		/// <summary>The session root tag.</summary>
		public const int SESSION_ROOT_TAG = 0;

		/// <summary>true if end load, false if not.</summary>
		private bool firstLoadDone;

		/// <summary>
		/// A dictionary of groups (the key is the group name, the value is the tree node).
		/// </summary>
		private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();

		/// <summary>The force refresh connection view.</summary>
		private bool forceRefreshConnectionView = true;

		/// <summary>true if this object is filtered.</summary>
		private bool isFiltered;

		#endregion

		#region Constructors

		public ConnectionTreeView(IntPtr raw) : base(raw) {
			ButtonPressEvent += OnButtonPressed;
			ButtonReleaseEvent += OnButtonReleased;
			RowActivated += OnRowActivated;
			Selection.Changed += OnTreeSelectionChanged;
			// PopupMenu fires for keyboard-invoked context menus, so those reach the same
			// OnRightClick callback as a right mouse release.
			PopupMenu += (o, args) => { OnRightClick?.Invoke(this);};
			
			ConnectionTreeStateHelper = new ConnectionTreeStateHelper(this);

			
			// The visibility column is linked only if a TreeModelFilter is already set as Model
			// when this constructor runs.
			if (Model is TreeModelFilter treeModelFilter) treeModelFilter.VisibleColumn = CONN_TREE_COLUMN_VISIBLE;
			
		}


		#endregion

		#region Properties

		public Connection CurrentConnection
		{
			get
			{
				var connections = CurrentConnections;
				// Because CurrentConnections expands group rows, a selected group yields the first
				// connection found beneath it, or null when there is none.
				return connections.Length == 0 ? null : connections[0];
			}
		}

		public Connection[] CurrentConnections {
			get {
				// Paths are in filter coordinates, so Model.GetIter and GetGroupConnections see
				// only rows whose visibility column is true.
				var treePaths = Selection.GetSelectedRows();
				if (treePaths.IsEmpty()) return new Connection[0];

				List<Connection> list = new List<Connection>();

				foreach (TreePath path in treePaths) {
					if (Model.GetIter(out TreeIter iter, path)) {
						// Group-type connection rows are skipped; any other tag (group StringTag,
						// root IntTag or placeholder) is expanded into the connections under that
						// row without group entries, de-duplicated against what is already listed.
						switch (Model.GetValue(iter, CONN_TREE_COLUMN_TAG)) {
							case Connection connectionItem:
								// This continue moves on to the next selected path, not just out
								// of the switch.
								if (list.Exists(c => c == connectionItem)) continue;
								if (connectionItem.ConnectionType != ConnectionType.Group) list.Add(connectionItem);
								break;
							default:
								var connections = GetGroupConnections(Model, iter, false);
								if (list.Count == 0)
									list.AddRange(connections);
								else
									foreach (var conn in connections) {
										if (!list.Exists(c => c == conn)) list.Add(conn);
									}
								break;
						}
					}
				}

				return list.ToArray();
			}
		}

		/// <summary>
		///  Same as CurrentConnections but with root nodes instead of group
		/// </summary>
		public Connection[] CurrentConnectionsOrFolders
		{
			get
			{
				var treePaths = Selection.GetSelectedRows();
				// Returns an empty array when the first selected row is the session root, even if
				// other rows are selected too.
				if (treePaths.IsEmpty() || IsConnectionRootSelected) return new Connection[0];

				List<Connection> list = new List<Connection>();

				foreach (TreePath path in treePaths)
				{
					if (Model.GetIter(out TreeIter iter, path))
					{
						switch (Model.GetValue(iter, CONN_TREE_COLUMN_TAG))
						{
							case Connection connectionItem:
								if (!list.Exists(c => c == connectionItem) && connectionItem.ConnectionType != ConnectionType.Group)
									list.Add(connectionItem);
								break;
							default:
								var connections = GetGroupConnections(Model, iter, true);
								// With includeConnectionGroup true, element 0 of a StringTag row
								// is its own group connection (real or virtual), so a selected
								// folder contributes itself and not its contents.
								list.Add(connections[0]);
								break;
						}
					}
				}

				return list.ToArray();
			}
		}

		/// <summary>
		/// Unlike CurrentConnections, group entries are kept: a connection row is added whatever
		/// its type, and a group row adds its group connection followed by every group and
		/// connection beneath it.
		/// </summary>
		public Connection[] CurrentConnectionsWithGroups {
			get {
				var treePaths = Selection.GetSelectedRows();
				if (treePaths.IsEmpty()) return new Connection[0];

				List<Connection> list = new List<Connection>();

				foreach (TreePath path in treePaths) {
					if (Model.GetIter(out TreeIter iter, path)) {
						switch (Model.GetValue(iter, CONN_TREE_COLUMN_TAG)) {
							case Connection connectionItem:
								if (list.Exists(c => c == connectionItem)) continue;
								list.Add(connectionItem);
								break;
							default:
								var connections = GetGroupConnections(Model, iter, true);
								if (list.Count == 0)
									list.AddRange(connections);
								else {
									foreach (var conn in connections) {
										if (!list.Exists(c => c == conn)) list.Add(conn);
									}
								}
								break;
						}
					}
				}

				return list.ToArray();
			}
		}

		public Connection CurrentConnectionWithGroup => CurrentConnectionsWithGroups.Length == 0 ? null : CurrentConnectionsWithGroups[0];

		/// <summary>
		/// The group-aware list is used only when this tree is the main form's tree source and
		/// group details are shown; otherwise CurrentConnection, which skips group entries, is
		/// returned.
		/// </summary>
		public Connection CurrentFocusedConnection => ArrayUtils.IsNullOrEmpty(CurrentConnectionsWithGroups) ? null : UIService.FrmMain.TreeSource == this && UIService.IsShowGroupDetails ? CurrentConnectionsWithGroups[0] : CurrentConnection;

		public string CurrentGroup {
			get {
				// The session root maps to an empty group name, a selected group row returns the
				// full path from its StringTag, and a connection row returns its GroupMain.
				if (IsConnectionRootSelected) return string.Empty;

				if (IsGroupSelected) {
					var treePaths = Selection.GetSelectedRows();
					if (treePaths.IsEmpty()) return null;

					if (Model.GetIter(out TreeIter iter, treePaths[0]))
						return (Model.GetValue(iter, CONN_TREE_COLUMN_TAG) as StringTag)?.Value;
				}

				return CurrentConnection?.GroupMain;
			}
		}

		public Connection CurrentGroupConnection {
			get {
				if (!IsGroupSelected) return null;
				string group = CurrentGroup;
				// An empty name still yields a virtual group connection: created through
				// ConnectionService in private view mode (per UIService, not this tree's
				// ViewMode), otherwise taken from ConnectionManager.
				if (string.IsNullOrEmpty(group)) {
					return UIService.ViewMode != Daldevel.RemoteDesktopManager.ViewMode.Private
							   ? ConnectionManager.GetVirtualGroupConnection(group)
							   : ConnectionService.CreateVirtualGroupConnection(group);
				}
				// A real group connection is preferred; the virtual one is used only when the
				// lookup finds none.
				var connGroup = FindConnectionGroup(group);
				if (connGroup != null) return connGroup;
				return UIService.ViewMode != Daldevel.RemoteDesktopManager.ViewMode.Private
						   ? ConnectionManager.GetVirtualGroupConnection(group)
						   : ConnectionService.CreateVirtualGroupConnection(@group);
			}
		}

		public bool IsConnectionRootSelected {
			get {
				var treePaths = Selection.GetSelectedRows();
				if (treePaths.IsEmpty()) return false;

				// Only the first selected row is checked; SessionsRoot is a store iter, so it is
				// converted to filter coordinates before comparing.
				if (Model.GetIter(out TreeIter iter, treePaths[0])) return iter.Equals((Model as TreeModelFilter)?.ConvertChildIterToIter(SessionsRoot));
				return false;
			}
		}

		public bool IsFavorites => UseOptionFilter && OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter;

		public bool IsFiltered
		{
			get
			{
				// The favorites-only option reports the tree as filtered even after ApplyFilter
				// cleared the text.
				if (IsFavorites) return true;

				return isFiltered;
			}
		}

		public bool IsGroupSelected
		{
			get
			{
				if (ViewMode == ConnectionViewMode.Favorite) return false;
				var treePaths = Selection.GetSelectedRows();
				if (treePaths.IsEmpty()) return false;

				// Any StringTag row counts, which includes group rows and the placeholder rows
				// made by AddNode; the root carries an IntTag and does not.
				return Model.GetIter(out TreeIter iter, treePaths[0]) && Model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag;
			}
		}

		public ConnectionRootType RootType { get; }

		public Action<IConnectionSource> OnDoubleClick { get; set; }

		public Action<IConnectionSource> OnRightClick { get; set; }

		public Action<IConnectionSource> OnSelectionChange { get; set; }

		/// <summary>
		/// The default test delegates to FilterManager; ApplyFilter calls it for every row, so rows
		/// whose tag resolves to no connection pass null.
		/// </summary>
		public System.Func<Connection, bool> IsIncluded { private get; set; } = x =>
		{
			return FilterManager.Include(x, false);
		};

		public bool UseOptionFilter { get; set; }

		/// <summary>Gets or sets the view mode.</summary>
		/// <value>The view mode.</value>
		public ConnectionViewMode ViewMode { get; set; }

		/// <summary>Gets the connection store.</summary>
		/// <value>The connection store.</value>
		private TreeStore ConnectionStore => (Model as TreeModelFilter)?.ChildModel as TreeStore;

		/// <summary>Gets the connection tree state helper.</summary>
		/// <value>The connection tree state helper.</value>
		private ConnectionTreeStateHelper ConnectionTreeStateHelper { get; }

		/// <summary>Gets or sets the sessions root.</summary>
		/// <value>The sessions root.</value>
		private TreeIter SessionsRoot { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// The selection is captured first because hidden rows leave the filter model and with it
		/// the selection.
		/// </summary>
		public void ApplyFilter(string filterText) {
			TreeStore model = ConnectionStore;
			Connection firstConnectionFound = null;
			var selectedConnections = CurrentConnectionsOrFolders;
			var visibleConnections = new List<Connection>();
			
			if (string.IsNullOrEmpty(filterText)) {
				isFiltered = false;
				// Empty filter: each row's visibility comes straight from IsIncluded, and every
				// row's connection is recorded as visible, even on rows just hidden.
				model?.Foreach((m, path, iter)  =>
							   {
								   // Group rows hold no Connection, so their group connection is
								   // looked up by the StringTag's full path; the root and
								   // placeholders resolve to null.
								   Connection connection = (m.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection) ??
														   (m.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag
																? FindConnectionGroup(tag.Value, false)
																: null);

								   var isVisible = IsIncluded(connection);
								   m.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, isVisible);
								   visibleConnections.Add(connection);
								   // Returning false keeps TreeModel.Foreach walking every row;
								   // true would stop it.
								   return false;
							   });
			} else {
				isFiltered = true;
				model?.Foreach((m, path, iter) =>
				               {
					               Connection connection = (m.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection) ??
					                                       (m.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag
						                                        ? FindConnectionGroup(tag.Value, false)
						                                        : null);

					               // While filtering, sub-connections are hidden unless
					               // IncludeSubConnectionsInFilter is set; otherwise the
					               // IsIncluded delegate decides.
					               bool isIncluded = connection != null && connection.IsChild && !OptionManager.Options.IncludeSubConnectionsInFilter ? false : IsIncluded(connection);

					               m.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, isIncluded);

					               if (isIncluded) {
						               //Found the first visible node, so we search the parent node
						               if (firstConnectionFound == null) firstConnectionFound = connection;
						               visibleConnections.Add(connection);
						               // Every ancestor of a match is made visible, e.g. a match
						               // inside A\B also shows the B row, the A row and the root;
						               // reassigning iter only changes this callback's local copy.
						               while (m.IterParent(out TreeIter parentIter, iter)) {
							               m.SetValue(parentIter, CONN_TREE_COLUMN_VISIBLE, true);
							               iter = parentIter;
						               }
					               }
					               return false;
				               });
			}
			
			// The root is forced visible and renamed after the walk, so its label gains or loses
			// the filtered suffix from GetRootText.
			ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_VISIBLE, true);
			ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_NAME, GetRootText());

			(Model as TreeModelFilter)?.Refilter();
			// A filtered tree is fully expanded to show every match; an unfiltered one only opens
			// the root and leaves the selection as it is.
			if(isFiltered)
				ExpandAll();
			else
				ExpandRoot(false); //We want the root expanded when not filtering
			
			
			

			//Try to maintain the selection of Connection Entry
			List<Connection> connectionsToSelect = new List<Connection>();
			
			// Previous selections are reselected only if recorded as visible; if nothing ends up
			// selected, the first match is chosen, or the root when nothing matched.
			foreach (Connection c in selectedConnections) {
				if (visibleConnections.Contains(c))
					connectionsToSelect.Add(c);
			}
			if(connectionsToSelect.Any())
				SelectConnections(connectionsToSelect.ToArray());
			//Otherwise select the first connection found
			if (Selection.CountSelectedRows() < 1) {
				if (!visibleConnections.Any()) {
					// The root is the first top-level row and stays visible, so its store path is
					// also its filter path.
					Selection.SelectPath(ConnectionStore.GetPath(SessionsRoot));
				} else {
					if (firstConnectionFound != null)
						SelectConnection(firstConnectionFound);
				}
			}
		}

		public void ScrollToSelectedConnection() {
			// Scrolls only vertically, since no column is given, and aligns the first selected row
			// with the top of the view.
			ScrollToCell(Selection.GetSelectedRows()[0], null, true, 0, 0);
		}

		public void BeginRename()
		{
			// A selected group is renamed through its group connection, which may be virtual;
			// otherwise CurrentConnection is renamed.
			Connection connection = IsGroupSelected ? CurrentGroupConnection : CurrentConnection;

			if (connection == null) return;
			// A false EnableEdit returns silently, while a failed CanEdit shows the access-denied
			// dialog first.
			if (!SecurityManager.EnableEdit(connection)) return;

			CanSaveResult result = SecurityManager.CanEdit(connection);
			if (!result.Result)
			{
				UIService.ShowAccessDenied(result);
				return;
			}
			EnterNewNameDialog renameForm = new EnterNewNameDialog(connection.Name);
			try
			{
				// Any response other than Yes cancels; the finally block still destroys the
				// dialog.
				if (renameForm.Run() != (int)ResponseType.Yes) return;
				if (connection.ConnectionType == ConnectionType.Group)
				{
					string name = renameForm.Name;
					// Group names are backslash paths: outer backslashes are trimmed, doubled ones
					// collapsed, then the parent path prefixed, so entering \Web\\Prod\ under
					// parent Servers gives Servers\Web\Prod.
					name = name.Trim(new char[] { '\\' });
					while (name.Contains(@"\\")) name = name.Replace(@"\\", @"\");


					string parentGroupName = string.Empty;
					if (!string.IsNullOrEmpty(connection.ParentGroupName)) parentGroupName = connection.ParentGroupName + @"\";

					string oldGroupName = connection.GroupMain;
					string newGroupName = parentGroupName + name;

					// An unchanged path returns without RenameGroup or a refresh.
					if (oldGroupName == newGroupName) return;
					ActionManager.RenameGroup(oldGroupName, newGroupName, Guid.Empty);

				}
				else
				{
					connection.Name = renameForm.Name;
					// A sub-connection is saved through its parent connection rather than on its
					// own.
					if (connection.IsChild)
					{
						ConnectionService.SaveConnection(ConnectionService.DataSource, connection.Parent, null, ConnectionDataSourceDestination.Current, true);
					}
					else
					{
						ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.Current, true);
					}
				}

				// The flag makes the default view rebuild even when ConnectionService reports no
				// change; finally clears it whatever happens.
				forceRefreshConnectionView = true;
				RefreshView(true);
			}
			finally
			{
				forceRefreshConnectionView = false;
				renameForm.Destroy();
			}
		}
		
		public void CollapseAll() {
			// Hides TreeView.CollapseAll so the root stays open, and ExpandRoot also selects the
			// root row.
			base.CollapseAll();
			ExpandRoot();
		}

		public void RefreshView(bool checkOnline) { LoadConnections(); }

		/// <summary>Loads the connections.</summary>
		private void LoadConnections() {
			// Favorites and private views always reload; the default view reloads only when
			// RefreshConnections returns true or forceRefreshConnectionView is set, and clears the
			// flag once used.
			switch (ViewMode) {
			case ConnectionViewMode.Favorite:
			{
				// The selection is read before the store is cleared and restored by connection
				// afterwards.
				Connection[] selectedConnections = CurrentConnections;
				
				var favoriteConnections = FavoriteManager.GetFavorites(FavoriteView.Connection);
				foreach (var connection in favoriteConnections) connection.ResetNameFormatted();
				LoadConnectionList(favoriteConnections);

				SelectConnections(selectedConnections);
				break;
			}
			case ConnectionViewMode.Private:
				PrivateConnectionService.Refresh();
				LoadConnectionList(PrivateConnectionService.Connections);
				break;
			default:
				if (ConnectionService.RefreshConnections() || forceRefreshConnectionView) {
					forceRefreshConnectionView = false;
					LoadConnectionList(ConnectionService.Connections);
				}
				break;
			}
		}

		/// <summary>Loads the connection list.</summary>
		/// <param name="connections">The connections.</param>
		public void LoadConnectionList(Connection[] connections, bool saveState = true) {
			// Read before ClearConnectionTree empties the store, so this connection can be
			// expanded to and reselected after the rebuild.
			Connection currentConnection = CurrentConnection;
			// State is saved only when saveState is true, outside favorites view, and once a load
			// that reached the connection list has finished.
			if (firstLoadDone && saveState) {
				if(ViewMode != ConnectionViewMode.Favorite)
					ConnectionTreeStateHelper.SaveState();
			}

			ClearConnectionTree();

			// An enterprise data source without a ready enterprise registration, or a repository
			// that is not ready while online, leaves only one selected placeholder row and no
			// session root.
			if (DataSourceManager.DataSource.IsEnterpriseDataSource) {
				if (!RegistrationManager.IsReady || !RegistrationManager.IsEnterpriseEdition) {
					TreeIter noEnterpriseLicenseNode = AddNode(UIResources.lblNoEnterpriseLicenseFound);
					Selection.SelectPath(ConnectionStore.GetPath(noEnterpriseLicenseNode));
					return;
				}
			}


			if (!ConnectionManager.IsReady && !OfflineManager.IsOffline) {
				TreeIter node = AddNode(RepositoryManager.IsLocked ? UIResources.lblLocked : UIResources.lblNotConnected);
				
				Selection.SelectPath(ConnectionStore.GetPath(node));
				return;
			}

			SessionsRoot = AddNode(GetRootText());
			// The root's StringTag from AddNode is replaced by an IntTag, so the root is not taken
			// for a group row.
			ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_TAG, new IntTag(SESSION_ROOT_TAG));

			if (connections.Length == 0) {
				ExpandRoot();
			} else {
				// When filtered, groups are not pre-created here; LoadConnectionInTreeNode still
				// builds each connection's group path on demand.
				if (!this.IsFiltered) {
					//Create all groups first.
					foreach (var connection in GroupConnectionService.GetConnectionGroupList(connections, false, true)) {
						switch (connection.ConnectionType) {
						case ConnectionType.MetaInformation:
							CreateGroup(SessionsRoot, connection.GroupMain, null);
							break;
						case ConnectionType.Delimiter:
							CreateGroup(SessionsRoot, connection.GroupMain, null);
							break;
						default:
							TreeIter groupRootNode = GetGroupRoot(connection);

							// AsGroup passes only Group-type entries, so only real group
							// connections set a group row's icon and formatted name.
							CreateGroup(groupRootNode, connection.GroupMain, AsGroup(connection)); 

							break;
						}
					}
				}
				// Array.Reverse reverses the passed array in place, which changes the order in
				// which rows are appended.
				if(OptionManager.Options.ShowTreeViewGroupLast)
					Array.Reverse(connections);
				//Then load all the connections.
				foreach (Connection c in connections) {
					switch (c.ConnectionType) {
					case ConnectionType.MetaInformation:
						LoadConnectionInTreeNode(SessionsRoot, TreeIter.Zero, c);
						break;
					case ConnectionType.Delimiter:
						LoadConnectionInTreeNode(SessionsRoot, TreeIter.Zero, c);
						break;
					default:
						if (c.ConnectionType == ConnectionType.Group)
							LogManager.LogDebug($"Loading Group {c.Name} [{c.ID}]", DebugLevel.Verbose);
						else
							LogManager.LogDebug($"Loading Connection {c.Name} [{c.ID}]", DebugLevel.Verbose);

						TreeIter groupRootNode = GetGroupRoot(c);
						LoadConnectionInTreeNode(groupRootNode, TreeIter.Zero, c);
						break;
					}
				}

				// Outside favorites view, a failed state restore falls back to expanding the root;
				// favorites view skips both.
				if (ViewMode != ConnectionViewMode.Favorite && !ConnectionTreeStateHelper.LoadState())
				{
					ExpandRoot();
				}

				// The connection selected before the reload is found again by ID and its path
				// expanded; with none, the root is selected.
				if (currentConnection != null)
					ExpandToSelectedEntry(currentConnection);
				else ExpandRoot();
				
				// Placeholder loads and empty lists return or skip this, so they never set
				// firstLoadDone.
				if (!firstLoadDone)
					firstLoadDone = true;
			}
		}

		/// <summary>Loads tree state.</summary>
		public void LoadTreeState() {
			ConnectionTreeStateHelper.LoadState();
		}

		public void LoadSelectionState()
		{
			ConnectionTreeStateHelper.LoadSelectionState();
		}

		/// <summary>Saves the tree state.</summary>
		public void SaveTreeState()
		{
			ConnectionTreeStateHelper.SaveState();
		}

		/// <summary>
		/// Replaces the selection unless extendSelection is true, then scrolls to the first
		/// selected row.
		/// </summary>
		public void SelectConnection(Connection connection, bool extendSelection)
		{
			ExpandToSelectedEntry(connection, extendSelection);
			ScrollToSelectedConnection();
		}

		public void SelectConnection(Connection connection)
		{
			SelectConnection(connection, false);
		}

		public void SelectConnections(Connection[] connections)
		{
			// The first call clears the selection and later ones add to it; a connection not found
			// in the visible tree selects the first top-level row instead.
			var extendSelection = false;
			
			foreach (Connection c in connections)
			{
				SelectConnection(c, extendSelection);
				extendSelection = true;
			}
		}

		/// <summary>Selects the group.</summary>
		/// <param name="groupName">Name of the group.</param>
		public void SelectGroup(string groupName, ConnectionRootType connectionRootType) {
			// connectionRootType plays no part; the group is found by its full path, and a null
			// result leaves the first top-level row selected.
			Connection selectedEntry = FindConnectionGroup(groupName, false);
			SelectConnection(selectedEntry);
		}
		
		public ITreeListNode[] CurrentSelectedNodes { get; }
		public ITreeList TreeView { get; }

		/// <summary>Updates the connected connection.</summary>
		/// <param name="id">The identifier.</param>
		/// <param name="groupName">Name of the group.</param>
		/// <param name="remoteAppName">Name of the remote application.</param>
		public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName) {
			
			// The icon changes only for the row matched by ID, group path and remote app name, and
			// only while the connection is opened embedded and belongs to the current data source.
			if(!GetConnectionIter(id, groupName, remoteAppName, out TreeIter iter))
				return;
			
			if (ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection) {
				if (connection.ID == id && connection.IsRemoteApp(remoteAppName) && groupName == connection.GroupMain) {
					if (!OpenedConnectionManager.IsOpenedEmbedded(connection))
					{
						return;
					}
					if(connection.DataSourceID == ConnectionService.DataSource.ID)
						ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
				}
			}
		}

		/// <summary>Updates the disconnected connection.</summary>
		/// <param name="id">The identifier.</param>
		/// <param name="groupName">Name of the group.</param>
		/// <param name="remoteAppName">Name of the remote application.</param>
		public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName) {
			
			if (!GetConnectionIter(id, groupName, remoteAppName, out TreeIter iter)) return;
			
			if (ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection) {
				// The regular icon for the connection is restored from ImageManager.
				var pixbuf = ImageManager.GetSmallImage(ImageManager.GetImageIndex(connection)).ToPixbuf();
				ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, pixbuf);
			}
		}

		private static Pixbuf GetGroupImage(Connection connectionGroup) {
			int index = ImageManager.GetImageIndex(connectionGroup);
			// An index of -1 falls back to small image 0.
			if (index == -1) index = 0;
			return ImageManager.GetSmallImage(index).ToPixbuf();
		}

		private TreeIter AddNode(string text) {
			// Appends a top-level row with no icon whose tag is a StringTag of its own text; used
			// for the root and placeholder rows.
			return ConnectionStore.AppendValues(null, text, new StringTag(text), true);
		}

		private Connection AsGroup(Connection connection) {
			if (connection == null || connection.ConnectionType != ConnectionType.Group) return null;
			return connection;
		}
		
		private void AssignGroupValues(TreeIter treeNode, Connection connectionGroup) {
			// TreeIter.Zero serves as the no-row value throughout this class.
			if (treeNode.Equals(TreeIter.Zero) || connectionGroup == null)
				return;

			var store = ConnectionStore;

			Pixbuf pixbuf = GetGroupImage(connectionGroup);
			store.SetValue(treeNode, CONN_TREE_COLUMN_IMAGE, pixbuf);

			// The name column is overwritten only when the formatted group name differs from the
			// raw path.
			if (connectionGroup.GroupMain != connectionGroup.GroupNameFormatted) {
				store.SetValue(treeNode, CONN_TREE_COLUMN_NAME, connectionGroup.GroupNameFormatted);
			}
		}

		/// <summary>Clears the connection tree.</summary>
		private void ClearConnectionTree() {
			// The handler is detached while the store is cleared, so removing selected rows does
			// not fire OnSelectionChange or SetControlStates during the rebuild.
			Selection.Changed -= OnTreeSelectionChanged;
			ConnectionStore?.Clear();
			// groupNodes holds iters into the store, which become invalid once it is cleared, so
			// the cache is emptied with it.
			groupNodes.Clear();
			Selection.Changed += OnTreeSelectionChanged;
		}

		private void CreateGroup(TreeIter root, string groupName, Connection connectionGroup) {
			// Empty group names create nothing; such connections sit directly under the root.
			if (string.IsNullOrEmpty(groupName)) return;

			FindTreeNodeGroup(root, groupName, connectionGroup);
		}

		private void ExpandRoot(bool selectRoot = true)
		{
			var path = ConnectionStore.GetPath(SessionsRoot);
			// The root is expanded only if it has children; selecting it can be turned off.
			if (ConnectionStore.IterHasChild(SessionsRoot))
				ExpandRow(path, false);
			if(selectRoot)
				Selection.SelectPath(path);
		}

		private void ExpandToSelectedEntry(Connection selectedEntry, bool extendSelection = false) {
			if(!extendSelection)
				Selection.UnselectAll();
			
			// Path 0 is the first top-level row, normally the session root, and is the fallback
			// when the entry is null or not found.
			TreePath path = new TreePath("0");
			if (selectedEntry != null) {
				// Walks the filter model, so only visible rows can match; group rows resolve to
				// their group connection and are compared by ID.
				Model?.Foreach((model, treePath, iter) => {
					Connection conn = (model.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection) ??
									  (model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag ? FindConnectionGroup(tag.Value, false) : null);

					if ((conn?.ID ?? Guid.Empty) != selectedEntry.ID) return false;

					// The path is copied so it can be used after the Foreach callback; returning
					// true stops at the first match.
					path = treePath.Copy();
					return true;
				});
			}

			// ExpandToPath opens every ancestor so the selected row is shown.
			ExpandToPath(path);
			Selection.SelectPath(path);
		}

		private Connection FindConnectionGroup(string currentGroup, bool allowNull = true) {
			// Uses the private manager in private view mode (per UIService) and ConnectionManager
			// otherwise.
			return UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.Private
					   ? PrivateConnectionManager.FindConnectionGroup(currentGroup, allowNull)
					   : ConnectionManager.FindConnectionGroup(currentGroup, allowNull);
		}

		private TreeIter FindTreeNodeGroup(TreeIter treeNode, string groupName, Connection connectionGroup) {
			if (string.IsNullOrEmpty(groupName)) groupName = "(Default)";
			// Trailing backslashes are dropped, so A\B\ and A\B share one row.
			groupName = groupName.TrimEnd('\\');
			
			Dictionary<string, TreeIter> groupDictionary = GetGroupsDictionary(treeNode);
			// A cached full path returns at once; otherwise each level is resolved in turn, e.g.
			// A\B\C visits A, A\B and A\B\C, creating missing rows with the last segment as their
			// text.
			if (groupDictionary.ContainsKey(groupName))
				return groupDictionary[groupName];
			
			string[] treeNodes = groupName.Split('\\');
			string currentGroupName = string.Empty;
			foreach (string text in treeNodes) {
				if (!string.IsNullOrEmpty(currentGroupName)) {
					currentGroupName = currentGroupName + @"\" + text;
				} else {
					currentGroupName = text;
				}
				treeNode = FindTreeNodeSubGroup(treeNode, currentGroupName, text);
			}

			// Only the deepest row gets the group connection's icon and formatted name.
			if (connectionGroup != null && !treeNode.Equals(TreeIter.Zero)) {
				AssignGroupValues(treeNode, connectionGroup);
			}

			return treeNode;
		}

		private TreeIter FindTreeNodeSubGroup(TreeIter root, string groupName, string text) {
			string fullGroupName = groupName;

			// The cache key is the full path; which dictionary is used depends on
			// GetGroupsDictionary.
			Dictionary<string, TreeIter> groupDictionary = GetGroupsDictionary(root);
			if (groupDictionary.ContainsKey(fullGroupName))
				return groupDictionary[fullGroupName];

			TreeStore store = ConnectionStore;

			// A cache miss falls back to scanning root's direct children for a StringTag equal to
			// the full path.
			if (store.IterChildren(out TreeIter child, root)) {
				do {
					object tag = store.GetValue(child, CONN_TREE_COLUMN_TAG);
					if (tag != null) {
						if (tag is StringTag stringTag) {
							if (stringTag.Value == groupName)
								return child;
						}
					}
				} while (store.IterNext(ref child));
			}
			
			// Groups directly under the session root use small image 0; deeper groups use their
			// group connection's image.
			Pixbuf pixbuf = ImageManager.GetSmallImage(0).ToPixbuf();

			if (!root.Equals(SessionsRoot)) {
				pixbuf = GetGroupImage(FindConnectionGroup(groupName));
			}
			
			// The row shows only the last path segment, but its tag holds the full path, which the
			// selection and filter code use to look up the group connection.
			TreeIter treeIter = store.AppendValues(root, pixbuf, text, new StringTag(groupName), true);
			if (!groupDictionary.ContainsKey(groupName))
				groupDictionary.Add(fullGroupName, treeIter);

			return treeIter;
		}

		/// <summary>Gets the connection.</summary>
		/// <param name="cursorX">The cursor x coordinate.</param>
		/// <param name="cursorY">The cursor y coordinate.</param>
		/// <returns>The connection.</returns>
		private Connection GetConnection(int cursorX, int cursorY) {
			// With no row under the pointer, the current selection's connection is returned.
			if (!GetPathAtPos(cursorX, cursorY, out TreePath path)) return CurrentConnection;

			return GetConnection(path);
		}

		private Connection GetConnection(TreePath path) {
			TreeModelFilter model = Model as TreeModelFilter;
			TreeIter iter = new TreeIter();

			if ((model == null) || !model.GetIter(out iter, path)) return null;
			// The root row yields null; group rows resolve to their group connection.
			if (model.ConvertIterToChildIter(iter).Equals(SessionsRoot)) return null;

			if (model.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection) return connection;
			if (!(model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag)) return null;
			return FindConnectionGroup(tag.Value, false);
		}

		private bool GetConnectionIter(Guid id, string groupName, string remoteAppName, out TreeIter iter){
			TreeIter connectionIter = TreeIter.Zero;

			// Searches the unfiltered store, so hidden rows are found too; the first row matching
			// ID, group and remote app wins.
			ConnectionStore.Foreach((treeModel, path, treeIter) => {
				if (!(treeModel.GetValue(treeIter, CONN_TREE_COLUMN_TAG) is Connection connection))
					return false;

				if (connection.ID == id && connection.GroupMain == groupName && connection.IsRemoteApp(remoteAppName))
				{
					connectionIter = treeIter;
					return true;
				}
				return false;
			});

			iter = connectionIter;
			return !connectionIter.Equals(TreeIter.Zero);
		}

		/// <summary>
		/// Recursive: a Connection child is added directly and any other child is descended into,
		/// so group A holding x and subgroup B holding y gives [x, y], or [A, x, B, y] when group
		/// entries are included.
		/// </summary>
		private Connection[] GetGroupConnections(ITreeModel model, TreeIter node, bool includeConnectionGroup) {
			List<Connection> list = new List<Connection>();

			if (includeConnectionGroup) {
				if (model.GetValue(node, CONN_TREE_COLUMN_TAG) is StringTag tag) {
					var value = FindConnectionGroup(tag.Value, true);
					if (value != null) {
						list.Add(value);
					} else {
						// Here the private check uses this tree's ViewMode; a missing group gets a
						// new virtual connection in private mode, or ConnectionManager's virtual
						// one otherwise.
						list.Add(ViewMode == ConnectionViewMode.Private
									 ? ConnectionManager.CreateVirtualGroupConnection(tag.Value)
									 : ConnectionManager.GetVirtualGroupConnection(tag.Value));
					}
				}
			}

			if (model.IterHasChild(node)) {
				int i, count = model.IterNChildren(node);
				for (i = 0; i < count; i++) {
					// Children are read by index; a failed lookup ends the loop early.
					if (!model.IterNthChild(out TreeIter iter, node, i)) break;
					if (!(model.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection)) {
						Connection[] groupConnections = GetGroupConnections(model, iter, includeConnectionGroup);
						if (groupConnections.Length != 0) {
							list.AddRange(groupConnections);
						}
					}
					else list.Add(connection);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// The cache is keyed by the given row's parent, or by the row itself when it is top-level,
		/// so the root and its direct children share one dictionary.
		/// </summary>
		private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeNode) {			
			TreeIter rootNode = treeNode;
			if (ConnectionStore.IterParent(out var parentNode, rootNode)) {
				rootNode = parentNode;
			}
			if (!groupNodes.ContainsKey(rootNode)) {
				groupNodes.Add(rootNode, new Dictionary<string, TreeIter>());
			}
			return groupNodes[rootNode];
		}

		/// <summary>
		/// Every connection is placed under the session root.
		/// </summary>
		private TreeIter GetGroupRoot(Connection connection) => SessionsRoot;

		private string GetRootText() {
			try {
				string rootName = RootConnectionManager.RootConnection.Name;
				string sessionListText = UIResources.gbSessionList;
				// A default-named (compared case-insensitively) or empty root shows the data
				// source name instead.
				if (rootName.ToUpper() == RootConnectionManager.DEFAULT_ROOT_NAME.ToUpper() || rootName == string.Empty) {
					sessionListText = ConnectionManager.DataSource.Name;
				} else {
					sessionListText = rootName;
				}

				// Private view replaces the name but still gets the suffixes; favorites view
				// returns its label before any suffix is added.
				switch (ViewMode) {
					case ConnectionViewMode.Private:
						sessionListText = UIResources.mnuPrivateVault;
						break;
					case ConnectionViewMode.Favorite:
						return UIResources.lblFavorites;
				}

				if (IsFiltered)
					sessionListText = sessionListText + " " + UIResources.lblFilteredWithParenthesis;

				if (IsFavorites)
					sessionListText = sessionListText + " - " + UIResources.lblFavoritesOnly;

				return sessionListText;
			}
			catch (RootException) {
				return UIResources.lblNotConnected;
			}
		}

		private bool Include(Connection connection) {
			return true;
		}

		/// <summary>Loads the connection in tree node.</summary>
		/// <param name="root">	  The root.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="connection">The connection.</param>
		private void LoadConnectionInTreeNode(TreeIter root, TreeIter parent, Connection connection) {
			TreeStore store = ConnectionStore;
			if (!Include(connection) && parent.Equals(TreeIter.Zero)) {
				LogManager.LogDebug("Excluded connection: parent = null && IsExcluded", DebugLevel.Debug);
				return;
			}
			// RdpConfigured entries never get a row.
			if (connection.ConnectionType == ConnectionType.RdpConfigured)//No show RDP config
				return;

			TreeIter node;
			// A top-level call (parent Zero) places the connection under its group row, creating
			// the path if needed; Group-type entries stop there, so they only ensure their group
			// row.
			if (parent.Equals(TreeIter.Zero)) {
				TreeIter newParent = root;

				if (!string.IsNullOrEmpty(connection.GroupMain)) {
					newParent = FindTreeNodeGroup(root, connection.GroupMain, AsGroup(connection));
				}

				if (connection.ConnectionType == ConnectionType.Group) return;

				// The tag column stores the Connection object itself, which the selection
				// properties read back.
				node = store.AppendValues(newParent, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
			} else {
				if (connection.ConnectionType == ConnectionType.Group) return;

				node = store.AppendValues(parent, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
			}

			// Connections already opened embedded show the connected icon right after a reload.
			if (OpenedConnectionManager.IsOpenedEmbedded(connection)) {
				SetNodeConnected(node);
			}

			// Children are appended recursively beneath this row when LoadSubConnectionInTreeView
			// is on; Group-type children are skipped.
			if (OptionManager.Options.LoadSubConnectionInTreeView) {
				foreach (Connection sub in connection.Children) {
					LoadConnectionInTreeNode(root, node, sub);
				}
			}
		}

		/// <summary>
		/// ConnectBefore runs this ahead of the TreeView's own press handling; for a right click
		/// with several rows selected, RetVal true stops that handling, so the multi-row selection
		/// stays for the context menu.
		/// </summary>
		[GLib.ConnectBefore]
		private void OnButtonPressed(object sender, ButtonPressEventArgs arg) {
			if (arg.Event.Button == 3 && Selection.GetSelectedRows().Length > 1) {
				arg.RetVal = true;
			}
		}

		private void OnButtonReleased(object sender, ButtonReleaseEventArgs arg) {
			// The context-menu callback fires on release of button 3, after the press handler has
			// kept any multi-row selection.
			if (arg.Event.Button == 3) {
				OnRightClick?.Invoke(this);
			}
		}

		private void OnRowActivated(object sender, RowActivatedArgs args) {
			OnDoubleClick?.Invoke(this);
		}

		private void OnTreeSelectionChanged(object sender, EventArgs args)
		{
			// With several rows selected only the main form's control states are refreshed;
			// OnSelectionChange fires only for single or empty selections.
			if (Selection.CountSelectedRows() > 1)
				UIManager.FrmMain.SetControlStates();
			else
				OnSelectionChange?.Invoke(this);
		}

		private void SetNodeConnected(TreeIter node) {
			// Swaps the icon column to the connected status image.
			ConnectionStore?.SetValue(node, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
		}

		/// <summary>
		/// Explicit interface member forwarding to TreeView.ExpandAll.
		/// </summary>
		void ITreeConnectionSource.ExpandAll()
		{
			ExpandAll();
		}
		
		#endregion
	}
}
