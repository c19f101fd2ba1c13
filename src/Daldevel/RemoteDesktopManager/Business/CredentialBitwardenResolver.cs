/*
 * Resolves Bitwarden credentials at connection time. It obtains the master password and
 * initializes the Bitwarden service, then takes user name and password either from an account the
 * user picks in a list or from the stored account ID. InjectDynamicValue writes in a value chosen
 * earlier through the descriptor's browse: it sets the account ID and turns the list prompt off,
 * so Execute goes straight to the lookup. HasPromptForCredentials reports whether Execute will
 * need user interaction, and any exception inside Execute is logged and shown and makes it return
 * false.
 */
using PasswordManagerAccess.Bitwarden;
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialBitwardenResolver : CredentialResolver
    {
        public CredentialBitwardenResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Password)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                if (this.CredentialResolveMode == CredentialResolveMode.NoResolution)
                    return false;

                var credentialConnection = credConnection.Credentials;

                string password = credentialConnection.BitwardenPassword;
                if (credentialConnection.BitwardenAlwaysPromptForPassword)
                {
                    // Prompting needs interaction, so it is allowed only in Password mode; any
                    // other mode returns false here instead of opening a dialog.
                    if (this.CredentialResolveMode != CredentialResolveMode.Password)
                        return false;

                    // Unlike the browse path, the typed password is not checked for empty here and
                    // goes straight to Initialize.
                    password = Kernel.UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge);
                }

                if (!Kernel.BitwardenService.Initialize(credentialConnection.BitwardenEmail, password, credentialConnection.BitwardenCustomUrl))
                {
                    Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
                    return false;
                }

                if (credentialConnection.BitwardenAlwaysPromptWithList)
                {
                    // The list picker follows the same rule as the password prompt and requires
                    // Password mode.
                    if (this.CredentialResolveMode != CredentialResolveMode.Password)
                        return false;

                    var result = Kernel.UIService.ShowSelectBitwardenEntry(credentialConnection.BitwardenEmail, password, credentialConnection.BitwardenCustomUrl);
                    if (result.Cancelled || result.SelectedAccount == null)
                        return false;

                    var account = result.SelectedAccount;
                    this.UserName = account.Username;
                    this.Password = account.Password;
                    return true;
                }
                else
                {
                    // Without a list, the first account whose Id equals the stored
                    // BitwardenAccountId is used; if no account matches, Execute returns false.
                    Account account = Kernel.BitwardenService.GetAccounts().FirstOrDefault(x => x.Id == credentialConnection.BitwardenAccountId);
                    if (account == null)
                        return false;

                    this.UserName = account.Username;
                    this.Password = account.Password;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged at debug level, and the user sees a generic message
                // pointing to the execution log.
                LogManager.LogDebug(ex);
                Kernel.UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return false;
            }
        }


        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value already set on the connection means the choice is made, so no prompt
            // is reported even when the prompt flags are on.
            if (!String.IsNullOrEmpty(connection.CredentialDynamicValue))
                return false;

            // The flags are read from the credentials object held by the base class, not from the
            // connection passed in.
            return credentialsConnection.BitwardenAlwaysPromptForPassword || credentialsConnection.BitwardenAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string strValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(strValue))
                return;

            // Beyond the empty check above, this also rejects values made only of whitespace, such
            // as a single space.
            if (string.IsNullOrWhiteSpace(strValue))
                return;

            credentialConnection.BitwardenAccountId = strValue;
            // Turning the list flag off makes Execute use the injected account ID instead of
            // showing the picker.
            credentialConnection.BitwardenAlwaysPromptWithList = false;
        }
    }
}
