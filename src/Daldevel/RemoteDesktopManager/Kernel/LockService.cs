namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Locks the application: the main window shows the locked screen and the browser extension gets no data.
    /// </summary>
    public static class LockService
    {
        public static bool IsLocked { get; private set; }

        public static void Lock()
        {
            IsLocked = true;
            UIService.FrmMain?.Lock();
            UIService.FrmMain?.SetControlStates();
        }

        public static void Unlock()
        {
            if (UIService.FrmMain == null || UIService.FrmMain.Unlock())
            {
                IsLocked = false;
                UIService.FrmMain?.SetControlStates();
            }
        }
    }
}
