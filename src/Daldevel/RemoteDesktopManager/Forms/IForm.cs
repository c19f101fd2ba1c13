namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A view of the application shown in the main window (e.g. an embedded session tab).
    /// </summary>
    public interface IForm
    {
    }
}
