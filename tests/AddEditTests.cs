/*
 * Drives the add-entry type picker, the entry editor, the folder settings views, renaming and the
 * vault account dialog through real GTK widgets, then checks what was stored in ConnectionService,
 * the options or the user settings. Private widgets are reached by field name through reflection.
 * Dialogs are answered by handlers passed to TestEnvironment.WithDialogs, listed in the order the
 * dialogs are expected to open. Tests that need the main window begin with MainWindowTests.Start;
 * the others call TestEnvironment.Reset and, where folders must already exist,
 * DataSourceTests.SaveSampleVault. Two tests reopen the data source before asserting, so they
 * check what was written rather than what is still in memory.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Client.Views.Connections;
using Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings;
using Client.Views.Connections.GroupSettings;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    /// <summary>
    /// Each test builds its own windows and destroys any main window it opens, so widgets do not
    /// carry over between tests.
    /// </summary>
    public class AddEditTests
    {
        /// <summary>
        /// Selects a flow box child through GTK itself, so the picker holds a real selection when
        /// its OK button is clicked.
        /// </summary>
        [DllImport("libgtk-3.so.0")]
        private static extern void gtk_flow_box_select_child(IntPtr box, IntPtr child);

        /// <summary>
        /// GetField returns null for a name that does not exist, so a misspelled field name fails
        /// with a NullReferenceException, and a wrong T fails with an InvalidCastException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Sorting is ordinal, so upper case comes before lower case: "SSH Shell" sorts before
        /// "Server" because 'S' is below 'e', which is the order the expected arrays use.
        /// </summary>
        private static string[] Shown(FlowBox box)
        {
            return box.Children.OfType<ConnectionTypeEntry>().Where(c => c.ChildVisible).Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Picks a type in the add-entry window and accepts it.
        /// </summary>
        private static void Pick(Dialog picker, string typeName)
        {
            // Single throws unless the picker holds exactly one flow box.
            var box = TestEnvironment.FindAll<FlowBox>(picker).Single();
            // The type name must match exactly one entry's Name, case included.
            gtk_flow_box_select_child(box.Handle, box.Children.OfType<ConnectionTypeEntry>().Single(c => c.Name == typeName).Handle);
            TestEnvironment.Click(picker, "OK");
        }

        private static void SelectEmbeddedCredentials(ComboBox source)
        {
            // Column 1 of the model holds the credential source mode as an int. Returning true
            // stops the walk, so only the first Embedded row is made active, and if no row matches
            // the combo is left unchanged.
            source.Model.Foreach((model, path, iter) =>
            {
                var found = (int)model.GetValue(iter, 1) == (int)CredentialSourceMode.Embedded;
                if (found)
                {
                    source.SetActiveIter(iter);
                }

                return found;
            });
        }

        private static void SelectCategory(TreeView categories, string name)
        {
            // Column 1 holds the category name, compared exactly. The row's ancestors are expanded
            // before it is selected, and the walk stops at the first match.
            categories.Model.Foreach((model, path, iter) =>
            {
                if ((string)model.GetValue(iter, 1) != name)
                {
                    return false;
                }

                categories.ExpandToPath(path);
                categories.Selection.SelectPath(path);
                return true;
            });
        }

        [Fact]
        public void Picker_ListsTypesByCategory_AndFiltersThem()
        {
            // Before any category is chosen, the picker lists nine non-deprecated types across all
            // categories. Synchronizer is not offered as a category.
            TestEnvironment.Reset();
            var window = new AddConnectionWindow();
            var box = TestEnvironment.FindAll<FlowBox>(window).Single();
            var categories = TestEnvironment.FindAll<TreeView>(window).Single();

            Assert.Equal(new[] { "API Key", "Company", "Device", "Printer", "PuTTY", "SSH Shell", "Server", "Text", "Workstation" }, Shown(box));
            Assert.DoesNotContain("Synchronizer", MainWindowTests.Rows(categories));

            SelectCategory(categories, "Folder");
            Assert.Equal(new[] { "Company", "Device", "Printer", "Server", "Workstation" }, Shown(box));

            SelectCategory(categories, "Document");
            // Ticking the deprecated box adds the deprecated document types to the Document
            // category, and the choice is written straight into the options.
            TestEnvironment.FindAll<CheckButton>(window).First(c => c.Label.Contains("deprecated")).Active = true;
            Assert.Equal(new[] { "Microsoft Visio", "Microsoft Word", "Text", "Text (RTF)" }, Shown(box));
            Assert.True(OptionManager.Options.ShowDeprecatedEntry);

            SelectCategory(categories, "All");
            // The search matches regardless of case: "PRINT" still finds "Printer".
            TestEnvironment.FindAll<Entry>(window).Single().Text = "PRINT";
            Assert.Equal(new[] { "Printer" }, Shown(box));
            window.Destroy();
        }

        [Fact]
        public void AddEntry_SavesTheEditedEntryInTheCurrentFolder_AndSelectsIt()
        {
            var window = MainWindowTests.Start();
            // The selected folder is where the new entry is saved.
            window.SelectGroup("Servers\\Linux", default(ConnectionRootType));

            // Saving with an empty name brings up a name-required message. Once it is dismissed,
            // the editor is answered again, this time with a name and a host.
            TestEnvironment.WithDialogs(ActionManager.AddConnection,
                picker => Pick(picker, "SSH Shell"),
                editor => TestEnvironment.Click(editor, "Save"),
                nameRequired => nameRequired.Respond(ResponseType.Ok),
                editor =>
                {
                    // The first entry of the general settings view is taken to be the name field.
                    TestEnvironment.FindAll<Entry>(TestEnvironment.FindAll<BaseGeneralSettingsView>(editor).Single()).First().Text = "web02";
                    Field<Entry>(TestEnvironment.FindAll<SshShellConnectionSettingsGeneralView>(editor).Single(), "txtHost").Text = "10.1.2.3";
                    TestEnvironment.Click(editor, "Save");
                });

            var added = ConnectionService.Connections.Single(c => c.Name == "web02");
            Assert.Equal("Servers\\Linux", added.Group);
            Assert.Equal("10.1.2.3", added.Terminal.Host);
            // The new entry also becomes the main window's current entry.
            Assert.Equal("web02", window.CurrentConnection.Name);
            window.Destroy();
        }

        [Fact]
        public void EditEntry_SavesTheSettingsOfTheSelectedEntry()
        {
            var window = MainWindowTests.Start();
            window.SelectConnection(ConnectionService.Connections.Single(c => c.Name == "web01"));

            TestEnvironment.WithDialogs(ActionManager.EditConnection, editor =>
            {
                // The single text view of the More Information view holds the entry's description.
                TestEnvironment.FindAll<TextView>(TestEnvironment.FindAll<ConnectionMoreInformationSettingsView>(editor).Single()).Single().Buffer.Text = "front end";
                TestEnvironment.Click(editor, "Save");
            });

            Assert.Equal("front end", ConnectionService.Connections.Single(c => c.Name == "web01").Description);
            window.Destroy();
        }

        [Fact]
        public void FolderSettings_ComputeThePath_AndTheCredentialSource_AndRefuseAnEmptyOrDuplicateName()
        {
            TestEnvironment.Reset();
            // The sample vault supplies an existing Servers\Linux folder for the duplicate check
            // below.
            DataSourceTests.SaveSampleVault();
            var folder = new Connection { ConnectionType = ConnectionType.Group, Group = "Servers" };
            var view = new GroupGeneralSettingsView(folder, true);
            var name = Field<Entry>(view, "txtName");
            var source = Field<ComboBox>(view, "cbCredentialSource");
            var offered = new System.Collections.Generic.List<string>();
            // Returning false visits every row, so this collects all the offered modes in model
            // order.
            source.Model.Foreach((model, path, iter) => { offered.Add(((CredentialSourceMode)(int)model.GetValue(iter, 1)).ToString()); return false; });
            Assert.Equal(new[] { "None", "Source", "Embedded", "MyPersonalCredentials", "Manual", "UserVault" }, offered);

            // With an empty name, Save shows a message and returns false.
            TestEnvironment.WithDialogs(() => Assert.False(view.Save()), message => message.Respond(ResponseType.Ok));

            name.Text = "Linux";
            // "Linux" under "Servers" would duplicate the existing Servers\Linux. The question is
            // answered No, so Save returns false.
            TestEnvironment.WithDialogs(() => Assert.False(view.Save()), question => question.Respond(ResponseType.No));

            // The trailing backslash is dropped from the name, and the path becomes the parent
            // group plus the name: "Servers" and "Web" give "Servers\Web".
            name.Text = "Web\\";
            SelectEmbeddedCredentials(source);
            Assert.True(view.Save());
            Assert.Equal("Web", folder.Name);
            Assert.Equal("Servers\\Web", folder.Group);
            // Choosing Embedded stores this fixed ID as the folder's credential entry.
            Assert.Equal("0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA", folder.CredentialConnectionID);
        }

        [Fact]
        public void FolderSettings_EmbeddedCredentials_ArePickedAndEditedThroughTheTypePicker()
        {
            TestEnvironment.Reset();
            var folder = new Connection { ConnectionType = ConnectionType.Group, Name = "Servers", Group = "Servers" };
            var view = new GroupGeneralSettingsView(folder, false);
            // Embedded is chosen before the settings button is clicked. The button then opens the
            // type picker and, after a type is accepted, that type's credential editor.
            SelectEmbeddedCredentials(Field<ComboBox>(view, "cbCredentialSource"));

            TestEnvironment.WithDialogs(() => Field<Button>(view, "butCredentialSettings").Click(),
                picker => Pick(picker, "API Key"),
                editor =>
                {
                    Field<Entry>(TestEnvironment.FindAll<Client.Views.Connections.CredentialSettings.ApiKeyCredentialSettingsView>(editor).Single(), "txtApiID").Text = "api-user";
                    TestEnvironment.Click(editor, "Save");
                });

            Assert.Equal("api-user", folder.Credentials.APIID);
            // The type picked in the picker becomes the credential type of the embedded
            // credentials.
            Assert.Equal(CredentialResolverConnectionType.ApiKey, folder.Credentials.CredentialType);
        }

        [Fact]
        public void PrinterFolder_SavesHostIpAndCredentials_AndFollowsTheCredentialSource()
        {
            TestEnvironment.Reset();
            var folder = new Connection { ConnectionType = ConnectionType.Group, Name = "Printers", Group = "Printers" };
            var view = new PrinterGroupSettingsView(folder);
            Field<Entry>(view, "txtHost").Text = "printer.local";
            Field<Entry>(view, "txtIp").Text = "192.0.2.10";
            Field<Entry>(view, "txtUsername").Text = "admin";
            Field<Entry>(view, "txtPassword").Text = "pw";

            Assert.True(view.Save());
            // Host and IP go into GroupDetails, while user name and password go onto the folder
            // itself.
            Assert.Equal("printer.local", folder.GroupDetails.Host);
            Assert.Equal("192.0.2.10", folder.GroupDetails.IP);
            Assert.Equal("admin", folder.HostUserName);
            Assert.Equal("pw", folder.HostPassword);

            // Switching to Embedded disables the user name field, and the next Save clears the
            // stored user name to an empty string.
            view.OptionChanged("CredentialConnectionID", CredentialSourceMode.Embedded);
            Assert.False(Field<Entry>(view, "txtUsername").Sensitive);
            Assert.True(view.Save());
            Assert.Equal(string.Empty, folder.HostUserName);
        }

        [Fact]
        public void Rename_RenamesAnEntry_AndMovesTheEntriesOfARenamedFolder()
        {
            var window = MainWindowTests.Start();
            window.SelectGroup("Servers\\Linux", default(ConnectionRootType));

            // Renaming a folder changes the path of every entry inside it as well as the folder
            // entry's own name and path.
            TestEnvironment.WithDialogs(window.TreeSource.BeginRename, dialog =>
            {
                TestEnvironment.FindAll<Entry>(dialog).Single().Text = "Unix";
                TestEnvironment.Click(dialog, "OK");
            });
            window.SelectConnection(ConnectionService.Connections.Single(c => c.Name == "db01"));
            TestEnvironment.WithDialogs(window.TreeSource.BeginRename, dialog =>
            {
                TestEnvironment.FindAll<Entry>(dialog).Single().Text = "db-01";
                TestEnvironment.Click(dialog, "OK");
            });

            // Reopening reloads the vault from storage, so the asserts see the saved renames.
            DataSourceManager.Open();
            // web01 sat in Servers\Linux and now sits in Servers\Unix. The folder entry keeps its
            // own path in Group, so it also reads Servers\Unix.
            Assert.Equal("Servers\\Unix", ConnectionService.Connections.Single(c => c.Name == "web01").Group);
            Assert.Equal("Servers\\Unix", ConnectionService.Connections.Single(c => c.Name == "Unix").Group);
            Assert.Contains(ConnectionService.Connections, c => c.Name == "db-01");
            window.Destroy();
        }

        [Fact]
        public void CyberArkAccountSettings_AreSavedToTheUserSettings()
        {
            TestEnvironment.Reset();

            TestEnvironment.WithDialogs(ActionManager.EditCyberArkMyAccountSettings, dialog =>
            {
                // The dialog's own private fields hold the account name and password.
                Field<Entry>(dialog, "txtUsername").Text = "vault-user";
                Field<Entry>(dialog, "txtPassword").Text = "vault-password";
                TestEnvironment.Click(dialog, "OK");
            });

            // Reopening the data source reloads the user settings, so the values must have been
            // saved.
            DataSourceManager.Open();
            Assert.Equal("vault-user", DataSourceService.UserSettings.CyberArkUsername);
            Assert.Equal("vault-password", DataSourceService.UserSettings.CyberArkPassword);
        }
    }
}
