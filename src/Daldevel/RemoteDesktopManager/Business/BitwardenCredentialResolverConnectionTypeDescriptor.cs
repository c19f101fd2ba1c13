/*
 * Describes the Bitwarden credential type: it reports the login category, creates the resolver,
 * and lets the user pick a vault account whose ID is stored as the connection's dynamic value.
 * Browsing works on a variable-expanded copy of the credentials and obtains the master password
 * from the entry or from a prompt. It initializes the Bitwarden service with email, password and
 * optional custom URL, and only then opens the account picker. Browsing is offered only for
 * Bitwarden entries that always prompt with a list.
 */
using PasswordManagerAccess.Bitwarden;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BitwardenCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public BitwardenCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_Bitwarden, CredentialResolverConnectionType.Bitwarden, SvgNames.Bitwarden)
        {

        }

        public override CredentialCategory Category => CredentialCategory.Login;


        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Use VariableManager to resolve CredentialDynamicValue
            credentials = Managers.SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials));

            string password = credentials.Credentials.BitwardenPassword;
            // When prompting is on, the stored password is replaced by what the user types, and an
            // empty answer ends the browse with an unsuccessful result.
            if (credentials.Credentials.BitwardenAlwaysPromptForPassword)
            {
                password = Kernel.UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge);
                if (string.IsNullOrEmpty(password))
                    return new CredentialDynamicParameterBrowseResult(false, null, null);
            }

            // Initialize must succeed before the picker opens, and the picker receives the same
            // email, password and URL. A failure shows an error naming this credential type.
            if (!Kernel.BitwardenService.Initialize(credentials.Credentials.BitwardenEmail, password, credentials.Credentials.BitwardenCustomUrl))
            {
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
                return new CredentialDynamicParameterBrowseResult(false);
            }


            var result = Kernel.UIService.ShowSelectBitwardenEntry(credentials.Credentials.BitwardenEmail, password, credentials.Credentials.BitwardenCustomUrl);
            if (result.Cancelled || result.SelectedAccount == null)
                return new CredentialDynamicParameterBrowseResult(false);

            Account account = result.SelectedAccount;

            // The account ID becomes the dynamic value and the account name its description;
            // CredentialBitwardenResolver.InjectDynamicValue later writes that ID into
            // BitwardenAccountId.
            return new CredentialDynamicParameterBrowseResult(true, account.Id, account.Name);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialBitwardenResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.Bitwarden && connection.Credentials.BitwardenAlwaysPromptWithList;
        }
    }
}
