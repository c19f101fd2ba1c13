/*
 * Reads secrets from a Secret Server web service that signs in with a token, and serves them
 * through ISecretServerAdapter. The constructor signs in. If the URL names the Windows-auth
 * service or is malformed, it skips this and leaves the reader disconnected. Otherwise it asks
 * PasswordSecretServerResolver for a credential up to three times and passes each one to GetToken.
 * Only a credential that signs in is stored back with the resolver. The service proxy and the
 * token are shared by every lookup method. Each lookup parses the secret id as an integer and
 * calls GetSecret or SearchSecrets with the token string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.SSWebService82.SSWebService82;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SecretServerWebReader82 : ISecretServerAdapter
    {
        /// <summary>
        /// Stays null when the URL targets the Windows-auth service or is not well formed, and
        /// every public method treats a null service as having nothing to return.
        /// </summary>
        private readonly SSWebService service;
        private readonly CredentialsConnection credentialConnection;


        /// <summary>
        /// Set only by GetToken. A null token, or one whose Errors array is not empty, means the
        /// reader is not signed in; otherwise its Token string goes with each web call.
        /// </summary>
        private AuthenticateResult token;

        public SecretServerWebReader82(CredentialsConnection credentialConnection)
        {
            this.credentialConnection = credentialConnection;

            // ToLower makes this check case-insensitive. A URL containing this marker belongs to
            // the Windows-auth reader, so this reader creates no proxy and stays disconnected
            // without logging anything.
            if (credentialConnection.SecretServerWebUrl?.ToLower().Contains("sswinauthwebservice") == true)
            {
                this.token = null;
            }
            else if (string.IsNullOrEmpty(credentialConnection.SecretServerWebUrl) || !Uri.IsWellFormedUriString(credentialConnection.SecretServerWebUrl, UriKind.RelativeOrAbsolute))
            {
                this.token = null;
                LogManager.LogInfo("SecretServerWebReader - invalid url format");
            }
            else
            {
                service = new SSWebService();
                service.Url = credentialConnection.SecretServerWebUrl;

                // Counts the credentials actually tried. The loop ends after three GetToken calls,
                // on the first success, or as soon as the resolver yields no credential.
                int i = 0;
                SecretServerResult result = SecretServerResult.Error;
                token = null;

                while (i < 3)
                {
                    SecretServerCredential secretServerCredential = null;

                    try
                    {
                        // If the resolver throws, the error is logged and shown, the credential
                        // stays null, and the check below ends the constructor.
                        secretServerCredential = PasswordSecretServerResolver.GetCredential(credentialConnection);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentError(ex);
                        UIService.ShowMessage(ex.Message);
                    }

                    // With no credential the constructor returns with token still null, so the
                    // three-attempts log line is not written in this case.
                    if (secretServerCredential == null)
                        return;

                    i++;
                    result = this.GetToken(secretServerCredential);

                    switch (result)
                    {
                        case SecretServerResult.Success:
                            // Removing before adding replaces any stored entry with the credential
                            // that just worked. GetToken has already attached the fresh
                            // AuthenticateResult to that credential, so later runs can reuse the
                            // token.
                            PasswordSecretServerResolver.RemoveDatabase(credentialConnection);
                            PasswordSecretServerResolver.AddDatabase(credentialConnection, secretServerCredential);
                            return;
                        case SecretServerResult.AccessDenied:
                            UIService.ShowErrorMessage(MsgResources.AccessDenied);
                            break;
                        case SecretServerResult.InvalidCredentials:
                            UIService.ShowErrorMessage(MsgResources.LoginFailed);
                            break;
                        case SecretServerResult.InvalidServerUrl:
                            UIService.ShowErrorMessage(MsgResources.TheServerUrlIsInvalid);
                            break;
                        case SecretServerResult.Error:
                            UIService.ShowErrorMessage(MsgResources.UnknownError);
                            break;
                        case SecretServerResult.VerificationCodeError:
                            UIService.ShowErrorMessage(MsgResources.VerificationCodeFailed);
                            break;
                        case SecretServerResult.VerificationCodeRequired:
                            UIService.ShowErrorMessage(MsgResources.VerificationCodeNeeded);
                            break;
                        // A cancelled sign-in shows no message but still uses up one of the three
                        // attempts.
                        case SecretServerResult.AuthenticationCanceled:
                            break;
                    }

                    // After any failed attempt the stored credential is dropped, so the next
                    // GetCredential call does not hand back the same rejected entry.
                    PasswordSecretServerResolver.RemoveDatabase(credentialConnection);
                }

                LogManager.LogInfo("SecretServerWebReader - three invalid attempts, exiting");
            }
        }
        /// <summary>
        /// True only after a successful GetToken. A token that carries any error string counts as
        /// disconnected.
        /// </summary>
        public bool IsConnected => token != null && token.Errors.Length == 0;
        public void Close()
        {
            this.Dispose(true);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Returns null when there is no proxy, no valid token or a non-numeric id. Returns an
        /// empty result when the server sends back no secret. Otherwise it fills username, domain,
        /// password, private-key passphrase and private key in a single pass over the secret's
        /// items.
        /// </summary>
        public SecretServerGetCredentialsResult GetCredentials(string secretId)
        {
            if (service == null)
                return null;
            if (token == null || token.Errors.Length != 0)
                return null;

            if (!int.TryParse(secretId, out var secretIdInt))
                return null;

            var getSecretResult = service.GetSecret(token.Token, secretIdInt);

            SecretServerGetCredentialsResult result = new SecretServerGetCredentialsResult();

            if (getSecretResult.Secret == null)
                return result;

            bool foundUsername = false;
            bool foundDomain = false;
            bool foundPassword = false;

            foreach (var item in getSecretResult.Secret.Items)
            {
                // An item whose name matches the configured username field (current culture,
                // ignoring case) wins and locks the value. Until that happens, any item named
                // USERNAME or starting with USER LOGON sets the value, and a later one overwrites
                // an earlier one. Example: items Username=a and Login=b, with Login configured,
                // give b whatever their order.
                if (!foundUsername && string.Equals(item.FieldName, credentialConnection.SecretServerUsernameField, StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Username = item.Value;
                    foundUsername = true;
                }
                else if (!foundUsername)
                {
                    if (item.FieldName.ToUpper() == "USERNAME" || item.FieldName.ToUpper().StartsWith("USER LOGON"))
                        result.Username = item.Value;
                }

                // Uses the same rule as the username: the configured domain field wins, and until
                // it is seen, items named DOMAIN or MACHINE fill the value in turn.
                if (!foundDomain && string.Equals(item.FieldName, credentialConnection.SecretServerDomainField, StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Domain = item.Value;
                    foundDomain = true;
                }
                else if (!foundDomain)
                {
                    if (item.FieldName.ToUpper() == "DOMAIN" || item.FieldName.ToUpper() == "MACHINE")
                        result.Domain = item.Value;
                }

                if (item.IsPassword)
                {
                    // A password item named PRIVATE KEY PASSPHRASE always goes to
                    // PrivateKeyPassword and is never taken as the main password.
                    if (item.FieldName.ToUpper() == "PRIVATE KEY PASSPHRASE")
                    {
                        result.PrivateKeyPassword = item.Value;
                    }
                    else if (!foundPassword)
                    {
                        // When no password field is configured, the first other password item is
                        // taken. When one is configured, only the item whose name matches it,
                        // ignoring case, is taken.
                        if (string.IsNullOrEmpty(credentialConnection.SecretServerPasswordField) || (item.FieldName.ToUpper() == credentialConnection.SecretServerPasswordField.ToUpper()))
                        {
                            result.Password = item.Value;
                            foundPassword = true;
                        }
                    }
                }

                // A file item named PRIVATE KEY is downloaded by its item id and turned into text
                // with StringUtils.FromBytes. An item without an id is skipped.
                if (item.FieldName.ToUpper() == "PRIVATE KEY" && item.IsFile)
                {
                    if (item.Id.HasValue)
                    {
                        FileDownloadResult fileResult = service.DownloadFileAttachmentByItemId(token.Token, secretIdInt, item.Id.Value);
                        if (fileResult != null)
                        {
                            result.PrivateKey = StringUtils.FromBytes(fileResult.FileAttachment);
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the first item named DOMAIN or MACHINE and ignores the configured domain field
        /// that GetCredentials honours. Every failure case gives an empty string.
        /// </summary>
        public string GetDomain(string secretId)
        {
            if (service == null)
                return string.Empty;
            if (token == null || token.Errors.Length != 0)
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var getSecretResult = service.GetSecret(token.Token, secretIdInt);

            if (getSecretResult.Secret == null)
                return string.Empty;

            foreach (SecretItem item in getSecretResult.Secret.Items)
            {
                if (item.FieldName.ToUpper() == "DOMAIN" || item.FieldName.ToUpper() == "MACHINE")
                    return item.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists every secret the token can see, each tagged with a path-like folder name. The
        /// method returns an empty array when not connected or when the search returns no
        /// summaries.
        /// </summary>
        public SecretServerEntry[] GetEntries()
        {
            List<SecretServerEntry> retValue = new List<SecretServerEntry>();

            if (!IsConnected)
                return retValue.ToArray();

            if (service == null)
                return retValue.ToArray();

            // An empty search text asks for every folder. If the search reports errors, the first
            // one is logged and shown, but any folders it returned are still used.
            var folders = service.SearchFolders(token.Token, string.Empty);

            if (folders.Errors.Length != 0)
            {
                LogManager.LogSilentError(folders.Errors[0], true);
                // Turns the literal two-character backslash-n sequences in the server text into
                // real line breaks before showing it.
                UIService.ShowErrorMessage(folders.Errors[0].Replace("\\n", Environment.NewLine));
            }
            Dictionary<int, Folder> folderDictionnary = new Dictionary<int, Folder>();

            if (folders.Folders != null)
            {
                foreach (var folder in folders.Folders)
                {
                    // Dictionary.Add throws if two folders share an Id.
                    folderDictionnary.Add(folder.Id, folder);
                }

                // Rewrites each folder's Name in place into a path by walking up its parents until
                // the parent id is -1 or is not among the returned folders. A parent may already
                // have been rewritten, so only the last segment of its name is prepended. Example:
                // A(1, parent -1), B(2, parent 1) and C(3, parent 2), processed in that order,
                // give B = A\B. For C, the last segment of B is prepended first, then A, giving
                // A\B\C.
                foreach (var folder in folders.Folders)
                {
                    int parentFolderId = folder.ParentFolderId;

                    while (parentFolderId > -1)
                    {
                        if (folderDictionnary.ContainsKey(parentFolderId))
                        {
                            var parentFolder = folderDictionnary[parentFolderId];
                            var parentFolderName = parentFolder.Name.Split(Path.DirectorySeparatorChar);

                            if (!parentFolderName.Any())
                                break;

                            folder.Name = parentFolderName[(parentFolderName.Count() - 1)] + Path.DirectorySeparatorChar + folder.Name;
                            parentFolderId = parentFolder.ParentFolderId;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // Errors here are handled the same way as for folders: the first one is logged and
            // shown, and the listing still goes ahead.
            var secrets = service.SearchSecrets(token.Token, string.Empty);

            if (secrets.Errors.Length != 0)
            {
                LogManager.LogSilentError(secrets.Errors[0], true);
                UIService.ShowErrorMessage(secrets.Errors[0].Replace("\\n", Environment.NewLine));
            }
            if (secrets.SecretSummaries == null)
                return retValue.ToArray();

            foreach (var secret in secrets.SecretSummaries)
            {
                string folderName = string.Empty;
                // A secret whose folder is not among the returned folders gets an empty folder
                // name.
                if (folderDictionnary.ContainsKey(secret.FolderId))
                    folderName = folderDictionnary[secret.FolderId].Name;

                retValue.Add(new SecretServerEntry(secret.SecretId, secret.FolderId, secret.SecretName, secret.SecretTypeId, secret.SecretTypeName, folderName));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Searches all secrets and returns the id of the first exact name match, ignoring case. If
        /// there is none, it returns the first name that contains the query. If nothing matches, it
        /// returns null. The id is formatted in invariant culture.
        /// </summary>
        public string GetIDByName(string secretName)
        {
            if (token == null || token.Errors.Length != 0)
                return null;

            if (service == null)
                return null;

            var secrets = service.SearchSecrets(token.Token, string.Empty);

            if (secrets.SecretSummaries == null)
                return null;

            foreach (var secret in secrets.SecretSummaries)
            {
                // Example: with names Web and Web Prod, the query web prod returns the second by
                // exact match, while the query prod returns Web Prod by substring in the second
                // loop.
                if (secret.SecretName.ToUpper() == secretName.ToUpper())
                    return secret.SecretId.ToString(CultureInfo.InvariantCulture);
            }

            foreach (var secret in secrets.SecretSummaries)
            {
                if (secret.SecretName.ToUpper().Contains(secretName.ToUpper()))
                    return secret.SecretId.ToString(CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Fetches the full secret list and scans it for the id. It returns an empty string for a
        /// bad id or when no summary matches.
        /// </summary>
        public string GetName(string secretId)
        {
            if (service == null)
                return string.Empty;
            if (token == null || token.Errors.Length != 0)
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var secrets = service.SearchSecrets(token.Token, string.Empty);

            if (secrets.SecretSummaries == null)
                return string.Empty;

            foreach (var secret in secrets.SecretSummaries)
            {
                if (secret.SecretId == secretIdInt)
                    return secret.SecretName;
            }

            return string.Empty;
        }


        /// <summary>
        /// Returns the first item flagged as a password. Unlike GetCredentials, it ignores the
        /// configured password field and the passphrase rule.
        /// </summary>
        public string GetPassword(string secretId)
        {
            if (service == null)
                return string.Empty;
            if (token == null || token.Errors.Length != 0)
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var getSecretResult = service.GetSecret(token.Token, secretIdInt);

            if (getSecretResult.Secret == null)
                return string.Empty;

            foreach (SecretItem item in getSecretResult.Secret.Items)
            {
                if (item.IsPassword)
                    return item.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the secret type name from the summary list. Like GetName, it needs a full
        /// SearchSecrets call for each lookup.
        /// </summary>
        public string GetTemplate(string secretId)
        {
            if (service == null)
                return string.Empty;
            if (token == null || token.Errors.Length != 0)
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var secrets = service.SearchSecrets(token.Token, string.Empty);

            if (secrets.SecretSummaries == null)
                return string.Empty;

            foreach (var secret in secrets.SecretSummaries)
            {
                if (secret.SecretId == secretIdInt)
                    return secret.SecretTypeName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses only the built-in USERNAME and USER LOGON names, not the configured username field,
        /// and returns the first match.
        /// </summary>
        public string GetUserName(string secretId)
        {
            if (service == null)
                return string.Empty;
            if (token == null || token.Errors.Length != 0)
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var getSecretResult = service.GetSecret(token.Token, secretIdInt);

            if (getSecretResult.Secret == null)
                return string.Empty;

            foreach (SecretItem item in getSecretResult.Secret.Items)
            {
                if (item.FieldName.ToUpper() == "USERNAME" || item.FieldName.ToUpper().StartsWith("USER LOGON"))
                    return item.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks the id against the full summary list. A non-numeric id, a missing proxy or an
        /// invalid token gives false.
        /// </summary>
        public bool IsSecretIdExists(string secretId)
        {
            if (service == null)
                return false;

            if (token == null || token.Errors.Length != 0)
                return false;

            if (!int.TryParse(secretId, out var secretIdInt))
                return false;

            var secrets = service.SearchSecrets(token.Token, string.Empty);

            if (secrets.SecretSummaries == null)
                return false;

            foreach (var secret in secrets.SecretSummaries)
            {
                if (secret.SecretId == secretIdInt)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Disposes the proxy when one exists. The token field is left as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            service?.Dispose();
        }

        /// <summary>
        /// Reuses the token already stored on the credential if the server confirms it with
        /// GetTokenIsValid. Otherwise it signs in with the credential's name, password,
        /// organization and domain. Either way the token field is set. On a fresh success the new
        /// result is also stored on the credential for later reuse.
        /// </summary>
        private SecretServerResult GetToken(SecretServerCredential secretServerCredential)
        {
            try
            {
                if (service == null)
                    return SecretServerResult.Error;

                if (secretServerCredential.AuthenticateResult != null && secretServerCredential.AuthenticateResult.Errors.Length == 0
                   && service.GetTokenIsValid(secretServerCredential.AuthenticateResult.Token).Errors.Length == 0)
                {
                    // A fresh AuthenticateResult with an empty Errors array lets IsConnected
                    // report true for the reused token.
                    token = new AuthenticateResult { Token = secretServerCredential.AuthenticateResult.Token, Errors = new string[0] };
                    return SecretServerResult.Success;
                }

                // The RADIUS sign-in is chosen only when the credential carries a RADIUS password;
                // otherwise a plain Authenticate call is used.
                token = string.IsNullOrEmpty(secretServerCredential.RadiusPassword) ? 
                    service.Authenticate(secretServerCredential.UserName, secretServerCredential.Password, secretServerCredential.Organization, secretServerCredential.Domain) : 
                    service.AuthenticateRADIUS(secretServerCredential.UserName, secretServerCredential.Password, secretServerCredential.Organization, secretServerCredential.Domain, secretServerCredential.RadiusPassword);
            }
            catch (Exception e)
            {
                // Any exception, including one from the token check, is mapped to a result code by
                // HandleSecretServerException. The token field keeps whatever value it had before
                // the call.
                return SecretServerBusinessLogic.HandleSecretServerException(e);
            }

            if (this.token != null)
            {
                if (this.token.Errors.Length == 0)
                {
                    secretServerCredential.AuthenticateResult = new SecretServerAuthenticateResult(this.token);
                    return SecretServerResult.Success;
                }

                // Each error is logged. Only the exact ordinal text Login failed. maps to
                // InvalidCredentials, and any other error gives Error.
                foreach (string error in token.Errors)
                {
                    LogManager.LogInfo(string.Format("SecretServerWebReader::{0}", error));

                    if (string.CompareOrdinal(error, "Login failed.") == 0)
                        return SecretServerResult.InvalidCredentials;
                }

                return SecretServerResult.Error;
            }

            // Reached when the service returned a null result.
            return SecretServerResult.Error;
        }
    }
}
