/*
 * Enumerations shared across the business layer. Members without an explicit value count up from
 * zero in the order they are declared, so the default of each enum is its first member. Inserting
 * a member in the middle renumbers every member after it.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public enum BrowserExtensionLinkerCompareType { Host, FullURL }

    public enum CanExecuteResult { Allowed }

    public enum ConnectionCategory { Remote, Virtual, Web, Terminal, Database }

    public enum ConnectionDataSourceDestination { Current, Data, Private }

    /// <summary>
    /// Has no members, so its default value 0 has no name.
    /// </summary>
    public enum ConnectionRootType { }

    public enum ConnectionType
    {
        /// <summary>
        /// ConnectionDataEntry is an alias with the same value as DataEntry (2), so Contact follows
        /// at 3 and Root ends the list at 16. A switch statement can't list both alias names as
        /// separate cases because they share one constant.
        /// </summary>
        Group, Credential, DataEntry, ConnectionDataEntry = DataEntry, Contact, Document, SessionTool, Sync, VPN,
        Web, ILO, IDrac, Putty, SSHShell, MetaInformation, Delimiter, RdpConfigured, Root
    }

    public enum ConnectionViewMode { Normal, Favorite, Private }

    public enum CredentialInheritedMode { FromParentGroup }

    public enum CredentialRepositoryDestination { Host, Proxy }

    public enum CredentialResolveMode { Password, NoResolution, BrowserExtension, ComputeConstantCredentialsWhenPossible }

    public enum CredentialResolverConnectionType { ApiKey }

    /// <summary>
    /// None is member zero and so the default value. CredentialEntry is 14 and CredentialManager is
    /// 15; TerminalConnection chooses between these two for its gateway credentials.
    /// </summary>
    public enum CredentialSourceMode
    {
        None, Source, Personal, Embedded, MyPersonalCredentials, Manual, Inherited, Personnel, UserVault,
        AdvancedVaultSearch, Default, Dynamic, CredentialGroup, Prompt, CredentialEntry, CredentialManager
    }

    public enum DataEntryConnectionType { Credentials, Web }

    public enum DataSourceType { Local, Shared }

    public enum DebugLevel { Error, Debug, Verbose, HttpBrowserLinker }

    /// <summary>
    /// Puts None at zero ahead of True and False, so an unset value can be told apart from False.
    /// </summary>
    public enum DefaultBoolean { None, True, False }

    public enum DocumentConnectionType { DocWord, DocVisio, TextPlain, TextRtf }

    public enum DocumentTypeCategory { Document, Text }

    public enum DuplicateEntryReportComparisonType { ConnectionType }

    public enum FavoriteView { Connection }

    public enum GroupConnectionType { Company, Server, Workstation, Device, Printer }

    public enum ItemTypeEnum
    {
        /// <summary>
        /// Credential is an alias of Credentials, and both have the value 5. Document is therefore
        /// 6 and Templates 11. As with ConnectionType, a switch can't name both aliases.
        /// </summary>
        All, Sessions, DataEntry, DataEntryWebLogon, Contact, Credentials, Credential = Credentials, Document, Group,
        SyncSession, VPN, SessionScriptTool, Templates
    }

    public enum JumpType { Off, Inherited }

    public enum OpenConnectionMode { Embedded }

    public enum OpenedMode { Embedded }

    public enum PrivateKeyType { None, File, Data, Keepass, Private, MyPersonalPrivateKeys }

    public enum ProxyMode { None, Advance, Tunnel }

    public enum ProxyTunnelType { Http, Socks4, Socks4A, Socks5 }

    public enum StartupFormState { Normal, Maximise, Minimize }

    public enum TelnetTerminalDnsLookupType { Auto, UseProxy, Manual }

    public enum TelnetTerminalProxyType { None, HTTP, Socks4, Socks5 }

    public enum TerminalAutoWrap { Auto, Enabled, Disabled }

    public enum TerminalBackspaceKeyMode { Inherited, Auto, ControlH, Delete }

    public enum TerminalColorMode { Default, CustomColor }

    public enum TerminalCopyMode { Plain }

    public enum TerminalCursorKeyMode { Normal, VT100, Application }

    /// <summary>
    /// None and UseFontEncoding come before the named character sets, so the default is None rather
    /// than UTF8.
    /// </summary>
    public enum TerminalEncoding
    {
        None, UseFontEncoding, UTF8, ISO8859_1, ISO8859_2, ISO8859_3, ISO8859_4, ISO8859_5, ISO8859_6, ISO8859_7, ISO8859_8,
        ISO8859_9, ISO8859_10, ISO8859_11, ISO8859_13, ISO8859_14, ISO8859_15, ISO8859_16, KOI8_U, KOI8_R, HP_ROMAN8,
        VSCII, DEC_MCS, CP1250, CP1251, CP1252, CP1253, CP1254, CP1255, CP1256, CP1257, CP1258, CP437, CP620, CP819, CP852, CP878
    }

    public enum TerminalFunctionKeysMode { None, Linux, VT100, VT100P, VT400, XTerm, XTermR6 }

    public enum TerminalHomeEndKeyMode { Auto, XWindow, RXVT }

    public enum TerminalKeypadMode { Auto, VT100, VT400 }

    public enum TerminalLocalEcho { None, Auto, Enabled, Disabled }

    public enum UserHasAccessMode { HttpIntegration }

    public enum VariableMode { Company }

    /// <summary>
    /// SystemDefault is member zero and so the value an unset field holds.
    /// </summary>
    public enum X11AuthenticationProtocol { SystemDefault, MITMagicCookie, SSHDefault, Custom }
}
