using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class RegistrationService
    {
        public static bool IsReady => RegistrationManager.IsReady;

        public static bool IsFreeEdition => RegistrationManager.IsFreeEdition;
    }
}
