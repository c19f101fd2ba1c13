using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Notifications; there is no tray here, so they are written to the log.
    /// </summary>
    public static class TrayNotifierService
    {
        public static void ShowStatusToolTip(string title, string text, IImage image)
        {
            LogManager.LogInfo(title + ": " + text);
        }
    }
}
