/*
 * Fixed English texts for the user interface, given by expression-bodied properties as literals
 * with no culture lookup, so every call returns the same string. Members fall into groups by
 * prefix, and some groups hold the same words under different names, so changing one text leaves
 * its look-alikes unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// User interface strings (plain English text).
    /// </summary>
    public static class UIResources
    {
        /// <summary>
        /// gbGeneral and lblGeneral both read "General"; they are separate members and can be
        /// changed independently.
        /// </summary>
        public static string gbAdvanced => "Advanced";
        public static string gbCustomFields => "Custom fields";
        public static string gbDescription => "Description";
        public static string gbGateway => "Gateway";
        public static string gbGeneral => "General";
        public static string gbHomePage => "Home page";
        public static string gbLogs => "Logs";
        public static string gbPasswordManagement => "Password management";
        public static string gbPermissions => "Permissions";
        public static string gbPostLoginCommands => "Post login commands";
        public static string gbPrivateKey => "Private key";
        public static string gbProxy => "Proxy";
        public static string gbSecuritySettings => "Security settings";
        public static string gbSessionList => "Session List";
        public static string gbSessionRecording => "Session recording";
        public static string gbSettings => "Settings";
        public static string gbSubConnections => "Sub connections";
        public static string gbTerminal => "Terminal";
        public static string gbUserInterface => "User interface";
        public static string gbWakeOnLAN => "Wake On LAN";
        public static string gbX11Forwarding => "X11 Forwarding";
        public static string lblAll => "All";
        public static string lblApiID => "API ID";
        /// <summary>
        /// Same text as BusinessResources.CredentialResolverConnectionType_ApiKey, but not shared
        /// with it.
        /// </summary>
        public static string lblApiKey => "API Key";
        public static string lblCancel => "Cancel";
        public static string lblContact => "Contact";
        public static string lblCredentials => "Credentials";
        public static string lblCredentialsViewedComment => "Credentials viewed comment";
        public static string lblDocument => "Document";
        public static string lblFavorites => "Favorites";
        public static string lblFavoritesOnly => "Favorites only";
        /// <summary>
        /// The parentheses are part of the text, so callers show it as is without wrapping it
        /// again.
        /// </summary>
        public static string lblFilteredWithParenthesis => "(Filtered)";
        /// <summary>
        /// lblFolder reads "Folder" while lblGroup reads "Group"; choosing one or the other changes
        /// the word the user sees.
        /// </summary>
        public static string lblFolder => "Folder";
        public static string lblGeneral => "General";
        public static string lblGroup => "Group";
        public static string lblInformation => "Information";
        public static string lblInherited => "Inherited";
        public static string lblLocked => "Locked";
        public static string lblMacroScriptTool => "Macro/Script/Tool";
        public static string lblMiscellaneous => "Miscellaneous";
        public static string lblNoEnterpriseLicenseFound => "No enterprise licence found";
        public static string lblNotConnected => "Not connected";
        public static string lblOff => "Off";
        public static string lblOpen => "Open";
        public static string lblSession => "Session";
        public static string lblSessions => "Sessions";
        public static string lblSynchronizer => "Synchronizer";
        public static string lblTemplate => "Template";
        public static string lblUrl => "URL";
        public static string lblVPN => "VPN";
        public static string lblWeb => "Web";
        /// <summary>
        /// The menu text adds the verb "Copy" in front of the same words as lblApiKey.
        /// </summary>
        public static string mnuClipboardApiKey => "Copy API Key";
        /// <summary>
        /// The shown text, "My vault", does not repeat the member name, so a search for the visible
        /// words will not find this member.
        /// </summary>
        public static string mnuPrivateVault => "My vault";
    }
}
