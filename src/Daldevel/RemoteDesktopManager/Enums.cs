namespace Daldevel.RemoteDesktopManager
{
    public enum ViewMode
    {
        Vault,
        MyVault,
        /// <summary>
        /// Private is another name for MyVault, and both are 1. Sessions is 2 and Favorites is 3.
        /// </summary>
        Private = MyVault,
        Sessions,
        Favorites
    }

    public enum WebBrowserAuthenticationMode
    {
    }
}
