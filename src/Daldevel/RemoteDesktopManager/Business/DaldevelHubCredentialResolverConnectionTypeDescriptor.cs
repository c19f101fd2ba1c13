/*
 * Describes the hub credential type: it reports the login category, adds the keyword "hub", and
 * creates CredentialDaldevelHubResolver. It also lets the user browse a hub vault and pick an
 * entry whose ID becomes the connection's dynamic value. Browsing connects with the stored server
 * and master key, finds the hub instance through the registered web client, loads the configured
 * vault and shows the entry picker. Any exception is logged and turns into an unsuccessful result,
 * with no message to the user.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DaldevelHubCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DaldevelHubCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_Hub, CredentialResolverConnectionType.Hub, SvgNames.Hub)
        {

        }

        public override CredentialCategory Category => CredentialCategory.Login;

        public override string[] Keywords => new[] { "hub" };

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var credentialsConnection = credentials.Credentials;

            try
            {
                var serverUrl = credentialsConnection.DaldevelHubServer;
                var masterKey = credentialsConnection.DaldevelHubMasterKey;

                // A false return from ConnectToHub ends the browse as unsuccessful without raising
                // an exception.
                if (!Kernel.DaldevelHubService.ConnectToHub(serverUrl, masterKey, credentials.ID))
                    return new CredentialDynamicParameterBrowseResult(false);

                var daldevelHubClient = RDMOWebApiClientRegistry.Get(connection.ID);
                var instance = HubInstanceRegistry.Get(serverUrl, daldevelHubClient.Email);

                // Guid.Parse throws on a missing or malformed vault ID, and the catch below turns
                // that into an unsuccessful result.
                var vault = instance.GetVault(System.Guid.Parse(credentialsConnection.DaldevelHubVaultID)).Data;

                if (vault == null)
                    return new CredentialDynamicParameterBrowseResult(false);

                var result = Kernel.UIService.ShowSelectDaldevelHubEntry(vault, instance);
                if (result.Canceled || (result.SelectedEntry == null))
                    return new CredentialDynamicParameterBrowseResult(false);

                var entry = result.SelectedEntry;

                // Values are formatted with "{0}", so a null name becomes an empty description.
                var entryName = string.Format("{0}", entry.Name);
                var entryId = string.Format("{0}", entry.ID);

                return new CredentialDynamicParameterBrowseResult(true, entryId, entryName);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
                return new CredentialDynamicParameterBrowseResult(false);
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialDaldevelHubResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Both the type check and the list-prompt flag must hold for browsing to be offered.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.Hub && connection.Credentials.DaldevelHubAlwaysPromptWithList;
        }
    }
}
