/*
 * Resolves hub credentials. It connects to the hub server with the stored master key, looks up the
 * client and hub instance registered for the credential ID, and loads the vault. It then reads one
 * entry, either by its stored ID or through a picker when the list prompt is on. The entry's
 * security rights set CanViewPassword and CanUsePassword, and its user name, domain and password
 * fill the resolver. Most failures end in UserCancelConnectionException rather than a false
 * return; only NoResolution mode and a cancelled picker return false.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Linq;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialDaldevelHubResolver : CredentialResolver
    {
        /// <summary>
        /// These tokens are looked for in the entry's SecurityRight to grant password use and
        /// password viewing.
        /// </summary>
        private const string USE_PASSWORD_PERMISSION = "!UsePwd";
        private const string VIEW_PASSWORD_PERMISSION = "!ViewPwd";

        public CredentialDaldevelHubResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Password)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.NoResolution)
                return false;

            var credentialConnection = credConnection.Credentials;

            var serverUrl = credentialConnection.DaldevelHubServer;
            var masterKey = credentialConnection.DaldevelHubMasterKey;

            try
            {
                // The credential ID, converted to a Guid, is used both to connect and to fetch the
                // registered web client; a false return from ConnectToHub is treated as a user
                // cancel.
                var rdmoId = credentialConnection.DaldevelHubCredentialID.ToGuid();
                if (!Kernel.DaldevelHubService.ConnectToHub(serverUrl, masterKey, rdmoId))
                    throw new UserCancelConnectionException();

                var daldevelHubClient = RDMOWebApiClientRegistry.Get(rdmoId);
                // The instance is keyed by server URL and the client's email, so the client has to
                // be registered by the connection step above before this lookup.
                var instance = HubInstanceRegistry.Get(serverUrl, daldevelHubClient.Email);

                // The vault is loaded even when the entry is read directly by ID, but only the
                // list path checks it for null.
                var vault = Kernel.DaldevelHubCredentialService.GetVault(instance, System.Guid.Parse(credentialConnection.DaldevelHubVaultID));

                Daldevel.Hub.Interoperability.Entities.Entries.HubEntry entry;
                if (!credentialConnection.DaldevelHubAlwaysPromptWithList)
                {
                    // Guid.Parse throws FormatException on an empty or malformed entry ID, and the
                    // catch below turns that into an error message and a cancel.
                    entry = Kernel.DaldevelHubService.GetEntry(instance, System.Guid.Parse(credentialConnection.DaldevelHubEntryID));
                }
                else
                {
                    if (vault == null)
                        throw new UserCancelConnectionException();

                    var result = Kernel.UIService.ShowSelectDaldevelHubEntry(vault, instance);
                    if (result.Canceled || (result.SelectedEntry == null))
                        return false;

                    entry = Kernel.DaldevelHubService.GetEntry(instance, result.SelectedEntry.ID);
                }

                // Either path can yield no entry; in that case the user is told to check the logs
                // and the connection is cancelled.
                if (entry == null)
                {
                    Kernel.UIService.ShowMessage(MsgResources.UnableToRetrieveCredentialsPleaseCheckTheApplicationLogsForMoreInformation);
                    throw new UserCancelConnectionException();
                }

                // Each flag is true only when the entry's rights contain the matching token, while
                // CanUseInsecure is cleared in every case.
                this.CanViewPassword = entry.SecurityRight.Contains(VIEW_PASSWORD_PERMISSION);
                this.CanUsePassword = entry.SecurityRight.Contains(USE_PASSWORD_PERMISSION);
                this.CanUseInsecure = false;

                this.UserName = entry.Credential.Username;
                this.Domain = entry.Credential.Domain;
                this.Password = entry.Credential.Password;
            }
            catch (Exception ex) when (!(ex is UserCancelConnectionException))
            {
                LogManager.LogDebug(ex);
                Kernel.UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                throw new UserCancelConnectionException();
            }

            return true;
        }


        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value already on the connection means the entry is chosen, so no prompt is
            // reported.
            if (!String.IsNullOrEmpty(connection.CredentialDynamicValue))
                return false;

            return credentialsConnection.DaldevelHubAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string strValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(strValue))
                return;

            credentialConnection.DaldevelHubEntryID = strValue;
            // Clearing the flag makes Execute read the injected entry ID directly instead of
            // showing the picker.
            credentialConnection.DaldevelHubAlwaysPromptWithList = false;
        }
    }
}
