using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The data entry types, and the trace of what is done with a data entry's credentials.
    /// </summary>
    public static class DataEntryConnectionTypeService
    {
        /// <summary>
        /// Empty, so there are no data entry types and enumerating them yields nothing.
        /// </summary>
        public static BaseConnectionTypeDescriptor<DataEntryConnectionType>[] Descriptors { get; } = new BaseConnectionTypeDescriptor<DataEntryConnectionType>[0];

        public static void TouchCopyCustomData(Connection connection, string dataName)
        {
            // Only the name of the data is logged, never its value.
            LogManager.LogInfo($"{dataName} of {connection.Name} [{connection.ID}] copied to the clipboard");
        }

        public static void SuppliedLoginCredentials(Connection connection, string comment)
        {
            // The comment is added after ": " only when it is not empty.
            LogManager.LogInfo($"Credentials of {connection.Name} [{connection.ID}] supplied to the browser extension" + (string.IsNullOrEmpty(comment) ? string.Empty : ": " + comment));
        }

        public static void TouchLoginCredentials(Connection connection, string comment)
        {
            LogManager.LogInfo($"Credentials of {connection.Name} [{connection.ID}] used to log in" + (string.IsNullOrEmpty(comment) ? string.Empty : ": " + comment));
        }
    }
}
