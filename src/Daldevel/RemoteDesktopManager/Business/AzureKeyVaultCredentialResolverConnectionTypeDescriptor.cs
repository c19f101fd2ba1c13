/*
 * Describes the Azure Key Vault credential type: it reports the login category, creates the
 * resolver for saved credentials, and lets a user pick a vault secret whose identifier becomes the
 * connection's dynamic value. BrowseDynamicValue first expands variables in the credentials. It
 * then takes client ID, secret and vault URL either from the user's own account settings or from
 * the entry, shows the picker, and fetches the chosen secret to read its identifier. Browsing is
 * offered only when the entry is of this type and set to always prompt with a list.
 */
using Microsoft.Azure.KeyVault.Models;
using System;
using System.Threading.Tasks;
using Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureKeyVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public AzureKeyVaultCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_AzureKeyVault, CredentialResolverConnectionType.AzureKeyVault, SvgNames.AzureKeyVault)
        {

        }

        public override CredentialCategory Category => CredentialCategory.Login;

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Use VariableManager to resolve CredentialDynamicValue
            credentials = Managers.SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials));

            string clientId;
            string clientSecret;
            string url;


            if (credentials.Credentials.AzureKeyVaultUseMyAccountSettings)
            {
                // If any of the three account settings is empty, the settings dialog is shown and
                // a false return ends the browse as unsuccessful. Otherwise the values are read
                // again after the dialog without a second check.
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.AzureKeyVaultClientID) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.AzureKeyVaultClientSecret) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.AzureKeyVaultUrl))
                {
                    if (!Kernel.UIService.ShowAzureKeyVaultMyAccountSettings())
                        return new CredentialDynamicParameterBrowseResult(false);

                }

                clientId = Kernel.DataSourceService.UserSettings.AzureKeyVaultClientID;
                clientSecret = Kernel.DataSourceService.UserSettings.AzureKeyVaultClientSecret;
                url = Kernel.DataSourceService.UserSettings.AzureKeyVaultUrl;
            }
            else
            {
                clientId = credentials.Credentials.AzureKeyVaultClientID;
                clientSecret = credentials.Credentials.AzureKeyVaultClientSecret;
                url = credentials.Credentials.AzureKeyVaultURL;
            }

            // The picker receives the URL, client ID and secret, and returns the client it used,
            // which the secret fetch below reuses.
            var result = Kernel.UIService.ShowSelectAzureKeyVaultEntry(url, clientId, clientSecret);
            if (result.Canceled || result.SelectedItem == null)
                return new CredentialDynamicParameterBrowseResult(false);

            // Task.Run moves the async fetch to a thread pool thread, and .Result blocks the
            // calling thread until the fetch finishes.
            var retrieveResult = System.Threading.Tasks.Task.Run( async () => await AzureKeyVaultManager.RetrieveSecret(result.SelectedItem.Id, result.Client)).Result;

            // RetrieveSecret returns a pair of the secret bundle and an error text. A non-empty
            // error text is logged and shown, and the method returns the type's default value
            // instead of a constructed result.
            if (!string.IsNullOrEmpty(retrieveResult.Item2))
            {
                LogManager.LogError(retrieveResult.Item2);
                Kernel.UIService.ShowErrorMessage(retrieveResult.Item2);
                return default; 
            }

            SecretBundle entry = retrieveResult.Item1;

            // The stored value is the secret's base identifier and the description is its name;
            // the secret value itself is not placed in the browse result.
            return new CredentialDynamicParameterBrowseResult(true, entry.SecretIdentifier.BaseIdentifier, entry.SecretIdentifier.Name);


        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialAzureKeyVaultResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Both the type check and the always-prompt-with-list flag must hold; if either is
            // false, browsing is disabled.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.AzureKeyVault && connection.Credentials.AzureKeyVaultAlwaysPromptWithList;
        }
    }
}
