/*
 * Forwards each private vault query straight to PrivateConnectionService, with no state or checks
 * of its own; results, including nulls, come back unchanged.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PrivateConnectionManager
    {
        public static bool IsCurrent => PrivateConnectionService.IsCurrent;

        public static bool IsSupported => PrivateConnectionService.IsSupported;

        public static Connection FindConnection(string id) => PrivateConnectionService.FindConnection(id);

        public static Connection FindConnectionGroup(string groupName, bool allowNull) => PrivateConnectionService.FindConnectionGroup(groupName, allowNull);
    }
}
