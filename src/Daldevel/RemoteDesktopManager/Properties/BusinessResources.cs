/*
 * Fixed English display names for credential resolver, document and folder types, given as
 * literals by expression-bodied properties with no culture lookup, so every call returns the same
 * text.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// Business strings (plain English text).
    /// </summary>
    public static class BusinessResources
    {
        public static string CredentialResolverConnectionType_ApiKey => "API Key";
        public static string CredentialResolverConnectionType_CyberArk => "CyberArk";
        /// <summary>
        /// The RTF document type and the plain text type differ only by the "(RTF)" suffix, which
        /// keeps the two apart in a list.
        /// </summary>
        public static string DocumentConnectionType_Text => "Text (RTF)";
        public static string DocumentConnectionType_TextPlain => "Text";
        public static string DocumentConnectionType_Visio => "Microsoft Visio";
        public static string GroupConnectionType_Company => "Company";
    }
}
