/*
 * Describes the Keeper credential type: it reports the login category, creates
 * CredentialKeeperResolver, and lets the user pick a Keeper record whose Uid becomes the
 * connection's dynamic value. Browsing works on a variable-expanded copy of the credentials and
 * takes user name and password from the user's account settings or from the entry. On the entry
 * path, an always-prompt flag replaces the stored password with one the user types. The picker
 * receives those two values, and cancelling it or choosing nothing gives an unsuccessful result.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class KeeperCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public KeeperCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, CredentialResolverConnectionType.Keeper, SvgNames.Keeper)
        {

        }

        public override CredentialCategory Category => CredentialCategory.Login;

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Use VariableManager to resolve CredentialDynamicValue
            credentials = Managers.SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials));

            string username;
            string password;

            if (credentials.Credentials.KeeperUseMyAccountSettings)
            {
                // Only an empty user name opens the settings dialog, and a false return ends the
                // browse. Otherwise both values are read again after the dialog.
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.KeeperUsername))
                {
                    if (Kernel.UIService.ShowKeeperMyAccountSettings() == false)
                        return new CredentialDynamicParameterBrowseResult(false);
                }

                username = Kernel.DataSourceService.UserSettings.KeeperUsername;
                password = Kernel.DataSourceService.UserSettings.KeeperPassword;
            }
            else
            {
                username = credentials.Credentials.KeeperUsername;
                password = credentials.Credentials.KeeperPassword;

                // The password prompt applies only to entry-level settings, never to the account
                // settings branch.
                if (credentials.Credentials.KeeperAlwaysPromptForPassword)
                {
                    password = Kernel.UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise);
                    // An empty typed password ends the browse before the picker opens.
                    if (string.IsNullOrEmpty(password))
                        return new CredentialDynamicParameterBrowseResult(false);
                }
            }


            var result = Kernel.UIService.ShowSelectKeeperEntry(username, password);
            if (result.Canceled || result.SelectedEntry == null) 
                return new CredentialDynamicParameterBrowseResult(false);

            // The record's Uid is stored as the value and its Title as the description.
            return new CredentialDynamicParameterBrowseResult(true, result.SelectedEntry.Uid, result.SelectedEntry.Title);
        }


        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialKeeperResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Browsing is offered only for Keeper entries whose always-prompt-with-list flag is
            // set.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.Keeper && connection.Credentials.KeeperAlwaysPromptWithList;
        }
    }
}
