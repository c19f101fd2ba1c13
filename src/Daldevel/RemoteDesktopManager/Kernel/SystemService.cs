using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class SystemService
    {
        public static string AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static bool IsDevelopmentComputer => false;
    }
}
