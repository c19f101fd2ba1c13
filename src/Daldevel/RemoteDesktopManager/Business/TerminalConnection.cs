/*
 * Holds the settings of an SSH terminal entry as flat properties, grouped into connection, private
 * key, proxy, gateway, display, X11 and advanced sections. The constructor seeds the font, the
 * scrollback size and a full colour palette. Every other property starts at its type's default,
 * which for each enum used here is its first member. The methods repackage parts of these
 * properties into separate objects for the display colours, the gateway credentials and the host
 * or gateway private key, building a new object on each call.
 */
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of an SSH terminal session.
    /// </summary>
    [Serializable]
    public class TerminalConnection
    {
        /// <summary>
        /// Code that creates the object through this constructor starts from these values, so any
        /// property that is never assigned afterwards keeps them.
        /// </summary>
        public TerminalConnection()
        {
            Font = "Monospace";
            FontSize = 10;
            MaxScrollbackLines = 2000;
            // Colours are #RRGGBB hex strings. The default foreground is the same as ANSI white
            // and the default background the same as ANSI black.
            ColorDefaultForeground = "#BBBBBB";
            ColorDefaultBackground = "#000000";
            ColorCursorColor = "#00FF00";
            ColorCursorText = "#000000";
            // Each ANSI colour has a normal form, which uses BB for lit channels and 00 for unlit
            // ones, and a bold form, which uses FF and 55. For example, red is #BB0000 and bold
            // red is #FF5555.
            ColorANSIBlack = "#000000";
            ColorANSIBlackBold = "#555555";
            ColorANSIRed = "#BB0000";
            ColorANSIRedBold = "#FF5555";
            ColorANSIGreen = "#00BB00";
            ColorANSIGreenBold = "#55FF55";
            ColorANSIYellow = "#BBBB00";
            ColorANSIYellowBold = "#FFFF55";
            ColorANSIBlue = "#0000BB";
            ColorANSIBlueBold = "#5555FF";
            ColorANSIMagenta = "#BB00BB";
            ColorANSIMagentaBold = "#FF55FF";
            ColorANSICyan = "#00BBBB";
            ColorANSICyanBold = "#55FFFF";
            ColorANSIWhite = "#BBBBBB";
            ColorANSIWhiteBold = "#FFFFFF";
        }

        #region General

        public string Host { get; set; }
        /// <summary>
        /// The constructor does not set it, so it stays 0 until a value is assigned.
        /// </summary>
        public int HostPort { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool AlwaysAskForPassword { get; set; }

        #endregion

        #region Private key

        /// <summary>
        /// Defaults to None, the first member of PrivateKeyType; the file name, data and other key
        /// fields start as null.
        /// </summary>
        public PrivateKeyType PrivateKeyType { get; set; }
        public string PrivateKeyFileName { get; set; }
        public string PrivateKeyData { get; set; }
        public string PrivateKeyConnectionID { get; set; }
        public string PrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }

        #endregion

        #region Proxy

        /// <summary>
        /// ProxyMode and ProxyType both start at None and ProxyDnsLookupType at Auto, because each
        /// is the first member of its enum.
        /// </summary>
        public ProxyMode ProxyMode { get; set; }
        public TelnetTerminalProxyType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyHostPort { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyCredentialConnectionID { get; set; }
        public TelnetTerminalDnsLookupType ProxyDnsLookupType { get; set; }
        /// <summary>
        /// Guid.Empty until a value is assigned.
        /// </summary>
        public Guid LinkedProxyID { get; set; }

        #endregion

        #region Gateway

        /// <summary>
        /// The gateway has its own credential and private key fields, which mirror the host's.
        /// GetSSHGatewayCredentialModeInfo and ToSSHGatewayPrivateKey read these fields, not the
        /// host's.
        /// </summary>
        public bool UseSSHGateway { get; set; }
        public string SSHGatewayHost { get; set; }
        public int SSHGatewayPort { get; set; }
        public string SSHGatewayUsername { get; set; }
        public string SSHGatewayPassword { get; set; }
        /// <summary>
        /// GetSSHGatewayCredentialModeInfo picks its credential source according to whether this ID
        /// is null or empty.
        /// </summary>
        public string SSHGatewayCredentialConnectionID { get; set; }
        public PrivateKeyType SSHGatewayPrivateKeyType { get; set; }
        public string SSHGatewayPrivateKeyFileName { get; set; }
        public string SSHGatewayPrivateKeyData { get; set; }
        public string SSHGatewayPrivateKeyConnectionID { get; set; }
        public string SSHGatewayPrivateKeyPassPhrase { get; set; }
        public bool SSHGatewayPrivateKeyPromptForPassPhrase { get; set; }

        #endregion

        #region Terminal

        /// <summary>
        /// Starts at None, the first member of DefaultBoolean, as do InteractiveAuthOnTerminal and
        /// DisableKeypadMode.
        /// </summary>
        public DefaultBoolean ResetScrollOnDisplay { get; set; }
        public int MaxScrollbackLines { get; set; }
        /// <summary>
        /// Initialised to an empty string rather than null, unlike the other strings the
        /// constructor leaves alone. The two X11 path fields do the same.
        /// </summary>
        public string ExpectedPasswordPrompt { get; set; } = string.Empty;
        public string Font { get; set; }
        public int FontSize { get; set; }
        public TerminalColorMode ColorMode { get; set; }
        public string ColorDefaultForeground { get; set; }
        public string ColorDefaultBackground { get; set; }
        public string ColorCursorColor { get; set; }
        public string ColorCursorText { get; set; }
        public string ColorANSIBlack { get; set; }
        public string ColorANSIBlackBold { get; set; }
        public string ColorANSIRed { get; set; }
        public string ColorANSIRedBold { get; set; }
        public string ColorANSIGreen { get; set; }
        public string ColorANSIGreenBold { get; set; }
        public string ColorANSIYellow { get; set; }
        public string ColorANSIYellowBold { get; set; }
        public string ColorANSIBlue { get; set; }
        public string ColorANSIBlueBold { get; set; }
        public string ColorANSIMagenta { get; set; }
        public string ColorANSIMagentaBold { get; set; }
        public string ColorANSICyan { get; set; }
        public string ColorANSICyanBold { get; set; }
        public string ColorANSIWhite { get; set; }
        public string ColorANSIWhiteBold { get; set; }

        #endregion

        #region X11 forwarding

        public bool UseX11Forwarding { get; set; }
        public X11AuthenticationProtocol X11Protocol { get; set; }
        public string X11DisplayLocation { get; set; } = string.Empty;
        public string X11AuthorityFilePath { get; set; } = string.Empty;

        #endregion

        #region Advanced

        public bool TryAgent { get; set; }
        public bool AllowAgentForwarding { get; set; }
        public bool EnableTCPKeepalives { get; set; }
        public bool LocallyManagedTCPKeepalive { get; set; }
        public int TCPKeepaliveInterval { get; set; }
        /// <summary>
        /// Starts at Auto, the first member of InternetProtocol.
        /// </summary>
        public InternetProtocol InternetProtocol { get; set; }
        public int VerbosityLevelMac { get; set; }
        public bool EnableLogging { get; set; }
        public string OverrideTerminalName { get; set; }
        /// <summary>
        /// Starts at None, the first member of TerminalEncoding, not at UTF8.
        /// </summary>
        public TerminalEncoding Encoding { get; set; }
        public DefaultBoolean InteractiveAuthOnTerminal { get; set; }
        /// <summary>
        /// Keyboard and echo modes start at the first member of their enums: Auto for the keypad,
        /// home/end and auto-wrap; Normal for cursor keys; Inherited for backspace; and None for
        /// function keys and local echo.
        /// </summary>
        public TerminalKeypadMode KeypadMode { get; set; }
        public DefaultBoolean DisableKeypadMode { get; set; }
        public TerminalCursorKeyMode CursorKeyMode { get; set; }
        public TerminalBackspaceKeyMode BackspaceKeyMode { get; set; }
        public TerminalHomeEndKeyMode HomeEndKeyMode { get; set; }
        public TerminalFunctionKeysMode FunctionKeysMode { get; set; }
        public TerminalAutoWrap AutoWrap { get; set; }
        public TerminalLocalEcho LocalEcho { get; set; }
        public bool ForceNonDestructiveBackspace { get; set; }
        public bool ImplicitCRinLF { get; set; }
        public bool ImplicitLFinCR { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies only the default foreground, the default background and the two cursor colours.
        /// The sixteen ANSI colours and ColorMode are not carried over.
        /// </summary>
        public TerminalColorList GetColorList()
        {
            return new TerminalColorList
            {
                ColorDefaultForeground = ColorDefaultForeground,
                ColorDefaultBackground = ColorDefaultBackground,
                ColorCursorColor = ColorCursorColor,
                ColorCursorText = ColorCursorText
            };
        }

        /// <summary>
        /// A null or empty credential entry ID yields CredentialEntry and any other ID yields
        /// CredentialManager. In both cases the username, password and ID are copied, so the result
        /// carries the typed values and the reference together.
        /// </summary>
        public CredentialModeInfo GetSSHGatewayCredentialModeInfo()
        {
            return new CredentialModeInfo
            {
                CredentialSource = string.IsNullOrEmpty(SSHGatewayCredentialConnectionID) ? CredentialSourceMode.CredentialEntry : CredentialSourceMode.CredentialManager,
                UserName = SSHGatewayUsername,
                Password = SSHGatewayPassword,
                CredentialConnectionID = SSHGatewayCredentialConnectionID
            };
        }

        /// <summary>
        /// Copies the six host private key fields into a new DataPrivateKey each time it is called.
        /// </summary>
        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyType = PrivateKeyType,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyData = PrivateKeyData,
                PrivateKeyConnectionID = PrivateKeyConnectionID,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase
            };
        }

        /// <summary>
        /// Has the same shape as ToPrivateKey but reads each field from its SSHGateway counterpart.
        /// </summary>
        public DataPrivateKey ToSSHGatewayPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyType = SSHGatewayPrivateKeyType,
                PrivateKeyFileName = SSHGatewayPrivateKeyFileName,
                PrivateKeyData = SSHGatewayPrivateKeyData,
                PrivateKeyConnectionID = SSHGatewayPrivateKeyConnectionID,
                PrivateKeyPassPhrase = SSHGatewayPrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = SSHGatewayPrivateKeyPromptForPassPhrase
            };
        }

        #endregion
    }

    /// <summary>
    /// The colours of a terminal.
    /// </summary>
    public class TerminalColorList
    {
        /// <summary>
        /// Holds only the four colours that GetColorList fills; there is no ANSI palette here.
        /// </summary>
        public string ColorDefaultForeground { get; set; }
        public string ColorDefaultBackground { get; set; }
        public string ColorCursorColor { get; set; }
        public string ColorCursorText { get; set; }
    }

    /// <summary>
    /// Auto is member zero, so it is the value a new TerminalConnection starts with.
    /// </summary>
    public enum InternetProtocol { Auto, IPv4, IPv6 }
}
