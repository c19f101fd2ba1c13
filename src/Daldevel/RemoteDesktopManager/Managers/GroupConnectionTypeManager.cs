/*
 * Keeps one fixed array of group type descriptors, built once on first use; every read of
 * Descriptors returns that same array, in this order.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionTypeManager
    {
        public static GroupConnectionTypeDescriptor[] Descriptors { get; } =
        {
            new GroupCompanyConnectionTypeDescriptor(),
            new GroupDeviceConnectionTypeDescriptor(),
            new GroupPrinterConnectionTypeDescriptor(),
            new GroupServerConnectionTypeDescriptor(),
            new GroupWorkstationConnectionTypeDescriptor()
        };
    }
}
