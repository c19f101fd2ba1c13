using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The macro/script/tool types (none here).
    /// </summary>
    public static class SessionToolTypeManager
    {
        /// <summary>
        /// Empty, not null, so callers can enumerate it without a check.
        /// </summary>
        public static BaseConnectionTypeDescriptor<int>[] Descriptors { get; } = new BaseConnectionTypeDescriptor<int>[0];
    }

    /// <summary>
    /// The web login templates of the data entries (none here).
    /// </summary>
    public static class DataEntryConnectionTypeManager
    {
        public static DataEntryTemplate[] Templates { get; } = new DataEntryTemplate[0];
    }

    public static class TemplateManager
    {
        /// <summary>
        /// The entry templates (the local data source keeps none).
        /// </summary>
        public static Connection[] Templates { get; } = new Connection[0];

        public static string GetTemplateName(Connection connection)
        {
            // An entry's template name is its own name.
            return connection.Name;
        }

        /// <summary>
        /// A credential entry made of the user's own credentials and private key (user settings).
        /// </summary>
        public static Connection CreateMyPersonalPrivateKey(bool isPrivate)
        {
            // A new credential entry on each call, filled from the current data source's user
            // settings.
            var connection = new Connection { ConnectionType = ConnectionType.Credential, IsPrivate = isPrivate };
            connection.Credentials = DataSourceManager.UserSettings.MyPersonalCredentials;
            return connection;
        }
    }

    public static class ConnectionTypeManager
    {
        /// <summary>
        /// This client records no sessions.
        /// </summary>
        public static bool SupportSessionRecording(ConnectionType connectionType, string connectionSubType)
        {
            // Always false, whatever the type.
            return false;
        }
    }

    public static class SessionRecordingManager
    {
        public static bool IsSupported(ConnectionDataSource dataSource)
        {
            // Always false, whatever the data source.
            return false;
        }
    }

    public static class SubConnectionManager
    {
        /// <summary>
        /// The local data source keeps the sub connections of its entries.
        /// </summary>
        public static bool IsSupported => true;
    }
}
