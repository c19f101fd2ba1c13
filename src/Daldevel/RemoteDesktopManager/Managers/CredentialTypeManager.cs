/*
 * Resolves the user name and password an entry gets from a credential entry. Find picks a
 * descriptor for a credential type and sub type, and Resolve asks that descriptor for a resolver
 * and runs it. PrepareCredentials and GetProcessedCredentials look the credential entry up by ID,
 * first among the shared entries and then among the private ones, before calling Resolve.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The credential types and how credentials are resolved.
    /// </summary>
    public static class CredentialTypeManager
    {
        /// <summary>
        /// The list holds a single API key descriptor, so Find can return only that descriptor or
        /// null.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor[] Descriptors { get; } =
        {
            new ApiKeyCredentialResolverConnectionTypeDescriptor()
        };

        public static CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType credentialType, string subType)
        {
            // A null sub type counts as empty on both sides. When no descriptor matches both type
            // and sub type, the first one of the same type is taken. For example, sub type "x"
            // checked against a descriptor with no sub type fails the first test but is returned
            // by the second.
            return Descriptors.FirstOrDefault(d => d.ConnectionType == credentialType && (d.SubType ?? string.Empty) == (subType ?? string.Empty))
                ?? Descriptors.FirstOrDefault(d => d.ConnectionType == credentialType);
        }

        /// <summary>
        /// The user name and password a credential entry gives to its owner; null when it gives none.
        /// </summary>
        public static CredentialModeInfo Resolve(Connection credential, Connection owner, CredentialRepositoryDestination destination, CredentialResolveMode mode)
        {
            if (credential == null || credential.ConnectionType != ConnectionType.Credential)
            {
                return null;
            }

            var resolver = Find(credential.Credentials.CredentialType, credential.Credentials.ConnectionSubType)?.CreateResolver(credential.Credentials);
            if (resolver == null)
            {
                return null;
            }

            // Only NoResolution is written into the resolver; for any other mode the resolver
            // keeps its own setting.
            if (mode == CredentialResolveMode.NoResolution)
            {
                resolver.CredentialResolveMode = mode;
            }

            // A failed run gives null. So do a missing or non-credential entry and a type with no
            // resolver, so callers read null as "no credentials".
            if (!resolver.Execute(credential, owner, destination))
            {
                return null;
            }

            // The credential entry's ID is kept as text alongside the resolved pair.
            return new CredentialModeInfo { UserName = resolver.UserName, Password = resolver.Password, CredentialConnectionID = credential.ID.ToString() };
        }

        /// <summary>
        /// Puts in the entry the user name and password of the credential entry it names.
        /// </summary>
        public static void PrepareCredentials(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination, Connection owner, CredentialResolveMode mode)
        {
            var credential = ConnectionService.FindConnection(credentialConnectionID) ?? PrivateConnectionService.FindConnection(credentialConnectionID);
            // With no owner given, the entry being filled is passed to the resolver as the owner;
            // when nothing resolves, the entry's HostUserName and HostPassword stay unchanged.
            var resolved = Resolve(credential, owner ?? connection, destination, mode);
            if (resolved != null)
            {
                connection.HostUserName = resolved.UserName;
                connection.HostPassword = resolved.Password;
            }
        }

        /// <summary>
        /// The credentials an entry gives to a web page: its own, or those of the credential entry it names.
        /// </summary>
        public static CredentialInfo GetProcessedCredentials(Connection connection, DataEntryConnectionType dataEntryConnectionType)
        {
            // A data entry names its credential entry in its own settings; other kinds use the
            // common field.
            var credentialID = connection.ConnectionType == ConnectionType.DataEntry ? connection.DataEntry.CredentialConnectionID : connection.CredentialConnectionID;
            var resolved = Resolve(ConnectionService.FindConnection(credentialID) ?? PrivateConnectionService.FindConnection(credentialID), connection, CredentialRepositoryDestination.Host, CredentialResolveMode.Password);
            if (resolved != null)
            {
                return new CredentialInfo { UserName = resolved.UserName, Password = resolved.Password };
            }

            // This is reached only when nothing resolved. A data entry whose requested type is not
            // Web falls to the default case and gives its host user name and password.
            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry when dataEntryConnectionType == DataEntryConnectionType.Web:
                    return new CredentialInfo { UserName = connection.DataEntry.WebUserName, Password = connection.DataEntry.WebPassword };
                case ConnectionType.ILO:
                    return new CredentialInfo { UserName = connection.ILO.UserName, Password = connection.ILO.Password };
                case ConnectionType.IDrac:
                    return new CredentialInfo { UserName = connection.IDrac.UserName, Password = connection.IDrac.Password };
                default:
                    return new CredentialInfo { UserName = connection.HostUserName, Password = connection.HostPassword };
            }
        }
    }
}
