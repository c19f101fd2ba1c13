/*
 * Resolves API-key credentials by copying the stored API ID into UserName and the API key into
 * Password, with no prompt or network call; it returns false only when the resolve mode is
 * NoResolution.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Define the credential mode and store/extract password.
    /// </summary>
    public class CredentialApiKeyResolver : CredentialResolver
    {
        public CredentialApiKeyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Password)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.NoResolution)
                return false;

            var credentialsConnection = credConnection.Credentials;

            UserName = credentialsConnection.APIID;
            this.Password = credentialsConnection.APIKey;
            return true;
        }
    }
}
