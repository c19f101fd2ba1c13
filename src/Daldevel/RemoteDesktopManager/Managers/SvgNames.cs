/*
 * Names the vector images as compile-time constants, so their values are copied into the code that
 * uses them and each value must stay unique.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Names of the vector images of the entry types.
    /// </summary>
    public static class SvgNames
    {
        public const string ApiKey = "ApiKey";
        public const string Company = "Company";
        public const string CopyApiKey = "CopyApiKey";
        public const string Device = "Device";
        public const string Printer = "Printer";
        public const string Server = "Server";
        public const string Terminal = "Terminal";
        public const string Text = "Text";
        public const string Visio = "Visio";
        public const string Word = "Word";
        public const string Workstation = "Workstation";
    }
}
