/*
 * Base for the places entries are kept. Each instance starts with a fresh settings object and its
 * own log. Its capability flags default to a local, non-enterprise source that has no security
 * support but does have a private vault, and subclasses supply the list of entries.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Where the entries are kept.
    /// </summary>
    public abstract class ConnectionDataSource
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public DataSourceSettings Settings { get; set; } = new DataSourceSettings();

        public DataSourceLog Log { get; } = new DataSourceLog();

        public virtual DataSourceType DataSourceType => DataSourceType.Local;

        public virtual bool IsEnterpriseDataSource => false;

        public virtual bool IsSecuritySupported => false;

        public virtual bool IsPrivateVaultSupported => true;

        public abstract Connection[] GetConnections();
    }

    /// <summary>
    /// The activity log of a data source.
    /// </summary>
    public class DataSourceLog
    {
        public bool IsSupported { get; set; }
    }
}
