/*
 * Connects to a hub through a cloud client's tokens and caches the resulting hub instance per host
 * and user email. The public overload taking a connection ID looks up the client in the registry,
 * logs it in if needed and always forces a fresh connection. The overload taking a client reuses a
 * cached instance when one exists. The remaining helpers fetch vaults and entries from a connected
 * instance, most of them returning null instead of throwing when the hub reports a failure.
 */
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Interoperability.Manager;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System;
using System.Collections.Generic;

namespace Devolution.RemoteDesktopManager.Managers
{
    public static class DaldevelHubManager
    {
        public static bool ConnectToHub(string host, string masterKey, IRDMOClient cloudClient)
        {
            return ConnectToHub(host, masterKey, cloudClient, false);
        }

        /// <summary>
        /// The client comes from the registry by connection ID. Its `IsLogged` flag is set from the
        /// login outcome before connecting, and the final `true` bypasses any cached hub instance.
        /// </summary>
        public static bool ConnectToHub(string host, string masterKey, Guid connectionID)
        {
            var rdmoClient = RDMOWebApiClientRegistry.Get(connectionID);

            if (!rdmoClient.IsLogged)
            {
                if (!Login(rdmoClient))
                {
                    rdmoClient.IsLogged = false;
                    return false;
                }

                rdmoClient.IsLogged = true;
            }

            return ConnectToHub(host, masterKey, rdmoClient, true);
        }

        /// <summary>
        /// Returns null and writes a debug log when the hub reports anything other than `Success`.
        /// </summary>
        public static HubEntry[] GetEntries(Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance, Guid vaultID)
        {
            var result = instance.GetEntrySummaries(vaultID);

            if (result.Result != Daldevel.Hub.Interoperability.Common.SaveResult.Success)
            {
                LogManager.LogDebug(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage), DebugLevel.Console);
                return null;
            }

            return result.Data;
        }

        public static Daldevel.Hub.Interoperability.Entities.Entries.HubEntry GetEntry(Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance, Guid id)
        {
            var result = instance.GetEntry(id, true);

            if (result.Result != Daldevel.Hub.Interoperability.Common.SaveResult.Success)
            {
                LogManager.LogDebug(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage), DebugLevel.Console);
                return null;
            }

            return result.Data;

        }

        public static UserService[] GetPasswordHubUrls(Guid connectionID)
        {
            var rdmoClient = RDMOWebApiClientRegistry.Get(connectionID);
            // Yields null when the client has no web client.
            return rdmoClient.WebClient?.GetHubs().Data;
        }

        public static Daldevel.Hub.Interoperability.Entities.HubVault GetVault(Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance, Guid id)
        {
            var result = instance.GetVault(id);

            // Unlike `GetEntry`, a failure here returns null without logging.
            if (result.Result != Daldevel.Hub.Interoperability.Common.SaveResult.Success)
            {
                return null;
            }

            return result.Data;

        }
        
        public static HubVault[] GetVaults(Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance)
        {
            // The result status is not checked; whatever `Data` holds is returned.
            return instance.GetVaults().Data;
        }

        public static bool Login(IRDMOClient cloudClient, string userName = null)
        {
            Daldevel.RemoteDesktopManager.Business.Entities.RDMOLoginEntity loginResult = null;

            // Reset before each attempt so a cancel from an earlier attempt does not carry over.
            cloudClient.UserCanceled = false;

            if (!cloudClient.IsLogged)
            {
                loginResult = cloudClient.Login(userName, null, true, UIResources.lblApplication, "");
            }

            // An already logged-in client short-circuits here, without processing messages or
            // persisting headers.
            if (cloudClient.IsLogged && loginResult == null)
            {
                return true;
            }

            RDMOManager.ProcessMessages(loginResult);

            switch (loginResult?.Result)
            {
                // `UpdateRequired` still counts as a successful login, so the header is persisted
                // in both cases.
                case RDMOLoginResult.Success:
                case RDMOLoginResult.UpdateRequired:
                    cloudClient.PersistHeader(loginResult);
                    return true;
                // Also reached when no login result exists, because `loginResult?.Result` is then
                // null.
                default:
                    {
                        UIService.ShowErrorMessage(MsgResources.FailedToConnectToDaldevelCloud);
                    }
                    break;
            }

            return false;
        }

        public static void RemoveConnectionFromHubLoginItems(Guid connectionID)
        {
            // Only the web client registry entry is dropped. Any hub instance cached in
            // `HubInstanceRegistry` stays.
            RDMOWebApiClientRegistry.Remove(connectionID);
        }

        private static bool ConnectToHub(string host, string masterKey, IRDMOClient cloudClient, bool isForceConnect)
        {
            if (!host.ToLowerInvariant().StartsWith("http"))
            {
                host = "https://" + host;
            }

            LucidTokens tokens = new LucidTokens() { AccessToken = cloudClient.BearerToken, RefreshToken = cloudClient.RefreshToken };
            CloudManager.DaldevelLoginAuthenticationParameters loginParameters = CloudManager.GetLoginParameters();
            LucidContext context = new LucidContext(loginParameters.ClientID, tokens, loginParameters.Authority);
            // When the hub context refreshes tokens, they are written back to the cloud client so
            // both stay in sync.
            context.OnUpdateLucidTokens += (sender, lucidTokens) => { cloudClient.UpdateTokens(lucidTokens); };

            Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance;
            try
            {
                // The cache is keyed by host plus the client's email. Without forcing, an existing
                // instance is reused and the master key is not checked again.
                instance = !isForceConnect && HubInstanceRegistry.Has(host, cloudClient.Email) ? HubInstanceRegistry.Get(host, cloudClient.Email) : HubManager.Connect(host, masterKey, context);
            }
            catch (InvalidMasterKeyHubException ex)
            {
                UIService.ShowErrorMessage(MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid);
                LogManager.LogDebug(ex.DetailedMessage, DebugLevel.Console);
                return false;
            }
            catch (HubException ex)
            {
                string errorMessage;

                // An obsolete encryption key is reported with the same host and master key message
                // as an invalid key.
                if (ex.Result == Daldevel.Hub.Interoperability.Common.SaveResult.ObsoleteEncryptionKey)
                {
                    errorMessage = MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid;
                }
                else if (string.IsNullOrEmpty(ex.Message) && string.IsNullOrEmpty(ex.DetailedMessage))
                {
                    // With no message text at all, the `SaveResult` enum name is shown instead.
                    errorMessage = string.Format(MsgResources.AnErrorOccuredX, Enum.GetName(typeof(Daldevel.Hub.Interoperability.Common.SaveResult), ex.Result));
                }
                else
                {
                    errorMessage = string.Format(MsgResources.AnErrorOccuredX, ex.Message + " - " + ex.DetailedMessage);
                }

                UIService.ShowErrorMessage(errorMessage);
                return false;
            }

            // Runs on every success, including cache hits, so a forced connection replaces any
            // earlier instance for the same host and email.
            HubInstanceRegistry.Set(host, cloudClient.Email, instance);

            return true;
        }
    }
}
