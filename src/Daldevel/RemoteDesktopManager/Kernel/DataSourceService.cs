using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class DataSourceService
    {
        /// <summary>
        /// Passes straight to DataSourceManager and caches nothing, so each read gets its current
        /// settings.
        /// </summary>
        public static DataSourceSettings DataSourceSettings => DataSourceManager.DataSourceSettings;

        public static UserSettings UserSettings => DataSourceManager.UserSettings;

        public static void SaveUserSettings() => DataSourceManager.SaveUserSettings();
    }
}
