using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class EmbeddedViewService
    {
        /// <summary>
        /// Closing is left entirely to EmbeddedViewManager.
        /// </summary>
        public static void Close(IForm form) => EmbeddedViewManager.Close(form);
    }
}
