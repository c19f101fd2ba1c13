/*
 * Checks the local vault: saving entries and reading them back, sub connections, folders found by
 * path (including virtual ones), encrypted vaults opened with a master key, persistence of
 * options, user settings and layout, and the registration answer. SaveSampleVault is shared with
 * the add and edit tests. Most tests call TestEnvironment.Reset first, save through
 * ConnectionService, and then reopen with DataSourceManager.Open, so the asserts read what was
 * stored.
 */
using System;
using System.IO;
using System.Linq;
using Client.Objects;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.ServicesCore.Services;
using Gtk;
using Xunit;
using LayoutManager = Daldevel.RemoteDesktopManager.Services.Managers.LayoutManager;

namespace RemoteDesktopManager.Tests
{
    public class DataSourceTests
    {
        /// <summary>
        /// A private entry is created as private when it is saved to the Private destination.
        /// Entries are saved to ConnectionService.DataSource.
        /// </summary>
        internal static Connection Save(string name, ConnectionType type, string group, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Data)
        {
            var connection = ConnectionService.CreateConnectionInstance(type, destination == ConnectionDataSourceDestination.Private);
            connection.Name = name;
            connection.Group = group;
            ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, destination, false);
            return connection;
        }

        /// <summary>
        /// Folders two deep (one without a folder entry), entries in the root and in folders, a sub connection and a private entry.
        /// </summary>
        internal static void SaveSampleVault()
        {
            // Servers and Linux have folder entries. Databases\Prod appears only as a path on
            // db01.
            Save("Servers", ConnectionType.Group, "Servers");
            Save("Linux", ConnectionType.Group, "Servers\\Linux");
            Save("root entry", ConnectionType.SSHShell, string.Empty);
            var web = Save("web01", ConnectionType.SSHShell, "Servers\\Linux");
            web.Children.Add(new Connection { Name = "web01 console", ConnectionType = ConnectionType.SSHShell });
            // web01 is saved a second time so its added child is stored with it.
            ConnectionService.SaveConnection(ConnectionService.DataSource, web, null, ConnectionDataSourceDestination.Data, false);
            Save("db01", ConnectionType.SSHShell, "Databases\\Prod");
            Save("my key", ConnectionType.Credential, string.Empty, ConnectionDataSourceDestination.Private);
        }

        [Fact]
        public void Vault_SurvivesSaveAndReload()
        {
            TestEnvironment.Reset();
            SaveSampleVault();

            DataSourceManager.Open();

            Assert.True(ConnectionService.IsReady);
            // Shared entries come back in the order they were saved. The private entry is not
            // among them.
            Assert.Equal(new[] { "Servers", "Linux", "root entry", "web01", "db01" }, ConnectionService.Connections.Select(c => c.Name));
            Assert.Equal("Servers\\Linux", ConnectionService.Connections.Single(c => c.Name == "web01").Group);
            Assert.Equal("my key", PrivateConnectionService.Connections.Single().Name);
            Assert.True(PrivateConnectionService.Connections.Single().IsPrivate);
            // The vault is written to Connections.xml in the settings folder.
            Assert.True(File.Exists(Path.Combine(ApplicationService.SettingsFolder, "Connections.xml")));
        }

        [Fact]
        public void SubConnections_AreFoundWithTheirParent()
        {
            TestEnvironment.Reset();
            SaveSampleVault();
            DataSourceManager.Open();

            // Sub connections are not listed in Connections, only in ConnectionWithSubConnections.
            var child = ConnectionService.ConnectionWithSubConnections.Single(c => c.Name == "web01 console");

            Assert.True(child.IsChild);
            Assert.Equal("web01", child.Parent.Name);
            // Looking up a child by ID returns the same instance that is linked to its parent.
            Assert.Same(child, ConnectionService.FindConnection(child.ID));
        }

        [Fact]
        public void FoldersWithoutFolderEntry_GetVirtualFolderEntries_FoundByTheirPath()
        {
            TestEnvironment.Reset();
            SaveSampleVault();

            // Folders are derived from entry paths, so Databases and Databases\Prod appear even
            // though neither has a folder entry.
            var groups = GroupConnectionService.GetConnectionGroupList(ConnectionService.Connections, false, true);

            Assert.Equal(new[] { "Databases", "Databases\\Prod", "Servers", "Servers\\Linux" }, groups.Select(g => g.GroupMain).OrderBy(g => g));
            // The path lookup ignores case.
            Assert.Equal("Linux", ConnectionService.FindConnectionGroup("servers\\linux").Name);
            // By default only folders with a real folder entry are found. Passing false also gives
            // a virtual one.
            Assert.Null(ConnectionService.FindConnectionGroup("Databases\\Prod"));
            var virtualGroup = ConnectionService.FindConnectionGroup("Databases\\Prod", false);
            Assert.Equal("Prod", virtualGroup.Name);
            // Repeated lookups of a virtual folder return the same instance, and creating one for
            // the same path gives the same ID.
            Assert.Same(virtualGroup, ConnectionService.GetVirtualGroupConnection("Databases\\Prod"));
            Assert.Equal(virtualGroup.ID, ConnectionService.CreateVirtualGroupConnection("Databases\\Prod").ID);
        }

        private static void SaveEncryptedVault(string provider)
        {
            TestEnvironment.Reset();
            // The provider name is set and the manager cleared before the master key is given and
            // the entry saved.
            DataSourceManager.DataSourceSettings.SecurityProviderName = provider;
            SecurityProviderManager.Clear();
            SecurityProviderManager.Provider.MasterKey = "open sesame";
            Save("secret server", ConnectionType.SSHShell, string.Empty);
        }

        private static Action<Dialog> Answer(string masterKey)
        {
            return dialog =>
            {
                // Fails the test if the dialog is anything but the master key prompt.
                Assert.IsType<AskMasterKeyWindow>(dialog);
                TestEnvironment.FindAll<Entry>(dialog).Single().Text = masterKey;
                TestEnvironment.Click(dialog, "OK");
            };
        }

        [Fact]
        public void EncryptedVault_OpensWithTheMasterKey_AfterAWrongOne()
        {
            SaveEncryptedVault("SharedPassword");
            // The entry name does not appear as plain text in the stored file.
            Assert.DoesNotContain("secret server", File.ReadAllText(Path.Combine(ApplicationService.SettingsFolder, "Connections.xml")));

            // A wrong key brings up a message, which is acknowledged. The prompt then appears
            // again and gets the right key.
            TestEnvironment.WithDialogs(() => DataSourceManager.Open(),
                Answer("wrong"),
                dialog => dialog.Respond(ResponseType.Ok),
                Answer("open sesame"));

            Assert.True(ConnectionService.IsReady);
            Assert.Equal("secret server", ConnectionService.Connections.Single().Name);
        }

        [Fact]
        public void EncryptedVault_StaysClosed_WhenTheMasterKeyIsNotGiven()
        {
            SaveEncryptedVault("SharedPasswordLegacy");

            // Cancelling the prompt leaves the vault closed and empty.
            TestEnvironment.WithDialogs(() => DataSourceManager.Open(), dialog => TestEnvironment.Click(dialog, "Cancel"));

            Assert.False(ConnectionService.IsReady);
            Assert.Empty(ConnectionService.Connections);

            var window = new MainWindow();
            window.Show();
            // Runs the GTK main loop briefly so the window can fill its tree.
            TestEnvironment.Pump(200);
            var tree = (ConnectionTreeView)window.TreeSource;
            // With no vault open, the tree shows one "Not connected" row, and that row is
            // selected.
            Assert.Equal(new[] { "Not connected" }, MainWindowTests.Rows(tree));
            Assert.Equal(1, tree.Selection.CountSelectedRows());
            window.Destroy();
        }

        [Fact]
        public void OptionsUserSettingsAndLayout_SurviveARestart()
        {
            TestEnvironment.Reset();
            // Options, the option extension list, user settings and layout are each saved through
            // their own call.
            OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption = true;
            OptionManager.SaveOptions(false);
            OptionManager.OptionExtension.LastOpenPromptMru.Add("maintenance");
            OptionManager.SaveOptionExtension();
            DataSourceService.UserSettings.CyberArkUsername = "me";
            DataSourceService.SaveUserSettings();
            LayoutManager.SaveLayout(new LayoutInfo { WindowWidth = 900, WindowHeight = 700, SplitViewDividerX = 250 });

            // Reloading the options and reopening the data source read everything back from disk.
            OptionManager.Reload();
            DataSourceManager.Open();

            Assert.True(OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption);
            // ShowTopSectionPane was never set, so it keeps a value of true after the restart.
            Assert.True(OptionManager.Options.ShowTopSectionPane);
            Assert.Equal("maintenance", OptionManager.OptionExtension.LastOpenPromptMru.First);
            Assert.Equal("me", DataSourceService.UserSettings.CyberArkUsername);
            Assert.Equal(250, LayoutManager.LoadLayout<LayoutInfo>().SplitViewDividerX);
        }

        [Fact]
        public void Registration_AnswersTheFreeEdition()
        {
            MainFormManager.CheckRegistration();

            Assert.True(RegistrationService.IsReady);
            Assert.True(RegistrationManager.IsFreeEdition);
            Assert.False(RegistrationManager.IsEnterpriseEdition);
        }
    }
}
