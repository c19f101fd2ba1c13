/*
 * Declares how a login view sets its controls for a web-browser authentication mode.
 */
using Daldevel.RemoteDesktopManager;

namespace Client.Interfaces
{
    public interface IWebBrowserLoginMethod
    {
        void SetControlStates(WebBrowserAuthenticationMode mode);
    }
}
