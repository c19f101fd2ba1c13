/*
 * Defines how a credential entry becomes a user name and password. A subclass is built with the
 * credential settings and a resolve mode, and Execute does the work for a given credential entry,
 * its owning entry and a destination. UserName and Password hold the result afterwards.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Resolves the user name and password of a credential entry.
    /// </summary>
    public abstract class CredentialResolver
    {
        protected CredentialResolver(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode)
        {
            CredentialsConnection = credentialsConnection;
            CredentialResolveMode = credentialResolveMode;
        }

        public CredentialsConnection CredentialsConnection { get; }

        /// <summary>
        /// Can be changed after construction, unlike CredentialsConnection.
        /// </summary>
        public CredentialResolveMode CredentialResolveMode { get; set; }

        public string UserName { get; protected set; }

        public string Password { get; protected set; }

        public abstract bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination);
    }
}
