using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// What the application is and where it keeps its settings.
    /// </summary>
    public static class ApplicationService
    {
        public static string ApplicationName => "Remote Desktop Manager";

        /// <summary>
        /// One descriptor, created with the class and shared by all callers.
        /// </summary>
        public static ApplicationDescriptor Descriptor { get; } = new ApplicationDescriptor();

        /// <summary>
        /// The settings folder (on Linux ~/.config/RemoteDesktopManager, or under $XDG_CONFIG_HOME).
        /// </summary>
        public static string SettingsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RemoteDesktopManager");
    }

    public class ApplicationDescriptor
    {
        /// <summary>
        /// The localhost port of the browser extension link (RDM_HTTP_LINKER_PORT overrides it).
        /// </summary>
        public int HttpBrowserLinkerPort => int.TryParse(Environment.GetEnvironmentVariable("RDM_HTTP_LINKER_PORT"), out var port) ? port : 19443;
    }
}
