using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of a data source, kept with its entries.
    /// </summary>
    [Serializable]
    public class DataSourceSettings
    {
        /// <summary>
        /// The name of the security provider that protects the entries (empty: none).
        /// </summary>
        public string SecurityProviderName { get; set; }

        /// <summary>
        /// Stored only in Connections.xml with the other settings; PrivateVault.xml is written
        /// without settings.
        /// </summary>
        public bool IncludePrivateVaultLogs { get; set; }
    }
}
