using System;
using System.Collections.Generic;

using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    internal static class SecurityProviderManager
    {
        /// <summary>
        /// Registration order matters: the first entry is what `Provider` returns when no provider
        /// name is configured.
        /// </summary>
        private static readonly List<ISecurityProvider> securityProviders = new List<ISecurityProvider>();
        /// <summary>
        /// Null means the settings have not been read yet. An empty string means they were read but
        /// named no provider.
        /// </summary>
        private static string currentProviderName;

        static SecurityProviderManager()
        {
            // Registered first so it sits at index 0 and serves as the default provider.
            RegisterProvider(new NoSecurityProvider());
            RegisterProvider(new BasicSecurityProvider());
            RegisterProvider(new DefaultSecurityProvider());

            RegisterProvider(new SharedPasswordSecurityProvider());
            RegisterProvider(new SharedPasswordSecurityProviderLegacy());

        }

        public static ISecurityProvider Provider
        {
            get
            {
                // The name is resolved only once. Later calls reuse the cached value, even if the
                // settings change, until `Clear` resets it.
                if (currentProviderName == null)
                {

                    DataSourceSettings settings = null;

                    if (Kernel.DataSourceService.DataSourceSettings != null)
                    {
                        settings = Kernel.DataSourceService.DataSourceSettings;
                    }
                    // With no settings loaded yet, the empty name is still cached, so the default
                    // provider keeps being returned until `Clear` is called.
                    if (settings == null)
                    {
                        currentProviderName = string.Empty;

                    }
                    else if (string.IsNullOrEmpty(settings.SecurityProviderName))
                    {
                        currentProviderName = string.Empty;
                    }
                    else
                    {
                        currentProviderName = settings.SecurityProviderName;
                    }
                }

                if (string.IsNullOrEmpty(currentProviderName))
                {
                    return securityProviders[0];
                }

                // Throws if the configured name matches no registered provider.
                return FindSecurityProvider(currentProviderName);
            }
        }

        public static ISecurityProvider[] Providers
        {
            // Returns a copy, so callers cannot add to or remove from the registry through it.
            get { return securityProviders.ToArray(); }
        }

        public static void Clear()
        {
            // Forces the next `Provider` access to re-read the data source settings.
            currentProviderName = null;
        }

        /// <summary>
        /// Names are compared with ordinal, case-sensitive equality. The first match is cloned, so
        /// the caller gets its own instance rather than the shared one.
        /// </summary>
        public static ISecurityProvider CreateSecurityProvider(string securityProviderName)
        {
            foreach (var provider in securityProviders)
            {
                if (provider.Name == securityProviderName)
                {
                    return provider.Clone();
                }
            }

            throw new Exception("Unable to find the configured security provider: " + securityProviderName);
        }

        /// <summary>
        /// Unlike `CreateSecurityProvider`, this returns the shared registered instance itself.
        /// </summary>
        public static ISecurityProvider FindSecurityProvider(string securityProviderName)
        {
            foreach (var provider in securityProviders)
            {
                if (provider.Name == securityProviderName)
                {
                    return provider;
                }
            }

            throw new Exception("Unable to find the configured security provider: " + securityProviderName);
        }

        public static void RegisterProvider(BaseSecurityProvider provider)
        {
            securityProviders.Add(provider);
        }
    }
}
