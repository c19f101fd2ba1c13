/*
 * Keeps the list of open sessions, matched to entries by connection ID. Add does not check for
 * duplicates, and Remove drops only the first equal item.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The sessions that are open.
    /// </summary>
    public static class OpenedConnectionManager
    {
        private static readonly List<OpenedConnection> openedConnections = new List<OpenedConnection>();

        /// <summary>
        /// Returns a copy, so callers can loop over it while sessions are added or removed.
        /// </summary>
        public static OpenedConnection[] OpenedConnections => openedConnections.ToArray();

        public static void Add(OpenedConnection openedConnection)
        {
            openedConnections.Add(openedConnection);
        }

        public static void Remove(OpenedConnection openedConnection)
        {
            openedConnections.Remove(openedConnection);
        }

        public static OpenedConnection Find(Connection connection)
        {
            // Returns the first matching session, or null when none is open for that entry.
            return openedConnections.FirstOrDefault(o => o.ConnectionID == connection?.ID);
        }

        public static bool IsOpenedEmbedded(Connection connection)
        {
            // True only when a session for the entry is open in embedded mode; other modes don't
            // count.
            return openedConnections.Any(o => o.ConnectionID == connection?.ID && o.OpenedMode == OpenedMode.Embedded);
        }
    }
}
