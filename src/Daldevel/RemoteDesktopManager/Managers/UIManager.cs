/*
 * A static facade over UIService that keeps no state of its own: the main form and view mode read
 * from and write straight through to UIService, and the modal window lookup, minimizing, the
 * password generator and the private key passphrase dialog each forward there.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UIManager
    {
        public static ILinuxMainForm FrmMain
        {
            get { return UIService.FrmMain; }
            set { UIService.FrmMain = value; }
        }

        public static ViewMode ViewMode
        {
            get { return UIService.ViewMode; }
            set { UIService.ViewMode = value; }
        }

        public static Window GetCurrentModalWindow() => UIService.GetCurrentModalWindow();

        public static void MinimizeApplication() => UIService.MinimizeApplication();

        public static string ShowPasswordGenerator(bool allowCopy, Business.Connection connection) => UIService.ShowPasswordGenerator(allowCopy, connection);

        public static string ShowPrivateKeyPassphrase() => UIService.ShowPrivateKeyPassphrase();
    }
}
