/*
 * Checks the GTK main window over a sample vault: the tree it shows, filtering by text and by
 * options, switching navigation views, locking and the layout kept between runs. Start resets the
 * environment, saves the sample vault and shows a window, pumping events so the tree is filled
 * before anything is read. Rows flattens a tree model into indented names that tests compare with
 * expected lists. Each test builds its own window and destroys it before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Objects;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;
using LayoutManager = Daldevel.RemoteDesktopManager.Services.Managers.LayoutManager;

namespace RemoteDesktopManager.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// A main window over the sample vault, shown.
        /// </summary>
        internal static MainWindow Start()
        {
            TestEnvironment.Reset();
            DataSourceTests.SaveSampleVault();
            var window = new MainWindow();
            window.Show();
            // Pumping lets GTK handle the pending events so the window and tree are built when the
            // test reads them.
            TestEnvironment.Pump(200);
            return window;
        }

        /// <summary>
        /// The visible rows of a tree, indented by depth.
        /// </summary>
        internal static List<string> Rows(TreeView tree)
        {
            var rows = new List<string>();
            // Returning false keeps the walk going; column 1 holds the name, and the root at depth
            // 1 gets no indent, so db01 at depth 4 becomes "   db01".
            tree.Model.Foreach((model, path, iter) =>
            {
                rows.Add(new string(' ', path.Depth - 1) + model.GetValue(iter, 1));
                return false;
            });
            return rows;
        }

        [Fact]
        public void Start_ShowsTheVaultTree_WithTheDataSourceAsRoot_AndNestedFolders()
        {
            var window = Start();
            var tree = (ConnectionTreeView)window.TreeSource;
            tree.ExpandAll();

            // The data source is the single root; "web01 console" sits one level under web01, and
            // "root entry" is outside any folder.
            Assert.Equal(new[] { "Local", " Databases", "  Prod", "   db01", " Servers", "  Linux", "   web01", "    web01 console", " root entry" }, Rows(tree));
            window.Destroy();
        }

        [Fact]
        public void Filter_ShowsTheMatchesAndTheirFolders_AndMarksTheRoot()
        {
            var window = Start();
            var tree = (ConnectionTreeView)window.TreeSource;

            // "WEB" in capitals still finds web01, so matching ignores case; only the folders
            // leading to the match stay and the root gets "(Filtered)".
            window.Filter = "WEB";
            window.ApplyFilter();

            Assert.Equal(new[] { "Local (Filtered)", " Servers", "  Linux", "   web01" }, Rows(tree));
            Assert.Equal("web01", window.CurrentConnection.Name);

            window.Filter = "nothing like it";
            window.ApplyFilter();

            // With no match only the root stays, and the root is what ends up selected.
            Assert.Equal(new[] { "Local (Filtered)" }, Rows(tree));
            Assert.True(window.IsConnectionRootSelected);
            window.Destroy();
        }

        [Fact]
        public void SearchBox_FiltersAfterTheTimer_OrOnEnterWhenTheOptionIsSet()
        {
            var window = Start();
            var search = TestEnvironment.FindAll<SearchEntry>(window).Single();

            search.Text = "db";
            // Typing alone filters once the search timer has fired within the pumped time.
            TestEnvironment.Pump(800);
            Assert.Equal("   db01", Rows((TreeView)window.TreeSource).Last());

            // With this option set, typing "web" changes nothing until Activate, the Enter key's
            // signal, applies it.
            OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption = true;
            search.Text = "web";
            TestEnvironment.Pump(800);
            Assert.Equal("   db01", Rows((TreeView)window.TreeSource).Last());

            search.Activate();
            Assert.Equal("   web01", Rows((TreeView)window.TreeSource).Last());
            window.Destroy();
        }

        [Fact]
        public void FilterOptions_SubConnectionsAndFavorites()
        {
            var window = Start();
            var tree = (ConnectionTreeView)window.TreeSource;
            window.Filter = "console";
            window.ApplyFilter();
            // "console" only matches a sub-connection, so by default only the root shows.
            Assert.Equal(new[] { "Local (Filtered)" }, Rows(tree));

            OptionManager.Options.IncludeSubConnectionsInFilter = true;
            window.ApplyFilter();
            Assert.Equal("    web01 console", Rows(tree).Last());

            OptionManager.Options.IncludeSubConnectionsInFilter = false;
            OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter = true;
            // Include is called directly: with only favourites allowed, web01 must not pass.
            Assert.False(FilterManager.Include(ConnectionService.Connections.First(c => c.Name == "web01"), false));
            window.Destroy();
        }

        [Fact]
        public void Navigation_SwitchesBetweenVaultMyVaultAndOpenedSessions()
        {
            var window = Start();

            // Setting ViewMode swaps the window's tree, so TreeSource then shows the private
            // vault.
            UIService.ViewMode = ViewMode.MyVault;
            Assert.Equal(new[] { "My vault", " my key" }, Rows((TreeView)window.TreeSource));
            Assert.Equal("my key", window.CurrentConnectionWithGroup?.Name ?? PrivateConnectionService.Connections.Single().Name);

            UIService.ViewMode = ViewMode.Sessions;
            // The test takes the last Stack FindAll returns as the navigation stack; its child
            // names end with the view type shown.
            var stack = TestEnvironment.FindAll<Stack>(window).Last();
            Assert.EndsWith("NavigationOpenedSessionsView", stack.VisibleChildName);

            UIService.ViewMode = ViewMode.Vault;
            Assert.EndsWith("NavigationConnectionTreeView", stack.VisibleChildName);
            Assert.Equal("Local", Rows((TreeView)window.TreeSource)[0]);
            window.Destroy();
        }

        [Fact]
        public void Lock_ShowsTheLockedScreen_UntilUnlocked()
        {
            var window = Start();
            var mainStack = TestEnvironment.FindAll<Stack>(window).First();

            // Locks through the same action state as the UI command.
            ActionStateManager.LockApplicationState.Execute();

            Assert.True(LockService.IsLocked);
            Assert.Equal("LockScreen", mainStack.VisibleChildName);
            // While locked, adding is disabled and the lock action cannot run again.
            Assert.False(new ConnectionControlStates(window.TreeSource).CanAdd);
            Assert.False(ActionStateManager.LockApplicationState.CanExecute(null));

            // Unlocking goes through the Unlock button of the lock screen, then the main stack
            // shows MainView again.
            TestEnvironment.Click(mainStack.VisibleChild, "Unlock");

            Assert.False(LockService.IsLocked);
            Assert.Equal("MainView", mainStack.VisibleChildName);
            window.Destroy();
        }

        [Fact]
        public void Layout_IsSavedOnQuit_AndRestoredOnStart()
        {
            var window = Start();
            window.Resize(800, 600);
            TestEnvironment.FindAll<Paned>(window).Single().Position = 360;
            TestEnvironment.Pump(200);

            // QuitApplication returns true when quitting goes ahead, and the saved layout then
            // holds the divider set above.
            Assert.True(ActionManager.QuitApplication());
            window.Destroy();
            Assert.Equal(360, LayoutManager.LoadLayout<LayoutInfo>().SplitViewDividerX);

            // A new window reads the saved layout, so divider and width come back.
            var restored = new MainWindow();
            restored.Show();
            TestEnvironment.Pump(400);

            Assert.Equal(360, TestEnvironment.FindAll<Paned>(restored).Single().Position);
            Assert.Equal(800, restored.Window.Width);
            restored.Destroy();
        }
    }
}
