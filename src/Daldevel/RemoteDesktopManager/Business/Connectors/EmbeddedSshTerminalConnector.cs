/*
 * Fills an embedded SSH terminal control from a stored connection's terminal settings and creates
 * the view that hosts it. SetTerminal runs in a fixed order: main private key, jump host, proxy,
 * target host and login, X11 and keepalive, colors, then keyboard and encoding behavior through
 * small private mapping helpers. On the way it writes resolved key, username and gateway values
 * back into connection.Terminal, so the connection object is changed by the call, and later steps
 * read those changed values. Several steps may open passphrase or password dialogs. CreateFrame
 * builds the view and turns any construction failure into a logged null result.
 */
using Client.Interfaces;
using Client.Views.Embedded;
using Core.Graphics;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using System;
using System.Security;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// The two attributes register this connector for both descriptor types, so connections of
    /// either kind are opened through this embedded terminal.
    /// </summary>
    [ConnectorForConnectionTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor))]
    [ConnectorForConnectionTypeDescriptor(typeof(PuttyConnectionTypeDescriptor), 2)]
    public class EmbeddedSshTerminalConnector : EmbeddedConnector
    {
        /// <summary>
        /// Returns early only for a null terminal; connection and connection.Terminal are
        /// dereferenced without checks, so callers must supply both, except that
        /// connection.Terminal is replaced for the converted case below.
        /// </summary>
        public static void SetTerminal(SshTerminal terminal, Connection connection)
        {
            if (terminal == null)
                return;

            // CopyAsPlainText is static, so this assignment applies to every SshTerminal, and each
            // call re-reads the current global copy mode option.
            SshTerminal.CopyAsPlainText = OptionManager.Options.TerminalCopyMode == TerminalCopyMode.Plain;
            // For ConnectionType.Putty with SubMode 2, connection.Terminal is replaced by settings
            // built from connection.Putty, and every later step reads the converted object.
            if (connection.ConnectionType == ConnectionType.Putty && connection.SubMode == 2)
            {
                connection.Terminal = NativeSshManager.FromPuttyConnection(connection.Putty);
            }

            terminal.UseAgent = connection.Terminal.TryAgent;

            // With agent use on, this whole block is skipped, so KeyFilePath, KeyData and
            // KeyFilePassword keep whatever the terminal already held.
            if (!connection.Terminal.TryAgent)
            {
                // A null result leaves connection.Terminal's key fields and username untouched; a
                // found key overwrites the passphrase settings on the connection itself.
                DataPrivateKey key = PrivateKeyManager.ResolvePrivateKey(connection);

                if (key != null)
                {
                    connection.Terminal.PrivateKeyPassPhrase = key.PrivateKeyPassPhrase;
                    connection.Terminal.PrivateKeyPromptForPassPhrase = key.PrivateKeyPromptForPassPhrase;

                    if (!string.IsNullOrEmpty(key.PrivateKeyOverrideUsername))
                    {
                        // Writing the override into connection.Terminal.Username is what makes it
                        // reach terminal.User further down, where the username is copied to the
                        // terminal.
                        connection.Terminal.Username = key.PrivateKeyOverrideUsername;
                    }

                    // A stored passphrase wins over prompting: passphrase "abc" with prompt true
                    // ends with prompt false, so no dialog appears below.
                    if (!string.IsNullOrEmpty(key.PrivateKeyPassPhrase))
                    {
                        connection.Terminal.PrivateKeyPromptForPassPhrase = false;
                    }

                    // Exactly one of KeyFilePath and KeyData is filled and the other cleared, so a
                    // key from an earlier configuration of the same terminal cannot remain
                    // alongside the new one.
                    if (key.PrivateKeyType == PrivateKeyType.Data)
                    {
                        terminal.KeyFilePath = string.Empty;
                        terminal.KeyData = key.PrivateKeyData;
                    }
                    else
                    {
                        terminal.KeyFilePath = key.PrivateKeyFileName;
                        terminal.KeyData = string.Empty;
                    }

                    // Passphrase handling runs only when a key path or key data is actually
                    // present; an empty key leaves KeyFilePassword as it was.
                    if (!string.IsNullOrEmpty(terminal.KeyFilePath) || !string.IsNullOrEmpty(terminal.KeyData))
                    {
                        if (!string.IsNullOrEmpty(connection.Terminal.PrivateKeyPassPhrase) || connection.Terminal.PrivateKeyPromptForPassPhrase)
                        {
                            string value = connection.Terminal.PrivateKeyPassPhrase;

                            // When prompting, the dialog result replaces the stored passphrase; an
                            // empty or null result leaves KeyFilePassword unchanged rather than
                            // clearing it.
                            if (connection.Terminal.PrivateKeyPromptForPassPhrase)
                            {
                                value = UIManager.ShowPrivateKeyPassphrase();
                            }

                            if (!string.IsNullOrEmpty(value))
                            {
                                terminal.KeyFilePassword = value.ToSecretString();
                            }
                        }
                    }
                }
            }

            if (connection.Terminal.UseSSHGateway)
            {
                terminal.JumpHost = connection.Terminal.SSHGatewayHost;
                // Any port that is not positive falls back to 22: SSHGatewayPort 0 or -1 gives
                // JumpPort 22, while 2222 stays 2222.
                terminal.JumpPort = connection.Terminal.SSHGatewayPort > 0 ? connection.Terminal.SSHGatewayPort : 22;

                // Gateway user and password come first from the credential source; the key
                // overrides further down may replace JumpUser and JumpPassword, so the last
                // non-empty value assigned wins.
                CredentialModeInfo sshGatewayCredential = ResolveSSHGatewayCredentials(connection);

                if (!string.IsNullOrEmpty(sshGatewayCredential.UserName))
                {
                    terminal.JumpUser = sshGatewayCredential.UserName;
                }

                if (!string.IsNullOrEmpty(sshGatewayCredential.Password))
                {
                    terminal.JumpPassword = sshGatewayCredential.Password.ToSecretString();
                }

                // Keepass and Private key types hold an ID pointing at another connection, looked
                // up in ConnectionManager or PrivateConnectionManager respectively; every other
                // type leaves sshKeyConnection null.
                Connection sshKeyConnection = null;

                if (connection.Terminal.SSHGatewayPrivateKeyType == PrivateKeyType.Keepass)
                {
                    sshKeyConnection = ConnectionManager.FindConnection(connection.Terminal.SSHGatewayPrivateKeyConnectionID);
                }

                if (connection.Terminal.SSHGatewayPrivateKeyType == PrivateKeyType.Private)
                {
                    sshKeyConnection = PrivateConnectionManager.FindConnection(connection.Terminal.SSHGatewayPrivateKeyConnectionID);
                }

                if (sshKeyConnection != null)
                {
                    // If the referenced connection yields no key, a new DataPrivateKey is used, so
                    // the gateway key fields are overwritten with its defaults. Clearing the ID
                    // and replacing the type turns the indirect reference into inline key values
                    // on connection.Terminal, with variables expanded in the file name.
                    DataPrivateKey key = PrivateKeyManager.ResolvePrivateKey(sshKeyConnection) ?? new DataPrivateKey();
                    connection.Terminal.SSHGatewayPrivateKeyConnectionID = string.Empty;
                    connection.Terminal.SSHGatewayPrivateKeyType = key.PrivateKeyType;
                    connection.Terminal.SSHGatewayPrivateKeyFileName = VariableManager.ExpandVariables(key.PrivateKeyFileName);
                    connection.Terminal.SSHGatewayPrivateKeyData = key.PrivateKeyData;
                    connection.Terminal.SSHGatewayPrivateKeyPassPhrase = key.PrivateKeyPassPhrase;
                    connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase = key.PrivateKeyPromptForPassPhrase;

                    if (!string.IsNullOrEmpty(key.PrivateKeyOverrideUsername))
                    {
                        terminal.JumpUser = key.PrivateKeyOverrideUsername;
                    }
                    if (!string.IsNullOrEmpty(key.PrivateKeyOverridePassword))
                    {
                        terminal.JumpPassword = key.PrivateKeyOverridePassword.ToSecretString();
                    }
                }

                // This check comes after the block above because the type may just have been
                // replaced; MyPersonalPrivateKeys is resolved by building the personal key
                // template and copying its credentials inline the same way.
                if (connection.Terminal.SSHGatewayPrivateKeyType == PrivateKeyType.MyPersonalPrivateKeys)
                {
                    var personalKeyConnection = TemplateManager.CreateMyPersonalPrivateKey(false);
                    connection.Terminal.SSHGatewayPrivateKeyType = personalKeyConnection.Credentials.PrivateKeyType;
                    connection.Terminal.SSHGatewayPrivateKeyData = personalKeyConnection.Credentials.PrivateKeyData;
                    connection.Terminal.SSHGatewayPrivateKeyFileName = personalKeyConnection.Credentials.PrivateKeyFileName;
                    connection.Terminal.SSHGatewayPrivateKeyPassPhrase = personalKeyConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase = personalKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;
                    
                    if (!string.IsNullOrEmpty(personalKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        terminal.JumpUser = personalKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(personalKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        terminal.JumpPassword = personalKeyConnection.Credentials.PrivateKeyOverridePassword.ToSecretString();
                    }
                }

                // The gateway key is built from the fields as they stand after the resolution
                // steps above; a null result or type None means no jump key is set.
                DataPrivateKey gatewayKey = connection.Terminal.ToSSHGatewayPrivateKey();

                if (gatewayKey != null && gatewayKey.PrivateKeyType != PrivateKeyType.None)
                {
                    // For Data keys, empty data leaves JumpKeyData as it was; every other type
                    // copies the file name, even when it is empty.
                    if (gatewayKey.PrivateKeyType == PrivateKeyType.Data)
                    {
                        if (!string.IsNullOrEmpty(gatewayKey.PrivateKeyData))
                        {
                            terminal.JumpKeyData = gatewayKey.PrivateKeyData;
                        }
                    }
                    else
                    {
                        terminal.JumpKeyFilePath = gatewayKey.PrivateKeyFileName;
                    }

                    if (!string.IsNullOrEmpty(terminal.JumpKeyFilePath) || !string.IsNullOrEmpty(terminal.JumpKeyData))
                    {
                        // Unlike the main key, a stored gateway passphrase does not switch the
                        // prompt off here, so with both set the dialog result is used; an empty
                        // dialog result leaves JumpKeyFilePassword unchanged.
                        if (!string.IsNullOrEmpty(connection.Terminal.SSHGatewayPrivateKeyPassPhrase) || connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase)
                        {
                            string value = connection.Terminal.SSHGatewayPrivateKeyPassPhrase;

                            if (connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase)
                            {
                                value = UIManager.ShowPrivateKeyPassphrase();
                            }

                            if (!string.IsNullOrEmpty(value))
                            {
                                terminal.JumpKeyFilePassword = value.ToSecretString();
                            }
                        }
                    }
                }
            }

            // Entered when either the proxy type or the proxy mode is set, but only Tunnel and
            // Advance modes configure anything; mode None with a non-None ProxyType changes
            // nothing.
            if (connection.Terminal.ProxyType != TelnetTerminalProxyType.None || connection.Terminal.ProxyMode != ProxyMode.None)
            {
                switch (connection.Terminal.ProxyMode)
                {
                    case ProxyMode.Tunnel:
                        // Tunnel mode takes its settings from a separate linked connection's
                        // ProxyTunnel; a missing connection or tunnel leaves all proxy settings
                        // untouched.
                        var tunnelProxy = ConnectionManager.FindConnection(connection.Terminal.LinkedProxyID);

                        if (tunnelProxy?.ProxyTunnel != null)
                        {
                            var proxy = tunnelProxy.ProxyTunnel;

                            // Socks4A maps to Socks4; an unlisted tunnel type leaves ProxyType
                            // unchanged while host, port and user are still copied.
                            switch (proxy.ProxyType)
                            {
                                case ProxyTunnelType.Http:
                                    terminal.ProxyType = ProxyType.HTTP;
                                    break;
                                case ProxyTunnelType.Socks4:
                                case ProxyTunnelType.Socks4A:
                                    terminal.ProxyType = ProxyType.Socks4;
                                    break;
                                case ProxyTunnelType.Socks5:
                                    terminal.ProxyType = ProxyType.Socks5;
                                    break;
                            }

                            terminal.ProxyHost = proxy.ProxyHost;
                            terminal.ProxyPort = proxy.ProxyPort;
                            terminal.ProxyUser = proxy.Username;

                            // An empty tunnel password leaves any earlier ProxyPassword in place
                            // rather than clearing it.
                            if (!string.IsNullOrEmpty(proxy.Password))
                            {
                                terminal.ProxyPassword = SecretStringUtils.FromString(proxy.Password);
                            }
                        }
                        break;
                    case ProxyMode.Advance:
                        // Advance mode reads the proxy from connection.Terminal itself; unlisted
                        // proxy type values leave terminal.ProxyType unchanged.
                        switch (connection.Terminal.ProxyType)
                        {
                            case TelnetTerminalProxyType.HTTP:
                                terminal.ProxyType = ProxyType.HTTP;
                                break;
                            case TelnetTerminalProxyType.Socks4:
                                terminal.ProxyType = ProxyType.Socks4;
                                break;
                            case TelnetTerminalProxyType.Socks5:
                                terminal.ProxyType = ProxyType.Socks5;
                                break;
                        }

                        terminal.ProxyHost = connection.Terminal.ProxyHost;
                        // Any port that is not positive falls back to 80; for example
                        // ProxyHostPort 0 gives 80 and 3128 stays 3128.
                        terminal.ProxyPort = connection.Terminal.ProxyHostPort > 0 ? connection.Terminal.ProxyHostPort : 80;
                        terminal.ProxyResolveHint = GetProxyDns(connection);

                        // A credential connection ID takes precedence over the inline username and
                        // password; if it resolves to null, ProxyUser and ProxyPassword are left
                        // unchanged.
                        if (!string.IsNullOrEmpty(connection.Terminal.ProxyCredentialConnectionID))
                        {
                            var credentials = RemoteDesktopManager.Kernel.ConnectionService.GetCredentialResolved(connection, connection.Terminal.ProxyCredentialConnectionID, CredentialRepositoryDestination.Proxy);
                            if (credentials != null)
                            {
                                terminal.ProxyUser = credentials.UserName;

                                if (!string.IsNullOrEmpty(credentials.Password))
                                {
                                    terminal.ProxyPassword = SecretStringUtils.FromString(credentials.Password);
                                }
                            }
                        }
                        else
                        {
                            terminal.ProxyUser = connection.Terminal.ProxyUsername;
                            if (!string.IsNullOrEmpty(connection.Terminal.ProxyPassword))
                            {
                                terminal.ProxyPassword = SecretStringUtils.FromString(connection.Terminal.ProxyPassword);
                            }
                        }


                        break;
                }
            }


            // A null or empty host becomes string.Empty, so the terminal never receives a null
            // host.
            if (!string.IsNullOrEmpty(connection.Terminal.Host))
            {
                terminal.Host = connection.Terminal.Host;
            }
            else
            {
                terminal.Host = string.Empty;
            }

            // Only exactly 0 falls back to 22; unlike the gateway port, a negative value is passed
            // through as it is.
            terminal.Port = connection.Terminal.HostPort == 0 ? 22 : connection.Terminal.HostPort;

            // An empty username leaves terminal.User unchanged; this value may already be the
            // key's override username written earlier.
            if (!string.IsNullOrEmpty(connection.Terminal.Username))
            {
                terminal.User = connection.Terminal.Username;
            }

            string password = connection.Terminal.Password;

            // With AlwaysAskForPassword the stored password is ignored and the dialog result used;
            // an empty result leaves terminal.Password unchanged.
            if (connection.Terminal.AlwaysAskForPassword)
            {
                password = RemoteDesktopManager.Kernel.UIService.ShowLoginPassword();
            }

            if (!string.IsNullOrEmpty(password))
            {
                terminal.Password = password.ToSecretString();
            }
            
            // Removes any tunnels already on the terminal; nothing later in this method adds
            // tunnels back.
            terminal.ClearAllTunnels();

            terminal.InternetProtocol = connection.Terminal.InternetProtocol.ToNetworkFamilyHint();
            terminal.X11Forwarding = connection.Terminal.UseX11Forwarding;

            if (connection.Terminal.UseX11Forwarding)
            {
                // MITMagicCookie and SystemDefault map to the same authentication name; any other
                // value leaves X11Authentication unchanged.
                switch (connection.Terminal.X11Protocol)
                {
                    case X11AuthenticationProtocol.MITMagicCookie:
                    case X11AuthenticationProtocol.SystemDefault:
                        terminal.X11Authentication = "MIT-MAGIC-COOKIE-1";
                        break;
                    case X11AuthenticationProtocol.SSHDefault:
                        terminal.X11Authentication = "XDM-AUTHORIZATION-1";
                        break;
                }

                terminal.X11AuthorityFile = connection.Terminal.X11AuthorityFilePath;

                if (!string.IsNullOrEmpty(connection.Terminal.X11DisplayLocation))
                {
                    terminal.X11Display = connection.Terminal.X11DisplayLocation;
                }

            }

            // Only positive levels are applied, narrowed to short; 0 leaves the terminal's current
            // VerboseLevel, which the logging step at the end may raise.
            if (connection.Terminal.VerbosityLevelMac > 0)
            {
                terminal.VerboseLevel = (short)connection.Terminal.VerbosityLevelMac;
            }

            terminal.AgentForwarding = connection.Terminal.AllowAgentForwarding;
            terminal.TcpKeepAlive = connection.Terminal.EnableTCPKeepalives;

            // The ping interval is set only when keepalive is locally managed; otherwise the
            // control keeps its existing interval.
            if (connection.Terminal.LocallyManagedTCPKeepalive)
            {
                terminal.TerminalControl.PingInterval = connection.Terminal.TCPKeepaliveInterval;
            }


            TerminalColorList colorList;

            // Custom color mode takes the connection's own colors; every other mode uses the
            // global SSH terminal colors.
            if (connection.Terminal.ColorMode == TerminalColorMode.CustomColor)
            {
                colorList = connection.Terminal.GetColorList();
            }
            else
            {
                colorList = OptionManager.Options.GetSSHTerminalColorList();
            }

            terminal.TerminalControl.DefaultBackground = colorList.ColorDefaultBackground;
            terminal.TerminalControl.DefaultForeground = colorList.ColorDefaultForeground;
            terminal.TerminalControl.CursorBackground = colorList.ColorCursorColor;
            terminal.TerminalControl.CursorForeground = colorList.ColorCursorText;

            terminal.ExpectedPasswordPrompt = connection.Terminal.ExpectedPasswordPrompt;
            terminal.TerminalControl.TerminalType = connection.Terminal.OverrideTerminalName;

            bool interactiveAuthOnTerminal;
            // None inherits the global option; only an explicit True enables the setting, so a
            // global None or False both give false.
            if (connection.Terminal.InteractiveAuthOnTerminal == DefaultBoolean.None)
            {
                interactiveAuthOnTerminal = OptionManager.Options.Terminal.InteractiveAuthOnTerminal == DefaultBoolean.True;
            }
            else
            {
                interactiveAuthOnTerminal = connection.Terminal.InteractiveAuthOnTerminal == DefaultBoolean.True;
            }

            terminal.InteractiveAuthOnTerminal = interactiveAuthOnTerminal;


            // Each keyboard and display option below is resolved by a private helper that maps the
            // connection's enum, sometimes falling back to the global option.
            terminal.TerminalControl.ResetScrollOnDisplay = NativeSshManager.GetResetScrollOnDisplay(connection);
            terminal.TerminalControl.BackscrollMax = connection.Terminal.MaxScrollbackLines;
            terminal.TerminalControl.NoDestructiveBackspace = connection.Terminal.ForceNonDestructiveBackspace;
            terminal.TerminalControl.CRImpliesLF = connection.Terminal.ImplicitLFinCR;
            terminal.TerminalControl.LFImpliesCR = connection.Terminal.ImplicitCRinLF;
            terminal.TerminalControl.BackspaceIsDelete = GetBackspaceIsDelete(connection);
            terminal.TerminalControl.ApplicationKeypad = GetApplicationKeypad(connection);
            terminal.TerminalControl.CodePage = GetLineCodePage(connection);
            terminal.TerminalControl.AutoWrapMode = GetAutoWrapMode(connection);
            terminal.TerminalControl.LocalEcho = GetLocalEcho(connection);
            terminal.TerminalControl.NoApplicationKeys = GetNoApplicationKeys(connection);
            terminal.TerminalControl.BackspaceIsDelete = GetBackspaceIsDelete(connection);
            terminal.TerminalControl.ApplicationCursorKeys = GetApplicationCursorKeys(connection);
            terminal.TerminalControl.FunctionKeys = GetLinuxFunctionKeys(connection);
            terminal.TerminalControl.RXVTHomeEnd = GetRXVTHomeEnd(connection);

            // When logging is enabled globally or per connection, output is kept off the terminal
            // and verbosity raised to at least 4: VerboseLevel 0 becomes 4, while 2 stays 2.
            if (OptionManager.Options.EnableSessionLogging || connection.Terminal.EnableLogging)
            {
                terminal.LogToTerminal = false;

                if (terminal.VerboseLevel < 1)
                    terminal.VerboseLevel = 4;
            }
        }

        /// <summary>
        /// Any exception while building the view is logged silently and null returned, so callers
        /// must handle a null view instead of an exception.
        /// </summary>
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedSshTerminalView(result);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Only Application mode enables application cursor keys; VT100, Normal and unlisted values
        /// all give false.
        /// </summary>
        private static bool GetApplicationCursorKeys(Connection connection)
        {
            switch (connection.Terminal.CursorKeyMode)
            {
                case TerminalCursorKeyMode.VT100:
                    return false;
                case TerminalCursorKeyMode.Normal:
                    return false;
                case TerminalCursorKeyMode.Application:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Auto defers to the global keypad mode, where only VT400 gives true; a global Auto gives
        /// false, so the lookup never loops back to the connection.
        /// </summary>
        private static bool GetApplicationKeypad(Connection connection)
        {
            switch (connection.Terminal.KeypadMode)
            {
                case TerminalKeypadMode.Auto:

                    switch (OptionManager.Options.Terminal.KeypadMode)
                    {
                        case TerminalKeypadMode.VT100:
                            return false;
                        case TerminalKeypadMode.VT400:
                            return true;
                        case TerminalKeypadMode.Auto:
                            return false;
                    }
                    break;
                case TerminalKeypadMode.VT400:
                    return true;
                case TerminalKeypadMode.VT100:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Only Disabled turns wrapping off; Enabled, Auto and unlisted values all give true.
        /// </summary>
        private static bool GetAutoWrapMode(Connection connection)
        {
            switch (connection.Terminal.AutoWrap)
            {
                case TerminalAutoWrap.Enabled:
                    return true;
                case TerminalAutoWrap.Auto:
                    return true;
                case TerminalAutoWrap.Disabled:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Inherited is first replaced by the global mode; only ControlH then gives false, and a
        /// global mode that is itself Inherited falls to the default true.
        /// </summary>
        private static bool GetBackspaceIsDelete(Connection connection)
        {
            TerminalBackspaceKeyMode mode = connection.Terminal.BackspaceKeyMode;
            if (mode == TerminalBackspaceKeyMode.Inherited)
            {
                mode = OptionManager.Options.Terminal.BackspaceKeyMode;
            }

            switch (mode)
            {
                case TerminalBackspaceKeyMode.ControlH:
                    return false;
                case TerminalBackspaceKeyMode.Delete:
                    return true;
                case TerminalBackspaceKeyMode.Auto:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The returned strings are passed as they are to the control's CodePage, so editing one
        /// changes the exact value the control receives; None and unlisted encodings give null.
        /// </summary>
        private static string GetLineCodePage(Connection connection)
        {
            switch (connection.Terminal.Encoding)
            {
                case TerminalEncoding.None:
                    return null;
                case TerminalEncoding.UseFontEncoding:
                    return "Use font encoding";
                case TerminalEncoding.UTF8:
                    return "UTF-8";
                case TerminalEncoding.ISO8859_1:
                    return "ISO-8859-1:1998 (Latin-1, West Europe)";
                case TerminalEncoding.ISO8859_2:
                    return "ISO-8859-2:1999 (Latin-2, East Europe)";
                case TerminalEncoding.ISO8859_3:
                    return "ISO-8859-3:1999 (Latin-3, South Europe)";
                case TerminalEncoding.ISO8859_4:
                    return "ISO-8859-4:1998 (Latin-4, North Europe)";
                case TerminalEncoding.ISO8859_5:
                    return "ISO-8859-5:1999 (Latin/Cyrillic)";
                case TerminalEncoding.ISO8859_6:
                    return "ISO-8859-6:1999 (Latin/Arabic)";
                case TerminalEncoding.ISO8859_7:
                    return "ISO-8859-7:1987 (Latin/Greek)";
                case TerminalEncoding.ISO8859_8:
                    return "ISO-8859-8:1999 (Latin/Hebrew)";
                case TerminalEncoding.ISO8859_9:
                    return "ISO-8859-9:1999 (Latin-5, Turkish)";
                case TerminalEncoding.ISO8859_10:
                    return "ISO-8859-10:1998 (Latin-6, Nordic)";
                case TerminalEncoding.ISO8859_11:
                    return "ISO-8859-11:2001 (Latin/Thai)";
                case TerminalEncoding.ISO8859_13:
                    return "ISO-8859-13:1998 (Latin-7, Baltic)";
                case TerminalEncoding.ISO8859_14:
                    return "ISO-8859-14:1998 (Latin-8, Celtic)";
                case TerminalEncoding.ISO8859_15:
                    return "ISO-8859-15:1999 (Latin-9, \"euro\")";
                case TerminalEncoding.ISO8859_16:
                    return "ISO-8859-16:2001 (Latin-10, Balkan)";
                case TerminalEncoding.KOI8_U:
                    return "KOI8-U";
                case TerminalEncoding.KOI8_R:
                    return "KOI8-R";
                case TerminalEncoding.HP_ROMAN8:
                    return "HP-ROMAN8";
                case TerminalEncoding.VSCII:
                    return "VSCII";
                case TerminalEncoding.DEC_MCS:
                    return "DEC-MCS";
                case TerminalEncoding.CP1250:
                    return "Win1250 (Central European)";
                case TerminalEncoding.CP1251:
                    return "Win1251 (Cyrillic)";
                case TerminalEncoding.CP1252:
                    return "Win1252 (Western)";
                case TerminalEncoding.CP1253:
                    return "Win1253 (Greek)";
                case TerminalEncoding.CP1254:
                    return "Win1254 (Turkish)";
                case TerminalEncoding.CP1255:
                    return "Win1255 (Hebrew)";
                case TerminalEncoding.CP1256:
                    return "Win1256 (Arabic)";
                case TerminalEncoding.CP1257:
                    return "Win1257 (Baltic)";
                case TerminalEncoding.CP1258:
                    return "Win1258 (Vietnamese)";
                case TerminalEncoding.CP437:
                    return "CP437";
                case TerminalEncoding.CP620:
                    return "CP620 (Mazovia)";
                case TerminalEncoding.CP819:
                    return "CP819";
                case TerminalEncoding.CP852:
                    return "CP852";
                case TerminalEncoding.CP878:
                    return "CP878";
            }
            return null;
        }

        /// <summary>
        /// None and unlisted modes fall back to KeyType.Linux, the same as an explicit Linux
        /// setting.
        /// </summary>
        private static KeyType GetLinuxFunctionKeys(Connection connection)
        {
            switch (connection.Terminal.FunctionKeysMode)
            {
                case TerminalFunctionKeysMode.None:
                    return KeyType.Linux;
                case TerminalFunctionKeysMode.Linux:
                    return KeyType.Linux;
                case TerminalFunctionKeysMode.VT100:
                    return KeyType.VT_100;
                case TerminalFunctionKeysMode.VT100P:
                    return KeyType.VT_Plus;
                case TerminalFunctionKeysMode.VT400:
                    return KeyType.VT_400;
                case TerminalFunctionKeysMode.XTerm:
                    return KeyType.XTerm;
                case TerminalFunctionKeysMode.XTermR6:
                    return KeyType.XTermR6;
            }
            return KeyType.Linux;
        }

        /// <summary>
        /// None, Auto and unlisted values all give TriState.Auto; only explicit Enabled or Disabled
        /// force local echo.
        /// </summary>
        private static TriState GetLocalEcho(Connection connection)
        {
            switch (connection.Terminal.LocalEcho)
            {
                case TerminalLocalEcho.None:
                    return TriState.Auto;
                case TerminalLocalEcho.Auto:
                    return TriState.Auto;
                case TerminalLocalEcho.Enabled:
                    return TriState.Enabled;
                case TerminalLocalEcho.Disabled:
                    return TriState.Disabled;
            }
            return TriState.Auto;
        }

        /// <summary>
        /// None defers to the global option, where only True gives true; an explicit True or False
        /// on the connection overrides the global option.
        /// </summary>
        private static bool GetNoApplicationKeys(Connection connection)
        {
            switch (connection.Terminal.DisableKeypadMode)
            {
                case DefaultBoolean.None:
                    switch (OptionManager.Options.Terminal.DisableKeypadMode)
                    {
                        case DefaultBoolean.False:
                            return false;
                        case DefaultBoolean.True:
                            return true;
                        case DefaultBoolean.None:
                            return false;
                        default:
                            return false;
                    }
                case DefaultBoolean.True:
                    return true;
                case DefaultBoolean.False:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only UseProxy gives RemoteResolve, handing name resolution to the proxy; Manual, Auto
        /// and unlisted values resolve locally.
        /// </summary>
        private static ProxyResolveHint GetProxyDns(Connection connection)
        {
            switch (connection.Terminal.ProxyDnsLookupType)
            {
                case TelnetTerminalDnsLookupType.UseProxy:
                    return ProxyResolveHint.RemoteResolve;
                case TelnetTerminalDnsLookupType.Manual:
                    return ProxyResolveHint.LocalResolve;
                case TelnetTerminalDnsLookupType.Auto:
                    return ProxyResolveHint.LocalResolve;
                default:
                    return ProxyResolveHint.LocalResolve;
            }
        }

        /// <summary>
        /// Only RXVT mode enables RXVT Home and End sequences; Auto, XWindow and unlisted values
        /// give false.
        /// </summary>
        private static bool GetRXVTHomeEnd(Connection connection)
        {
            switch (connection.Terminal.HomeEndKeyMode)
            {
                case TerminalHomeEndKeyMode.Auto:
                    return false;
                case TerminalHomeEndKeyMode.XWindow:
                    return false;
                case TerminalHomeEndKeyMode.RXVT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sources other than CredentialEntry and CredentialManager return an empty
        /// CredentialModeInfo, so the caller's empty checks skip setting JumpUser and JumpPassword.
        /// </summary>
        private static CredentialModeInfo ResolveSSHGatewayCredentials(Connection connection)
        {
            var result = new CredentialModeInfo();
            var sshGateway = connection.Terminal.GetSSHGatewayCredentialModeInfo();

            switch (sshGateway.CredentialSource)
            {
                case CredentialSourceMode.CredentialEntry:
                {
                    result.UserName = sshGateway.UserName;
                    result.Password = sshGateway.Password;
                    break;
                }
                case CredentialSourceMode.CredentialManager:
                {
                    // A clone of the connection is turned into a Credential entry carrying the
                    // gateway's credential reference, PrepareCredentials fills it, and the result
                    // is read from the clone's HostUserName and HostPassword.
                    var sshGatewayCredential = connection.Clone(false, false);
                    sshGatewayCredential.ConnectionType = ConnectionType.Credential;
                    sshGatewayCredential.ConnectionSubType = null;
                    sshGatewayCredential.CredentialDynamicDescription = sshGateway.CredentialDynamicDescription;
                    sshGatewayCredential.CredentialDynamicValue = sshGateway.CredentialDynamicValue;
                    sshGatewayCredential.CredentialConnectionID = sshGateway.CredentialConnectionID;
                    sshGatewayCredential.CredentialConnectionGroup = sshGateway.CredentialConnectionGroup;
                    
                    CredentialTypeManager.PrepareCredentials(sshGatewayCredential, sshGateway.CredentialConnectionID, CredentialRepositoryDestination.Host, null, CredentialResolveMode.ComputeConstantCredentialsWhenPossible);

                    result.UserName = sshGatewayCredential.HostUserName;
                    result.Password = sshGatewayCredential.HostPassword;
                    break;
                }
            }

            return result;
        }
    }
}
