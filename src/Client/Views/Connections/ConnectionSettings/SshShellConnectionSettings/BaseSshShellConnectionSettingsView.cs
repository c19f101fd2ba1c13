/*
 * Gives the SSH shell settings tabs one base: a vertical box holding a two-column grid that is
 * created on the first row. Helpers add a labelled entry, check, spin or enum combo and return it,
 * and GetValue reads an enum back from a combo. Each tab reads connection.Terminal in its
 * constructor into widgets kept as fields, then writes those widgets back to Terminal in Save.
 * Every Save here returns true, so none of these tabs refuses.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// A tab of the SSH shell settings; Save puts its fields in the entry's terminal settings, or refuses (false).
    /// </summary>
    public abstract class BaseSshShellConnectionSettingsView : Box
    {
        /// <summary>
        /// The grid is created on the first AddRow and packed at the top of the box. Widgets that a
        /// subclass packs directly, like the gateway's key view, therefore land below the grid.
        /// </summary>
        private Grid grid;
        private int rows;

        /// <summary>
        /// This constructor wraps an existing native widget and skips the orientation, spacing and
        /// border set by the other constructor.
        /// </summary>
        protected BaseSshShellConnectionSettingsView(IntPtr raw) : base(raw)
        {
        }

        protected BaseSshShellConnectionSettingsView() : base(Orientation.Vertical, 6)
        {
            BorderWidth = 12;
        }

        public abstract bool Save(Connection connection);

        /// <summary>
        /// Shows its fields once added to the settings window (they are built in code, hidden).
        /// </summary>
        protected override void OnParentSet(Widget previousParent)
        {
            base.OnParentSet(previousParent);
            ShowAll();
        }

        /// <summary>
        /// Every widget given here is made to expand horizontally, so entries, spins and combos
        /// fill the second column.
        /// </summary>
        protected void AddRow(string label, Widget widget)
        {
            if (grid == null)
            {
                grid = new Grid { RowSpacing = 6, ColumnSpacing = 12 };
                PackStart(grid, false, false, 0);
            }

            grid.Attach(new Label(label) { Xalign = 0 }, 0, rows, 1, 1);
            widget.Hexpand = true;
            grid.Attach(widget, 1, rows++, 1, 1);
        }

        protected Entry AddEntry(string label, string value, bool isSecret = false)
        {
            // Hexpand is not set here, because AddRow sets it on every widget.
            var entry = new Entry(value ?? string.Empty) { Visibility = !isSecret };
            AddRow(label, entry);
            return entry;
        }

        protected CheckButton AddCheck(string label, bool value)
        {
            var check = new CheckButton(label) { Active = value };
            // A check button carries its own text, so its label column stays empty.
            AddRow(string.Empty, check);
            return check;
        }

        protected SpinButton AddSpin(string label, int value, int max)
        {
            // The minimum is always 0 and the step is 1. Example: AddSpin("Verbosity", level, 4)
            // allows 0 through 4, and a value outside that range is kept within it by the spin
            // button.
            var spin = new SpinButton(0, max, 1) { Value = value };
            AddRow(label, spin);
            return spin;
        }

        protected ComboBox AddCombo<T>(string label, T value, params T[] excluded) where T : struct
        {
            var combo = new ComboBox();
            // The combo selects the first listed value equal to the current one. If the current
            // value is excluded, no row is active, and GetValue later returns default(T).
            combo.PopulateLocalized(v => v.Equals(value), excluded);
            AddRow(label, combo);
            return combo;
        }

        protected static T GetValue<T>(ComboBox combo) where T : struct
        {
            // Column 1 of the store holds the enum value as an int, written by PopulateLocalized.
            // With no active row the result is default(T), the enum's zero value.
            return combo.GetActiveIter(out var iter) ? (T)Enum.ToObject(typeof(T), (int)combo.Model.GetValue(iter, 1)) : default(T);
        }
    }

    /// <summary>
    /// Host, port and credentials of the SSH session.
    /// </summary>
    public class SshShellConnectionSettingsGeneralView : BaseSshShellConnectionSettingsView
    {
        private readonly Entry txtHost;
        private readonly SpinButton spinPort;
        private readonly Entry txtUsername;
        private readonly Entry txtPassword;
        private readonly CheckButton chkAlwaysAskForPassword;

        public SshShellConnectionSettingsGeneralView(Connection connection)
        {
            var terminal = connection.Terminal;
            txtHost = AddEntry("Host", terminal.Host);
            // A stored port of 0 is shown as 22. Save writes back the spin's value, so an
            // untouched 0 is saved as 22.
            spinPort = AddSpin("Port", terminal.HostPort == 0 ? 22 : terminal.HostPort, 65535);
            txtUsername = AddEntry("User name", terminal.Username);
            txtPassword = AddEntry("Password", terminal.Password, true);
            chkAlwaysAskForPassword = AddCheck("Always ask for the password", terminal.AlwaysAskForPassword);
        }

        public override bool Save(Connection connection)
        {
            var terminal = connection.Terminal;
            // The host is trimmed, but the user name and password are stored exactly as typed.
            terminal.Host = txtHost.Text.Trim();
            terminal.HostPort = spinPort.ValueAsInt;
            terminal.Username = txtUsername.Text;
            terminal.Password = txtPassword.Text;
            terminal.AlwaysAskForPassword = chkAlwaysAskForPassword.Active;
            // Nothing on this tab is validated, so it always accepts.
            return true;
        }
    }

    /// <summary>
    /// The proxy the SSH session goes through.
    /// </summary>
    public class SshShellConnectionSettingsProxyView : BaseSshShellConnectionSettingsView
    {
        private readonly ComboBox cbMode;
        private readonly ComboBox cbType;
        private readonly Entry txtHost;
        private readonly SpinButton spinPort;
        private readonly Entry txtUsername;
        private readonly Entry txtPassword;
        private readonly ComboBox cbDnsLookup;

        public SshShellConnectionSettingsProxyView(Connection connection)
        {
            var terminal = connection.Terminal;
            // Tunnel is left out of the mode choices. If the stored mode is Tunnel, no row is
            // selected, and saving writes default(ProxyMode) instead.
            cbMode = AddCombo("Mode", terminal.ProxyMode, ProxyMode.Tunnel);
            cbType = AddCombo("Type", terminal.ProxyType);
            txtHost = AddEntry("Host", terminal.ProxyHost);
            // Unlike the general and gateway tabs, a proxy port of 0 is shown and saved as 0.
            spinPort = AddSpin("Port", terminal.ProxyHostPort, 65535);
            txtUsername = AddEntry("User name", terminal.ProxyUsername);
            txtPassword = AddEntry("Password", terminal.ProxyPassword, true);
            cbDnsLookup = AddCombo("DNS lookup", terminal.ProxyDnsLookupType);
        }

        public override bool Save(Connection connection)
        {
            var terminal = connection.Terminal;
            terminal.ProxyMode = GetValue<ProxyMode>(cbMode);
            terminal.ProxyType = GetValue<TelnetTerminalProxyType>(cbType);
            terminal.ProxyHost = txtHost.Text.Trim();
            terminal.ProxyHostPort = spinPort.ValueAsInt;
            terminal.ProxyUsername = txtUsername.Text;
            terminal.ProxyPassword = txtPassword.Text;
            terminal.ProxyDnsLookupType = GetValue<TelnetTerminalDnsLookupType>(cbDnsLookup);
            return true;
        }
    }

    /// <summary>
    /// The SSH gateway the session goes through, its credentials and private key.
    /// </summary>
    public class SshShellConnectionSettingsGatewayView : BaseSshShellConnectionSettingsView
    {
        private readonly CheckButton chkUseGateway;
        private readonly Entry txtHost;
        private readonly SpinButton spinPort;
        private readonly Entry txtUsername;
        private readonly Entry txtPassword;
        private readonly PrivateKeySettingsView privateKey;

        public SshShellConnectionSettingsGatewayView(Connection connection)
        {
            var terminal = connection.Terminal;
            chkUseGateway = AddCheck("Use an SSH gateway", terminal.UseSSHGateway);
            txtHost = AddEntry("Host", terminal.SSHGatewayHost);
            spinPort = AddSpin("Port", terminal.SSHGatewayPort == 0 ? 22 : terminal.SSHGatewayPort, 65535);
            txtUsername = AddEntry("User name", terminal.SSHGatewayUsername);
            txtPassword = AddEntry("Password", terminal.SSHGatewayPassword, true);
            // The key view is packed after the grid, so it sits below the gateway rows. A zero
            // border keeps it aligned with those rows.
            privateKey = new PrivateKeySettingsView(terminal.ToSSHGatewayPrivateKey()) { BorderWidth = 0 };
            PackStart(privateKey, false, false, 0);
        }

        public override bool Save(Connection connection)
        {
            var terminal = connection.Terminal;
            // The key is read once, and its five parts are copied one by one into the gateway
            // settings below.
            var key = privateKey.GetPrivateKey();
            // The gateway fields are written even when the gateway is turned off, so they are kept
            // if it is turned on again later.
            terminal.UseSSHGateway = chkUseGateway.Active;
            terminal.SSHGatewayHost = txtHost.Text.Trim();
            terminal.SSHGatewayPort = spinPort.ValueAsInt;
            terminal.SSHGatewayUsername = txtUsername.Text;
            terminal.SSHGatewayPassword = txtPassword.Text;
            terminal.SSHGatewayPrivateKeyType = key.PrivateKeyType;
            terminal.SSHGatewayPrivateKeyFileName = key.PrivateKeyFileName;
            terminal.SSHGatewayPrivateKeyData = key.PrivateKeyData;
            terminal.SSHGatewayPrivateKeyPassPhrase = key.PrivateKeyPassPhrase;
            terminal.SSHGatewayPrivateKeyPromptForPassPhrase = key.PrivateKeyPromptForPassPhrase;
            return true;
        }
    }

    /// <summary>
    /// The commands run after login: no setting of this client names any.
    /// </summary>
    public class SshShellConnectionSettingsAfterLoginCommandsView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// This tab reads nothing from the connection and adds no row, so its grid is never created
        /// and it shows an empty box.
        /// </summary>
        public SshShellConnectionSettingsAfterLoginCommandsView(Connection connection)
        {
        }

        public override bool Save(Connection connection)
        {
            return true;
        }
    }

    /// <summary>
    /// Agent, keepalives, protocol, logging, terminal name, encoding, keyboard and echo modes.
    /// </summary>
    public class SshShellConnectionSettingsAdvancedView : BaseSshShellConnectionSettingsView
    {
        private readonly CheckButton chkTryAgent;
        private readonly CheckButton chkAgentForwarding;
        private readonly CheckButton chkKeepalives;
        private readonly CheckButton chkLocalKeepalive;
        private readonly SpinButton spinKeepaliveInterval;
        private readonly ComboBox cbInternetProtocol;
        private readonly SpinButton spinVerbosity;
        private readonly CheckButton chkLogging;
        private readonly Entry txtTerminalName;
        private readonly ComboBox cbEncoding;
        private readonly ComboBox cbInteractiveAuth;
        private readonly ComboBox cbKeypad;
        private readonly ComboBox cbDisableKeypad;
        private readonly ComboBox cbCursorKeys;
        private readonly ComboBox cbBackspace;
        private readonly ComboBox cbHomeEnd;
        private readonly ComboBox cbFunctionKeys;
        private readonly ComboBox cbAutoWrap;
        private readonly ComboBox cbLocalEcho;
        private readonly CheckButton chkNonDestructiveBackspace;
        private readonly CheckButton chkImplicitCRinLF;
        private readonly CheckButton chkImplicitLFinCR;

        public SshShellConnectionSettingsAdvancedView(Connection connection)
        {
            var terminal = connection.Terminal;
            chkTryAgent = AddCheck("Try the agent", terminal.TryAgent);
            chkAgentForwarding = AddCheck("Allow agent forwarding", terminal.AllowAgentForwarding);
            chkKeepalives = AddCheck("Enable TCP keepalives", terminal.EnableTCPKeepalives);
            chkLocalKeepalive = AddCheck("Send keepalives from here", terminal.LocallyManagedTCPKeepalive);
            // The keepalive interval spin allows 0 through 3600.
            spinKeepaliveInterval = AddSpin("Keepalive interval (seconds)", terminal.TCPKeepaliveInterval, 3600);
            cbInternetProtocol = AddCombo("Internet protocol", terminal.InternetProtocol);
            // Verbosity is limited to 0 through 4 and is read from, and saved back to,
            // VerbosityLevelMac.
            spinVerbosity = AddSpin("Verbosity", terminal.VerbosityLevelMac, 4);
            chkLogging = AddCheck("Enable logging", terminal.EnableLogging);
            txtTerminalName = AddEntry("Terminal name", terminal.OverrideTerminalName);
            cbEncoding = AddCombo("Encoding", terminal.Encoding);
            // This row and the disable-keypad row both use DefaultBoolean, so they offer the same
            // list of choices.
            cbInteractiveAuth = AddCombo("Interactive authentication in the terminal", terminal.InteractiveAuthOnTerminal);
            cbKeypad = AddCombo("Keypad", terminal.KeypadMode);
            cbDisableKeypad = AddCombo("Disable the application keypad", terminal.DisableKeypadMode);
            cbCursorKeys = AddCombo("Cursor keys", terminal.CursorKeyMode);
            cbBackspace = AddCombo("Backspace key", terminal.BackspaceKeyMode);
            cbHomeEnd = AddCombo("Home and End keys", terminal.HomeEndKeyMode);
            cbFunctionKeys = AddCombo("Function keys", terminal.FunctionKeysMode);
            cbAutoWrap = AddCombo("Auto wrap", terminal.AutoWrap);
            cbLocalEcho = AddCombo("Local echo", terminal.LocalEcho);
            chkNonDestructiveBackspace = AddCheck("Non-destructive backspace", terminal.ForceNonDestructiveBackspace);
            chkImplicitCRinLF = AddCheck("Implicit CR in every LF", terminal.ImplicitCRinLF);
            chkImplicitLFinCR = AddCheck("Implicit LF in every CR", terminal.ImplicitLFinCR);
        }

        /// <summary>
        /// Each combo must be read back with the same enum type that filled it. A different type
        /// would turn the stored int into a value of another enum.
        /// </summary>
        public override bool Save(Connection connection)
        {
            var terminal = connection.Terminal;
            terminal.TryAgent = chkTryAgent.Active;
            terminal.AllowAgentForwarding = chkAgentForwarding.Active;
            terminal.EnableTCPKeepalives = chkKeepalives.Active;
            terminal.LocallyManagedTCPKeepalive = chkLocalKeepalive.Active;
            terminal.TCPKeepaliveInterval = spinKeepaliveInterval.ValueAsInt;
            terminal.InternetProtocol = GetValue<InternetProtocol>(cbInternetProtocol);
            terminal.VerbosityLevelMac = spinVerbosity.ValueAsInt;
            terminal.EnableLogging = chkLogging.Active;
            terminal.OverrideTerminalName = txtTerminalName.Text;
            terminal.Encoding = GetValue<TerminalEncoding>(cbEncoding);
            terminal.InteractiveAuthOnTerminal = GetValue<DefaultBoolean>(cbInteractiveAuth);
            terminal.KeypadMode = GetValue<TerminalKeypadMode>(cbKeypad);
            terminal.DisableKeypadMode = GetValue<DefaultBoolean>(cbDisableKeypad);
            terminal.CursorKeyMode = GetValue<TerminalCursorKeyMode>(cbCursorKeys);
            terminal.BackspaceKeyMode = GetValue<TerminalBackspaceKeyMode>(cbBackspace);
            terminal.HomeEndKeyMode = GetValue<TerminalHomeEndKeyMode>(cbHomeEnd);
            terminal.FunctionKeysMode = GetValue<TerminalFunctionKeysMode>(cbFunctionKeys);
            terminal.AutoWrap = GetValue<TerminalAutoWrap>(cbAutoWrap);
            terminal.LocalEcho = GetValue<TerminalLocalEcho>(cbLocalEcho);
            terminal.ForceNonDestructiveBackspace = chkNonDestructiveBackspace.Active;
            terminal.ImplicitCRinLF = chkImplicitCRinLF.Active;
            terminal.ImplicitLFinCR = chkImplicitLFinCR.Active;
            return true;
        }
    }
}
