/*
 * Reads secrets from the Secret Server Windows-authentication web service and serves them through
 * ISecretServerAdapter. Every request carries the current Windows user's network credentials, so
 * there is no token and no sign-in loop. The constructor accepts only URLs containing the
 * Windows-auth marker. For any other URL it leaves the proxy null and marks the reader
 * disconnected. Each lookup checks the proxy and the connected flag, parses the secret id as an
 * integer, and calls GetSecret or SearchSecrets. The field-matching rules follow the token-based
 * reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.SSWinAuthWebService82.SSWindAuthWebService82;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SecretServerWinAuthReader82 : ISecretServerAdapter
    {
        private readonly SSWinAuthWebService service;
        private readonly CredentialsConnection credentialConnection;
        /// <summary>
        /// Starts true and can only be cleared by the constructor. IsConnected reports this flag
        /// without contacting the server, so true does not show that the server accepts the caller.
        /// </summary>
        private readonly bool connected = true;
        public SecretServerWinAuthReader82(CredentialsConnection credentialConnection)
        {
            this.credentialConnection = credentialConnection;

            // The != true test covers both a null URL and a URL without the marker, and either one
            // leaves the reader disconnected.
            if (credentialConnection.SecretServerWebUrl?.ToLower().Contains("sswinauthwebservice") != true)
            {
                this.connected = false;
                return;
            }

            service = new SSWinAuthWebService();
            service.Url = credentialConnection.SecretServerWebUrl;
            // DefaultNetworkCredentials are the current Windows logon's credentials. The proxy
            // sends them with each request in place of a token.
            service.Credentials = CredentialCache.DefaultNetworkCredentials;
        }

        public bool IsConnected => connected;
        public void Close()
        {
            this.Dispose(true);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Returns null when disconnected or for a non-numeric id, and an empty result when no
        /// secret comes back. It has no private-key handling, so every password item, a passphrase
        /// included, can become the password.
        /// </summary>
        public SecretServerGetCredentialsResult GetCredentials(string secretId)
        {
            if (service == null || this.connected == false)
                return null;

            if (!int.TryParse(secretId, out var secretIdInt))
                return null;

            var getSecretResult = service.GetSecret(secretIdInt);

            SecretServerGetCredentialsResult result = new SecretServerGetCredentialsResult();

            if (getSecretResult.Secret == null)
                return result;

            bool foundUsername = false;
            bool foundDomain = false;
            bool foundPassword = false;

            foreach (var item in getSecretResult.Secret.Items)
            {
                // The configured username field wins once seen. Before that, items named USERNAME
                // or starting with USER LOGON fill the value, and a later one overwrites an
                // earlier one.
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

                // The domain follows the same rule, with DOMAIN and MACHINE as the fallback names.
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
                // With no configured password field the first password item is taken. Otherwise
                // only the item matching that field name, ignoring case, is taken.
                if (item.IsPassword && !foundPassword)
                {
                    if (string.IsNullOrEmpty(credentialConnection.SecretServerPasswordField) || (item.FieldName.ToUpper() == credentialConnection.SecretServerPasswordField.ToUpper()))
                    {
                        result.Password = item.Value;
                        foundPassword = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first DOMAIN or MACHINE item and ignores the configured domain field.
        /// </summary>
        public string GetDomain(string secretId)
        {
            if (service == null || this.connected == false) 
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var getSecretResult = service.GetSecret(secretIdInt);

            if (getSecretResult.Secret == null)
                return string.Empty;

            foreach (var item in getSecretResult.Secret.Items)
            {
                if (item.FieldName.ToUpper() == "DOMAIN" || item.FieldName.ToUpper() == "MACHINE")
                    return item.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists every secret with a path-like folder name. It guards more than the token-based
        /// reader: a folder search that throws, returns null or reports errors gives an empty
        /// array.
        /// </summary>
        public SecretServerEntry[] GetEntries()
        {
            List<SecretServerEntry> retValue = new List<SecretServerEntry>();

            if (service == null || this.connected == false)
                return retValue.ToArray();

            SearchFolderResult folders;

            // Only the folder search is wrapped here. An exception from the secret search below
            // reaches the caller.
            try
            {
                folders = service.SearchFolders(string.Empty);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return retValue.ToArray();
            }

            if (folders == null)
            {
                LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.", true);
                return retValue.ToArray();
            }

            // Folder errors are shown and end the listing, whereas secret errors further down are
            // shown and the listing goes ahead.
            if (folders.Errors != null && folders.Errors.Length != 0)
            {
                LogManager.LogSilentError(folders.Errors[0], true);
                UIService.ShowErrorMessage(folders.Errors[0].Replace("\\n", Environment.NewLine));

                return retValue.ToArray();
            }
            if (folders.Folders == null)
            {
                LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), folders.Folders is null.", true);
                return retValue.ToArray();
            }

            Dictionary<int, Folder> folderDictionnary = new Dictionary<int, Folder>();

            foreach (var folder in folders.Folders)
            {
                // Dictionary.Add throws if two folders share an Id.
                folderDictionnary.Add(folder.Id, folder);
            }

            foreach (var folder in folders.Folders)
            {
                int parentFolderId = folder.ParentFolderId;

                while (parentFolderId > -1)
                {
                    if (folderDictionnary.ContainsKey(parentFolderId))
                    {
                        var parentFolder = folderDictionnary[parentFolderId];
                        // Prepends the part of the parent's name after its last separator. When
                        // there is no separator, LastIndexOf gives -1 and the start index becomes
                        // 0, so the whole name is used. Example: a parent already renamed to A\B,
                        // plus a child C, gives B\C, and the walk then continues to A.
                        folder.Name = parentFolder.Name.Substring(parentFolder.Name.LastIndexOf(Path.DirectorySeparatorChar) + 1) + Path.DirectorySeparatorChar + folder.Name;
                        parentFolderId = parentFolder.ParentFolderId;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            var secrets = service.SearchSecrets(string.Empty);

            if (secrets == null)
            {
                LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve secrets.", true);
                return retValue.ToArray();
            }

            if (secrets.Errors != null && secrets.Errors.Length != 0)
            {
                LogManager.LogSilentError(secrets.Errors[0], true);
                UIService.ShowErrorMessage(secrets.Errors[0].Replace("\\n", Environment.NewLine));
            }
            // Without summaries nothing can be listed, so the empty array is returned after
            // logging.
            if (secrets.SecretSummaries == null)
            {
                LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), secrets.SecretSummaries is null.", true);
                return retValue.ToArray();
            }

            foreach (var secret in secrets.SecretSummaries)
            {
                string folderName = string.Empty;
                // A secret whose folder was not returned gets an empty folder name.
                if (folderDictionnary.ContainsKey(secret.FolderId))
                    folderName = folderDictionnary[secret.FolderId].Name;

                retValue.Add(new SecretServerEntry(secret.SecretId, secret.FolderId, secret.SecretName, secret.SecretTypeId, secret.SecretTypeName, folderName));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// An exact case-insensitive name match is preferred; failing that, the first name
        /// containing the query is used. The id is formatted with the current culture, and null is
        /// returned when nothing matches.
        /// </summary>
        public string GetIDByName(string secretName)
        {
            if (service == null || this.connected == false) 
                return null;

            var secrets = service.SearchSecrets(string.Empty);

            if (secrets.SecretSummaries == null)
                return null;

            foreach (var secret in secrets.SecretSummaries)
            {
                if (secret.SecretName.ToUpper() == secretName.ToUpper())
                    return secret.SecretId.ToString();
            }
            foreach (var secret in secrets.SecretSummaries)
            {
                if (secret.SecretName.ToUpper().Contains(secretName.ToUpper()))
                    return secret.SecretId.ToString();
            }

            return null;
        }

        /// <summary>
        /// Scans the full summary list for the id and returns its name, or an empty string.
        /// </summary>
        public string GetName(string secretId)
        {
            if (service == null || this.connected == false) 
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var secrets = service.SearchSecrets(string.Empty);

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
        /// Returns the first password item and ignores the configured password field.
        /// </summary>
        public string GetPassword(string secretId)
        {
            if (service == null || this.connected == false) 
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var getSecretResult = service.GetSecret(secretIdInt);

            if (getSecretResult.Secret == null)
                return string.Empty;

            foreach (var item in getSecretResult.Secret.Items)
            {
                if (item.IsPassword)
                    return item.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the secret type name of the matching summary, or an empty string.
        /// </summary>
        public string GetTemplate(string secretId)
        {
            if (service == null || this.connected == false) 
                return string.Empty;

            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var secrets = service.SearchSecrets(string.Empty);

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
        /// Uses only the built-in USERNAME and USER LOGON names and returns the first match.
        /// </summary>
        public string GetUserName(string secretId)
        {
            if (service == null || this.connected == false) 
                return string.Empty;
        
            if (!int.TryParse(secretId, out var secretIdInt))
                return string.Empty;

            var getSecretResult = service.GetSecret(secretIdInt);

            if (getSecretResult.Secret == null)
                return string.Empty;

            foreach (var item in getSecretResult.Secret.Items)
            {
                if (item.FieldName.ToUpper() == "USERNAME" || item.FieldName.ToUpper().StartsWith("USER LOGON"))
                    return item.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reports whether the id appears in the full summary list. A non-numeric id or a
        /// disconnected reader gives false.
        /// </summary>
        public bool IsSecretIdExists(string secretId)
        {
            if (service == null || this.connected == false) 
                return false;

            if (!int.TryParse(secretId, out var secretIdInt))
                return false;

            var secrets = service.SearchSecrets(string.Empty);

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
        /// Disposes the proxy when the constructor created one.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            service?.Dispose();
        }
    }
}
