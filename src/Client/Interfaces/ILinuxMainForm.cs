using Daldevel.RemoteDesktopManager.Forms;

namespace Client.Interfaces
{
    /// <summary>
    /// The GTK main window.
    /// </summary>
    public interface ILinuxMainForm : IMainForm
    {
        /// <summary>
        /// The GDK window behind the main GTK window.
        /// </summary>
        Gdk.Window GetMainWindow();
    }
}
