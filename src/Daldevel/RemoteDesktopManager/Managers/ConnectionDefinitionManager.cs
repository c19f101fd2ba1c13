/*
 * Sorts entries into kinds by ConnectionType through one shared test, and gives the URL of the
 * web-like kinds. Every Is… method returns false for a null entry, and passing
 * includeSubConnections as false also rejects any entry flagged IsChild, whatever its type.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What kind an entry is, and its URL.
    /// </summary>
    public static class ConnectionDefinitionManager
    {
        public static bool IsSessionType(Connection connection, bool includeSubConnections = true)
        {
            // Five types count as sessions here; an entry of any other type, such as Group or
            // Credential, gives false.
            return Is(connection, includeSubConnections, ConnectionType.SSHShell, ConnectionType.Putty, ConnectionType.Web, ConnectionType.ILO, ConnectionType.IDrac);
        }

        public static bool IsCredentialType(Connection connection, bool includeSubConnections = true)
        {
            return Is(connection, includeSubConnections, ConnectionType.Credential);
        }

        public static bool IsDataEntryType(Connection connection, bool includeSubConnections = true)
        {
            return Is(connection, includeSubConnections, ConnectionType.DataEntry);
        }

        public static bool IsContactType(Connection connection, bool includeSubConnections = true)
        {
            return Is(connection, includeSubConnections, ConnectionType.Contact);
        }

        public static bool IsDocumentType(Connection connection, bool includeSubConnections = true)
        {
            return Is(connection, includeSubConnections, ConnectionType.Document);
        }

        public static bool IsGroupType(Connection connection, bool includeSubConnections = true)
        {
            return Is(connection, includeSubConnections, ConnectionType.Group);
        }

        public static bool IsSyncType(Connection connection, bool includeSubConnections = true)
        {
            return Is(connection, includeSubConnections, ConnectionType.Sync);
        }

        /// <summary>
        /// No playlist type exists in this client.
        /// </summary>
        public static bool IsPlaylistType(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// The URL of a web entry (web, data entry, iLO, iDRAC); empty for other kinds.
        /// </summary>
        public static string GetUrl(Connection connection)
        {
            // Each kind keeps its URL in its own settings object, so the method switches on the
            // type; a null URL there becomes the empty string.
            switch (connection.ConnectionType)
            {
                case ConnectionType.Web: return connection.Web.Url ?? string.Empty;
                case ConnectionType.DataEntry: return connection.DataEntry.Url ?? string.Empty;
                case ConnectionType.ILO: return connection.ILO.Url ?? string.Empty;
                case ConnectionType.IDrac: return connection.IDrac.Url ?? string.Empty;
                default: return string.Empty;
            }
        }

        private static bool Is(Connection connection, bool includeSubConnections, params ConnectionType[] types)
        {
            // Example: a child SSHShell entry checked with includeSubConnections false fails the
            // middle test, so IsSessionType returns false even though its type is in the list.
            return connection != null && (includeSubConnections || !connection.IsChild) && types.Contains(connection.ConnectionType);
        }
    }
}
