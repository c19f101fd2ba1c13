using System;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Windows
{
    /// <summary>
    /// A modal dialog built from a .ui file, above the window that is active.
    /// </summary>
    public class BaseModalDialog : Gtk.Dialog
    {
        public BaseModalDialog(IntPtr raw) : base(raw)
        {
            Modal = true;
            // Parents the dialog to the current modal window so it stays above that window.
            TransientFor = UIService.GetCurrentModalWindow();
        }
    }
}
