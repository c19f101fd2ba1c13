using System;

namespace Client.Windows
{
    /// <summary>
    /// A top level window built from a .ui file.
    /// </summary>
    public class BaseWindow : Gtk.Window
    {
        /// <summary>
        /// Takes the native handle of a window that a builder has already created.
        /// </summary>
        public BaseWindow(IntPtr raw) : base(raw)
        {
        }
    }
}
