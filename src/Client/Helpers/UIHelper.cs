using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Helpers
{
    /// <summary>
    /// Credential lists of both vaults: the shared one comes from ConnectionService, the private
    /// one from PrivateConnectionService.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// The credential entries of the vault.
        /// </summary>
        public static Connection[] GetAvailableCredentials()
        {
            return ConnectionService.CredentialsAndCredentialDataEntries;
        }

        /// <summary>
        /// The credential entries of the private vault.
        /// </summary>
        public static Connection[] GetAvailablePersonalCredentials()
        {
            return PrivateConnectionService.CredentialsAndCredentialDataEntries;
        }
    }
}
