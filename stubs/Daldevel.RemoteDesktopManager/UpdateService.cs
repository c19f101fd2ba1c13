// Stand-in: the maker's update server cannot be had. The check the options ask for at startup reports that
// no update is available (in the log).
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class UpdateService
    {
        public static Task<bool> CheckForUpdateAsync(bool silent, bool isStartup)
        {
            LogManager.LogInfo("Update check: no update available");
            return Task.FromResult(false);
        }
    }
}
