using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The current data source and the user's settings.
    /// </summary>
    public static class DataSourceManager
    {
        private const string UserSettingsFileName = "UserSettings.xml";

        private static UserSettings userSettings;

        public static ConnectionDataSource DataSource { get; private set; }

        /// <summary>
        /// The current data source when it is the local one (this client has no other).
        /// </summary>
        public static XmlConnectionDataSource LocalDataSource => DataSource as XmlConnectionDataSource;

        public static DataSourceSettings DataSourceSettings => DataSource?.Settings;

        /// <summary>
        /// Loaded on first read. When loading gives null, fresh defaults are used and kept until
        /// Open resets them.
        /// </summary>
        public static UserSettings UserSettings => userSettings ?? (userSettings = FileService.LoadSettingsXml<UserSettings>(UserSettingsFileName) ?? new UserSettings());

        public static ConnectionDataSource GetCurrentDataSource()
        {
            return DataSource;
        }

        /// <summary>
        /// Opens the local data source of the settings folder (asking its master key when it needs one).
        /// </summary>
        public static bool Open()
        {
            var dataSource = new XmlConnectionDataSource();
            // Becomes current before opening, so it stays current even when Open returns false.
            DataSource = dataSource;
            // Cleared so the next read reloads the settings file.
            userSettings = null;
            return dataSource.Open();
        }

        public static void SaveUserSettings()
        {
            // Reading UserSettings here loads them first if needed, so a save before any read
            // writes back the file's content, or defaults.
            FileService.SaveSettingsXml(UserSettingsFileName, UserSettings);
        }
    }

    /// <summary>
    /// The user's own settings (UserSettings.xml).
    /// </summary>
    [Serializable]
    public class UserSettings
    {
        public string CyberArkUsername { get; set; } = string.Empty;

        public string CyberArkPassword { get; set; } = string.Empty;

        /// <summary>
        /// The user's own credentials ("my personal credentials").
        /// </summary>
        public CredentialsConnection MyPersonalCredentials { get; set; } = new CredentialsConnection();
    }
}
