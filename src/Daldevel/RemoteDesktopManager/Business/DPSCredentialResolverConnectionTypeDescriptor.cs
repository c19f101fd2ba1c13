/*
 * Describes the DPS credential type: it reports the login category, adds the search keywords
 * "dps", "dvls" and "rdms", and creates the resolver. It also lets the user pick an entry on a DPS
 * server, and that entry's ID becomes the connection's dynamic value. BrowseDynamicValue builds an
 * RDMS data source client from the entry's server, authentication switches and repository ID. It
 * fills in user name and password from the user's account settings or from the entry, then opens
 * the entry picker. Browsing is offered only for DPS entries set to always prompt with a list.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DPSCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DPSCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_DPS, CredentialResolverConnectionType.DPS, SvgNames.DPS)
        {

        }

        public override CredentialCategory Category => CredentialCategory.Login;

        public override string[] Keywords => new[] { "dps", "dvls", "rdms"};

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Unlike the Azure Key Vault, Bitwarden and Keeper browse methods, this one does no
            // variable substitution, so the fields are read as stored.
            var credentialsConnection = credentials.Credentials;

            var client = Kernel.RDMSService.CreateRDMSConnectionDataSource();

            client.Server = credentialsConnection.DPSServer;
            client.UseAzureADAuthentication = credentialsConnection.DPSUseAzureADAuthentication;
            client.UseWindowsAuthentication = credentialsConnection.DPSUseWindowsAuthentication;
            client.RepositoryID = credentialsConnection.DPSRepositoryID;
            client.CanShowOffline = false;

            string username;
            string password;

            // When the account settings lack a user name or password, the settings dialog is
            // shown. Declining it throws UserCancelConnectionException, which is raised outside
            // the try below and so reaches the caller.
            if (credentialsConnection.DPSUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DPSUsername) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DPSPassword))
                {
                    if (!Kernel.UIService.ShowDPSMyAccountSettings())
                        throw new UserCancelConnectionException();
                }

                username = Kernel.DataSourceService.UserSettings.DPSUsername;
                password = Kernel.DataSourceService.UserSettings.DPSPassword;
            }
            else
            {
                username = credentialsConnection.DPSUsername;
                password = credentialsConnection.DPSPassword;
            }

            client.UserName = username;
            client.Password = password;

            try
            {
                // The repository ID is read from the connection argument, not from the credentials
                // used to build the client. If it does not parse, TryParse leaves the default Guid
                // and the picker is still shown.
                Guid.TryParse(connection.Credentials.DPSRepositoryID, out var repositoryId);
                var result = Kernel.UIService.SelectDpsEntry(client, repositoryId);
                // A null result means the picker closed without a choice.
                if (result == null)
                    return new CredentialDynamicParameterBrowseResult(false);

                // Entry details are fetched with the selected ID before the result is built, and
                // an exception from that call goes to the catch below.
                var dpsEntryCredential = client.GetCredentialEntryDetails(result.Id);

                // Formatting with "{0}" turns the name and ID into strings, giving an empty string
                // for a null name.
                var entryName = string.Format("{0}", result.Name);
                var entryId = string.Format("{0}", result.Id);

                return new CredentialDynamicParameterBrowseResult(true, entryId, entryName);
            }
            catch (Exception ex)
            {
                // A user cancel raised by any of the wrapped calls, as detected by the error
                // service, ends quietly. Other errors are logged and shown with the exception
                // message below the server error text.
                if (Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
                    return new CredentialDynamicParameterBrowseResult(false, null, null);

                LogManager.LogDebug(ex);
                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + ex.Message);
                return new CredentialDynamicParameterBrowseResult(false, null, null);
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialDPSResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.DPS && connection.Credentials.DPSAlwaysPromptWithList;
        }
    }
}
