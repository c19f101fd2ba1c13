/*
 * Runs SSH sessions of the program against a real sshd that the fixture starts on loopback, and
 * checks terminal setup and settings views that need no server. SshServer generates a host key and
 * a user key, writes an sshd_config whose forced command prints a welcome line and then starts an
 * interactive bash, starts sshd in the foreground and waits for its port to accept. Session tests
 * save entries with SshEntry and run their body through InMainWindow, which runs it from the GTK
 * main loop, closes what it opened and rethrows any failure once the loop ends. Until pumps events
 * while waiting on the terminal, and Field reaches private widgets by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using Client.Menus;
using Client.Views.Connections;
using Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings;
using Client.Views.Controls;
using Client.Views.Embedded;
using Client.Views.Navigation;
using Client.Windows;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    /// <summary>
    /// Debian's sshd, run in the foreground on 127.0.0.1 and a free port, with a host key, a user key and a home of its own
    /// (the machine user's ~/.bashrc, which may wait on a lock that a closed session left, is not run).
    /// </summary>
    public sealed class SshServer : IDisposable
    {
        /// <summary>
        /// Under the test home, so keys, config and pid file stay apart from the machine user's
        /// own.
        /// </summary>
        public readonly string Folder = Path.Combine(TestEnvironment.Home, "sshd");
        /// <summary>
        /// Chosen once, when xUnit builds the fixture, and written into sshd_config below.
        /// </summary>
        public readonly int Port = FreePort();
        private readonly Process process;

        public SshServer()
        {
            Directory.CreateDirectory(Folder);
            // sshd uses this as its privilege separation directory and does not start without it.
            Directory.CreateDirectory("/run/sshd");
            // -N "" gives keys with no passphrase, -m PEM writes the PEM format and -q silences
            // output; waiting for exit makes sure each key file exists before the next step.
            Process.Start("ssh-keygen", $"-q -t rsa -m PEM -N \"\" -f {Folder}/host_key").WaitForExit();
            Process.Start("ssh-keygen", $"-q -t rsa -m PEM -N \"\" -f {KeyFile}").WaitForExit();
            // Authorises the user key by copying its public half.
            File.Copy(KeyFile + ".pub", Path.Combine(Folder, "authorized_keys"));
            // StrictModes no lets sshd accept files in this folder whatever their permissions;
            // ForceCommand makes every session print the welcome line the tests check and then run
            // an interactive bash, with HOME set to Folder.
            File.WriteAllText(Path.Combine(Folder, "sshd_config"), $"Port {Port}\nListenAddress 127.0.0.1\nHostKey {Folder}/host_key\n"
                + $"AuthorizedKeysFile {Folder}/authorized_keys\nStrictModes no\nUsePAM no\nPidFile {Folder}/sshd.pid\nPermitRootLogin yes\n"
                + $"PrintMotd no\nPrintLastLog no\nSetEnv HOME={Folder}\nForceCommand echo Welcome to the test sshd; exec bash -i\n");
            // -D keeps sshd in the foreground so this Process is sshd itself and Dispose can kill
            // it; -e sends its log to stderr.
            process = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", $"-D -e -f {Folder}/sshd_config") { UseShellExecute = false });
            // Polls at most 100 times 50 ms, about 5 seconds; if the port never accepts, the
            // constructor returns anyway and the tests fail when they connect.
            for (var i = 0; i < 100 && !Accepts(Port); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
        }

        public string KeyFile => Path.Combine(Folder, "id_rsa");

        /// <summary>
        /// Binding port 0 makes the OS pick a free loopback port, which is released at once;
        /// AFailedConnection uses this for a port nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// A completed TCP connect means sshd is listening; the client is closed straight away.
        /// </summary>
        private static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// xUnit builds one SshServer for the whole class, so every test connects to the same sshd.
    /// </summary>
    public class SshTests : IClassFixture<SshServer>
    {
        private readonly SshServer sshd;

        public SshTests(SshServer sshd)
        {
            this.sshd = sshd;
        }

        /// <summary>
        /// Null when the current embedded view is not an SSH terminal; tests use null to mean no
        /// session tab is shown.
        /// </summary>
        private static EmbeddedSshTerminalView View => EmbeddedViewManager.CurrentView as EmbeddedSshTerminalView;

        /// <summary>
        /// Runs the test from the GTK main loop, as the program runs its handlers (the terminal's worker thread then
        /// hands its output to the loop), with a main window over the vault; closes the sessions left and the window.
        /// </summary>
        private static void InMainWindow(System.Action<MainWindow> body)
        {
            // Captured so the failure keeps its stack trace when rethrown after the loop.
            ExceptionDispatchInfo error = null;
            // The body runs from an idle callback, once Application.Run below has started the
            // loop, so its handlers run as they do in the program.
            GLib.Idle.Add(() =>
            {
                var window = new MainWindow();
                try
                {
                    window.Show();
                    TestEnvironment.Pump(100);
                    body(window);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    // Runs even when the body fails, so the next test starts with no open session
                    // and no window.
                    foreach (var opened in OpenedConnectionManager.OpenedConnections)
                    {
                        opened.Close();
                        OpenedConnectionManager.Remove(opened);
                    }

                    window.Destroy();
                    // Quit ends Application.Run below, after which a captured failure is rethrown.
                    Application.Quit();
                }

                // Returning false removes the idle handler, so the body runs only once.
                return false;
            });
            Application.Run();
            error?.Throw();
        }

        private static void Until(Func<bool> condition)
        {
            // Pumps 20 at a time until the condition holds or 15 seconds pass; it never fails by
            // itself, the assertions after it do.
            for (var end = DateTime.Now.AddSeconds(15); !condition() && DateTime.Now < end;)
            {
                TestEnvironment.Pump(20);
            }
        }

        /// <summary>
        /// An SSH entry of the vault to the test server, logging in with the test key.
        /// </summary>
        private Connection SshEntry(string name, string user, int? port = null, System.Action<Connection> more = null)
        {
            // Logs in with the generated user key read from a file; the port defaults to the
            // server's, and another one lets a test aim at a closed port.
            var entry = ConnectionService.CreateConnectionInstance(ConnectionType.SSHShell, false);
            entry.Name = name;
            entry.Terminal.Host = "127.0.0.1";
            entry.Terminal.HostPort = port ?? sshd.Port;
            entry.Terminal.Username = user;
            entry.Terminal.PrivateKeyType = PrivateKeyType.File;
            entry.Terminal.PrivateKeyFileName = sshd.KeyFile;
            more?.Invoke(entry);
            ConnectionService.SaveConnection(ConnectionService.DataSource, entry, null, ConnectionDataSourceDestination.Data, false);
            return entry;
        }

        /// <summary>
        /// Walks every row and activates the one whose column 1 equals the enum's integer value;
        /// the walk does not stop on a match, so with equal values the last row wins.
        /// </summary>
        private static void Select<T>(ComboBox combo, T value) where T : struct
        {
            combo.Model.Foreach((model, path, iter) =>
            {
                if ((int)model.GetValue(iter, 1) == Convert.ToInt32(value))
                {
                    combo.SetActiveIter(iter);
                }

                return false;
            });
        }

        /// <summary>
        /// Reads a private instance field by name; a name the type lacks makes GetField return null
        /// and the call throw.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void DoubleClickOnAnEntry_OpensATab_ThatRunsCommands_AndIsListed_UntilTheTabMenuClosesIt()
        {
            TestEnvironment.Reset();
            var entry = SshEntry("web", Environment.UserName, null, e => e.Group = "Servers");
            InMainWindow(window =>
            {
                var tree = (ConnectionTreeView)window.TreeSource;
                // The entry's row path is kept; its parent path is the Servers folder row.
                window.SelectConnection(entry);
                var path = tree.Selection.GetSelectedRows().Single();
                var folder = path.Copy();
                folder.Up();
                tree.Selection.UnselectAll();
                tree.Selection.SelectPath(folder);
                // Activating the folder row must not open a session.
                tree.ActivateRow(folder, tree.Columns[0]);
                Assert.Null(View);

                window.SelectConnection(entry);
                tree.ActivateRow(path, tree.Columns[0]);

                var terminal = View.Terminal;
                // Waits for a prompt ending in # or $, which comes after the welcome line.
                Until(() => terminal.TerminalControl.Text.TrimEnd().EndsWith("#") || terminal.TerminalControl.Text.TrimEnd().EndsWith("$"));
                Assert.StartsWith("Welcome to the test sshd\n", terminal.TerminalControl.Text);
                // Only the shell's arithmetic can produce a line that is exactly 42; the echoed
                // command line holds 6*7 instead.
                terminal.Send("echo $((6*7))\r");
                Until(() => terminal.TerminalControl.Text.Split('\n').Any(l => l.Trim() == "42"));
                // The terminal text is the failure message, so a failing run shows what the
                // session printed.
                Assert.True(terminal.TerminalControl.Text.Split('\n').Any(l => l.Trim() == "42"), terminal.TerminalControl.Text);
                tree.Model.GetIter(out var row, path);
                // Assert.Same asks for the very pixbuf object ToPixbuf gives, now on the entry's
                // row.
                Assert.Same(ImageResources.StatusConnectedSmall.ToPixbuf(), tree.Model.GetValue(row, 0));

                UIService.ViewMode = ViewMode.Sessions;
                var sessions = TestEnvironment.FindAll<NavigationOpenedSessionsView>(window).Single();
                Assert.Equal(entry.ID, OpenedConnectionManager.OpenedConnections.Single().ConnectionID);
                Assert.Equal(1, sessions.Count);

                // Closes the session through the Close item of the tab's menu.
                TestEnvironment.FindAll<MenuItem>(new EmbeddedMenu(View)).Single(m => m.Label == "Close").Activate();

                Assert.Null(View);
                Assert.Empty(OpenedConnectionManager.OpenedConnections);
                Assert.Equal(0, sessions.Count);
                // No row of the tree may still show the connected icon.
                tree.Model.Foreach((model, path, iter) => { Assert.NotSame(ImageResources.StatusConnectedSmall.ToPixbuf(), model.GetValue(iter, 0)); return false; });
            });
        }

        [Fact]
        public void AFailedConnection_IsShownInItsTab()
        {
            TestEnvironment.Reset();
            // A port FreePort has just released has nothing listening, so the connection fails.
            var entry = SshEntry("closed port", Environment.UserName, SshServer.FreePort());
            InMainWindow(window =>
            {
                ActionManager.OpenConnection(entry);
                // The tab opens although the connection fails, and its terminal shows the failure.
                Until(() => View.Terminal.TerminalControl.Text.Length > 0);

                Assert.StartsWith("Connection failed", View.Terminal.TerminalControl.Text);
            });
        }

        [Fact]
        public void AnApiKeyCredentialEntry_GivesItsApiIdAsTheUser()
        {
            TestEnvironment.Reset();
            // The entry itself gives no user, so the API id of the linked credential has to become
            // the SSH user.
            var credential = ConnectionService.CreateConnectionInstance(ConnectionType.Credential, false);
            credential.Name = "api";
            credential.Credentials.CredentialType = CredentialResolverConnectionType.ApiKey;
            credential.Credentials.APIID = Environment.UserName;
            credential.Credentials.APIKey = "api key";
            ConnectionService.SaveConnection(ConnectionService.DataSource, credential, null, ConnectionDataSourceDestination.Data, false);
            // The entry links to the credential by the Guid's string form.
            var entry = SshEntry("through api", null, null, e => e.CredentialConnectionID = credential.ID.ToString());
            InMainWindow(window =>
            {
                ActionManager.OpenConnection(entry);
                Until(() => View.Terminal.TerminalControl.Text.Length > 0);

                Assert.Equal(Environment.UserName, View.Terminal.User);
                Assert.DoesNotContain("Connection failed", View.Terminal.TerminalControl.Text);
            });
        }

        [Fact]
        public void QuickConnect_OpensASessionToTheHostGiven_WithoutSavingAnEntry()
        {
            TestEnvironment.Reset();
            // "user@host:port" is split into host, port and user, and the quick connection always
            // asks for a password.
            var quick = ActionManager.CreateQuickConnection($"{Environment.UserName}@127.0.0.1:{sshd.Port}");
            Assert.Equal(("127.0.0.1", sshd.Port, Environment.UserName, true), (quick.Terminal.Host, quick.Terminal.HostPort, quick.Terminal.Username, quick.Terminal.AlwaysAskForPassword));
            InMainWindow(window =>
            {
                // The quick connect button first asks for the target, then for a password; sshd
                // refuses the wrong password, so the terminal shows Permission denied while the
                // session still counts as opened and nothing lands in the vault.
                TestEnvironment.WithDialogs(
                    () => Field<Button>(window, "butQuickConnect").Click(),
                    dialog => Answer(dialog, $"{Environment.UserName}@127.0.0.1:{sshd.Port}"),
                    dialog => Answer(dialog, "not the password"));
                Until(() => View.Terminal.TerminalControl.Text.Length > 0);

                // The tab is titled with the host only.
                Assert.Equal("127.0.0.1", View.Title);
                Assert.Single(OpenedConnectionManager.OpenedConnections);
                Assert.Empty(ConnectionService.Connections);
                Assert.Contains("Permission denied", View.Terminal.TerminalControl.Text);
            });
        }

        private static void Answer(Dialog dialog, string text)
        {
            TestEnvironment.FindAll<Entry>(dialog).Single().Text = text;
            dialog.Respond(ResponseType.Ok);
        }

        [Fact]
        public void BeforeConnectionPrompt_OpensOnlyWithThePasscode_AndCancelStopsTheOpening()
        {
            TestEnvironment.Reset();
            var entry = SshEntry("guarded", Environment.UserName, null, e =>
            {
                // The entry asks for a passcode before it opens.
                e.Events.BeforeConnectionPromptMessage = "Production server";
                e.Events.BeforeConnectionPassCode = "1234";
            });
            InMainWindow(window =>
            {
                // Cancel in the prompt leaves no session opened.
                TestEnvironment.WithDialogs(() => ActionManager.OpenConnection(entry), dialog => TestEnvironment.Click(dialog, "Cancel"));
                Assert.Empty(OpenedConnectionManager.OpenedConnections);

                var responses = new System.Collections.Generic.List<ResponseType>();
                TestEnvironment.WithDialogs(() => ActionManager.OpenConnection(entry), dialog =>
                {
                    // A wrong passcode with OK emits no response, so the count stays 0 and the
                    // next text is 1234; its OK then gives the single Ok response, and "refused
                    // too late" would be typed only if the first OK had answered.
                    dialog.Response += (sender, args) => responses.Add(args.ResponseId);
                    TestEnvironment.FindAll<Entry>(dialog).Single().Text = "4321";
                    TestEnvironment.Click(dialog, "OK");
                    TestEnvironment.FindAll<Entry>(dialog).Single().Text = responses.Count == 0 ? "1234" : "refused too late";
                    TestEnvironment.Click(dialog, "OK");
                });

                Assert.Equal(ResponseType.Ok, responses.Single());
                Assert.Single(OpenedConnectionManager.OpenedConnections);
            });
        }

        [Fact]
        public void RequiredComment_KeepsOkDisabledUntilGiven_AndGoesToTheMru()
        {
            TestEnvironment.Reset();
            // Prompting for a comment and requiring one: OK must stay insensitive until text is
            // entered.
            var entry = SshEntry("commented", Environment.UserName, null, e => e.OpenCommentPrompt = e.OpenCommentRequired = true);
            InMainWindow(window =>
            {
                var okSensitive = new System.Collections.Generic.List<bool>();
                TestEnvironment.WithDialogs(() => ActionManager.OpenConnection(entry), dialog =>
                {
                    var ok = TestEnvironment.FindAll<Button>(dialog).Single(b => b.Label == "OK");
                    okSensitive.Add(ok.Sensitive);
                    TestEnvironment.FindAll<TextView>(dialog).Single().Buffer.Text = "maintenance";
                    okSensitive.Add(ok.Sensitive);
                    ok.Click();
                });

                Assert.Equal(new[] { false, true }, okSensitive);
                // The comment typed becomes the newest item of the open-prompt MRU.
                Assert.Equal("maintenance", OptionManager.OptionExtension.LastOpenPromptMru.First);
                Assert.Single(OpenedConnectionManager.OpenedConnections);
            });
        }

        [Fact]
        public void SetTerminal_MapsGatewayProxyColoursAndKeyboardModes()
        {
            TestEnvironment.Reset();
            // A bare connection that is never saved or opened; SetTerminal is called on it
            // directly.
            var connection = new Connection { ConnectionType = ConnectionType.SSHShell };
            var settings = connection.Terminal;
            settings.UseSSHGateway = true;
            settings.SSHGatewayHost = "gateway";
            settings.SSHGatewayUsername = "jump";
            settings.SSHGatewayPrivateKeyType = PrivateKeyType.Keepass;
            // The gateway key points at a saved SSH entry without a key; the assertions below
            // expect the key type to fall back to None with no key file path.
            settings.SSHGatewayPrivateKeyConnectionID = DataSourceTests.Save("entry without a key", ConnectionType.SSHShell, string.Empty).ID.ToString();
            settings.ProxyMode = ProxyMode.Advance;
            settings.ProxyType = TelnetTerminalProxyType.Socks5;
            settings.ProxyHost = "proxy";
            settings.ProxyDnsLookupType = TelnetTerminalDnsLookupType.UseProxy;
            settings.ColorMode = TerminalColorMode.CustomColor;
            settings.ColorDefaultBackground = "#102030";
            settings.CursorKeyMode = TerminalCursorKeyMode.Application;
            OptionManager.Options.Terminal.BackspaceKeyMode = TerminalBackspaceKeyMode.Delete;
            var terminal = new SshTerminal();

            EmbeddedSshTerminalConnector.SetTerminal(terminal, connection);

            // Ports left unset take defaults: 22 for the gateway and 80 for the proxy.
            Assert.Equal(("gateway", 22, "jump"), (terminal.JumpHost, terminal.JumpPort, terminal.JumpUser));
            // The UseProxy DNS lookup turns into resolving on the remote side.
            Assert.Equal((ProxyType.Socks5, "proxy", 80, ProxyResolveHint.RemoteResolve), (terminal.ProxyType, terminal.ProxyHost, terminal.ProxyPort, terminal.ProxyResolveHint));
            Assert.Equal("#102030", terminal.TerminalControl.DefaultBackground);
            Assert.True(terminal.TerminalControl.ApplicationCursorKeys);
            // The backspace mode comes from the global terminal option, not from the entry.
            Assert.True(terminal.TerminalControl.BackspaceIsDelete);
            Assert.Equal((PrivateKeyType.None, null), (settings.SSHGatewayPrivateKeyType, terminal.JumpKeyFilePath));

            // With default colours the global SSH background option applies again, replacing the
            // custom one set earlier on the same terminal.
            settings.ColorMode = TerminalColorMode.Default;
            EmbeddedSshTerminalConnector.SetTerminal(terminal, connection);
            Assert.Equal(OptionManager.Options.SSHTerminalColorDefaultBackground, terminal.TerminalControl.DefaultBackground);
        }

        [Fact]
        public void SettingsTabs_SaveTheirFields_AndTheSaveRefusesWhenATabRefuses()
        {
            TestEnvironment.Reset();
            var connection = new Connection { ConnectionType = ConnectionType.SSHShell };
            // The factory builds the view for the native SSH shell descriptor; Tab takes the first
            // child of a given type from the view's private stack.
            var view = (SshShellConnectionSettingsView)SettingsViewFactories.SettingsView.Create(new NativeSshShellConnectionTypeDescriptor(), connection);
            T Tab<T>() => Field<Stack>(view, "stack").Children.OfType<T>().First();

            var general = Tab<SshShellConnectionSettingsGeneralView>();
            // The spaces around the host are trimmed on save.
            Field<Entry>(general, "txtHost").Text = " host1 ";
            Field<SpinButton>(general, "spinPort").Value = 2222;
            Field<Entry>(general, "txtUsername").Text = "me";
            Field<Entry>(general, "txtPassword").Text = "secret";
            Field<CheckButton>(general, "chkAlwaysAskForPassword").Active = true;
            var key = Tab<PrivateKeySettingsView>();
            Select(Field<ComboBox>(key, "cbType"), PrivateKeyType.File);
            Field<Entry>(key, "txtFileName").Text = "/keys/id_rsa";
            Field<Entry>(key, "txtPassPhrase").Text = "phrase";
            Field<CheckButton>(key, "chkPromptForPassPhrase").Active = true;
            var proxy = Tab<SshShellConnectionSettingsProxyView>();
            Select(Field<ComboBox>(proxy, "cbMode"), ProxyMode.Advance);
            Select(Field<ComboBox>(proxy, "cbType"), TelnetTerminalProxyType.HTTP);
            Field<Entry>(proxy, "txtHost").Text = "proxy";
            Field<SpinButton>(proxy, "spinPort").Value = 3128;
            Field<Entry>(proxy, "txtUsername").Text = "proxy user";
            Select(Field<ComboBox>(proxy, "cbDnsLookup"), TelnetTerminalDnsLookupType.UseProxy);
            var gateway = Tab<SshShellConnectionSettingsGatewayView>();
            Field<CheckButton>(gateway, "chkUseGateway").Active = true;
            Field<Entry>(gateway, "txtHost").Text = "gateway";
            Field<SpinButton>(gateway, "spinPort").Value = 2200;
            Field<Entry>(gateway, "txtUsername").Text = "jump";
            var gatewayKey = Field<PrivateKeySettingsView>(gateway, "privateKey");
            // The gateway has its own key view, set here to inline key data.
            Select(Field<ComboBox>(gatewayKey, "cbType"), PrivateKeyType.Data);
            Field<TextView>(gatewayKey, "txtData").Buffer.Text = "KEY DATA";
            var terminalTab = Tab<SshShellConnectionSettingsTerminalView>();
            Field<SpinButton>(terminalTab, "spinMaxScrollbackLines").Value = 500;
            Select(Field<ComboBox>(terminalTab, "cbColors"), TerminalColorMode.CustomColor);
            // The saved colour is compared in upper case, so the case of the stored hex digits
            // does not matter.
            var background = new Gdk.RGBA();
            background.Parse("#102030");
            Field<ColorButton>(terminalTab, "butBackgroundCustom").Rgba = background;
            var x11 = Tab<SshShellConnectionSettingsX11ForwardingView>();
            Field<CheckButton>(x11, "ckbEnableX11Forwarding").Active = true;
            Field<Entry>(x11, "txtXDisplayLocation").Text = ":1";
            var advanced = Tab<SshShellConnectionSettingsAdvancedView>();
            Field<CheckButton>(advanced, "chkKeepalives").Active = true;
            Field<SpinButton>(advanced, "spinKeepaliveInterval").Value = 30;
            Field<Entry>(advanced, "txtTerminalName").Text = "vt100";
            Select(Field<ComboBox>(advanced, "cbEncoding"), TerminalEncoding.UTF8);
            Select(Field<ComboBox>(advanced, "cbBackspace"), TerminalBackspaceKeyMode.ControlH);
            Select(Field<ComboBox>(advanced, "cbLocalEcho"), TerminalLocalEcho.Enabled);

            // Save copies every tab into connection.Terminal and returns true when each tab
            // accepts its fields.
            Assert.True(view.Save());

            var t = connection.Terminal;
            Assert.Equal(("host1", 2222, "me", "secret", true), (t.Host, t.HostPort, t.Username, t.Password, t.AlwaysAskForPassword));
            Assert.Equal((PrivateKeyType.File, "/keys/id_rsa", "phrase", true), (t.PrivateKeyType, t.PrivateKeyFileName, t.PrivateKeyPassPhrase, t.PrivateKeyPromptForPassPhrase));
            Assert.Equal((ProxyMode.Advance, TelnetTerminalProxyType.HTTP, "proxy", 3128, "proxy user", TelnetTerminalDnsLookupType.UseProxy), (t.ProxyMode, t.ProxyType, t.ProxyHost, t.ProxyHostPort, t.ProxyUsername, t.ProxyDnsLookupType));
            Assert.Equal((true, "gateway", 2200, "jump", PrivateKeyType.Data, "KEY DATA"), (t.UseSSHGateway, t.SSHGatewayHost, t.SSHGatewayPort, t.SSHGatewayUsername, t.SSHGatewayPrivateKeyType, t.SSHGatewayPrivateKeyData));
            Assert.Equal((500, TerminalColorMode.CustomColor, "#102030"), (t.MaxScrollbackLines, t.ColorMode, t.ColorDefaultBackground.ToUpperInvariant()));
            Assert.Equal((true, ":1"), (t.UseX11Forwarding, t.X11DisplayLocation));
            Assert.Equal((true, 30, "vt100", TerminalEncoding.UTF8, TerminalBackspaceKeyMode.ControlH, TerminalLocalEcho.Enabled), (t.EnableTCPKeepalives, t.TCPKeepaliveInterval, t.OverrideTerminalName, t.Encoding, t.BackspaceKeyMode, t.LocalEcho));

            // Leaving the reset-scroll combo with no active item makes its tab refuse, and Save
            // then returns false.
            Field<ComboBox>(terminalTab, "cbResetScrollOnDisplay").Active = -1;
            Assert.False(view.Save());
        }
    }
}
