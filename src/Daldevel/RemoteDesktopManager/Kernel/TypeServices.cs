using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The session types: the SSH shell and the PuTTY session.
    /// </summary>
    public static class ConnectionTypeService
    {
        public static ConnectionTypeDescriptor[] Descriptors { get; } =
        {
            new NativeSshShellConnectionTypeDescriptor(),
            new PuttyConnectionTypeDescriptor()
        };
    }

    /// <summary>
    /// The contact types (none here).
    /// </summary>
    public static class ContactTypeService
    {
        public static BaseConnectionTypeDescriptor<int>[] Descriptors { get; } = new BaseConnectionTypeDescriptor<int>[0];
    }

    /// <summary>
    /// The synchronizer types (none here; the free edition hides them anyway).
    /// </summary>
    public static class SyncTypeService
    {
        public static BaseConnectionTypeDescriptor<int>[] Descriptors { get; } = new BaseConnectionTypeDescriptor<int>[0];
    }

    /// <summary>
    /// The VPN types (none here).
    /// </summary>
    public static class VPNService
    {
        public static VPNTypeDescriptor[] Descriptors { get; } = new VPNTypeDescriptor[0];

        public static bool IsExcludedType(VPNTypeDescriptor descriptor)
        {
            return false;
        }
    }

    /// <summary>
    /// What this client supports: the types its registries list.
    /// </summary>
    public static class SupportService
    {
        public static bool IsSupported(IConnectionTypeDescriptor descriptor)
        {
            return descriptor != null;
        }

        public static bool IsSubTypeSupported(string subTemplateID)
        {
            return !string.IsNullOrEmpty(subTemplateID);
        }

        public static bool IsAddSupport(IConnectionTypeDescriptor descriptor)
        {
            return descriptor != null;
        }
    }

    public static class TemplateService
    {
        /// <summary>
        /// A new data entry of the type, with the default settings (the local data source keeps no templates).
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(DataEntryConnectionType dataEntryConnectionType)
        {
            var connection = ConnectionService.CreateConnectionInstance(ConnectionType.DataEntry, false);
            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(dataEntryConnectionType, string.Empty));
            connection.DataEntry.WebEnableWebBrowserExtension = dataEntryConnectionType == DataEntryConnectionType.Web;
            connection.DataEntry.EnableWebBrowserExtension = dataEntryConnectionType == DataEntryConnectionType.Credentials;
            return connection;
        }
    }
}
