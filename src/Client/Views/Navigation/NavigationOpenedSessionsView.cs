/*
 * Lists the open sessions from OpenedConnectionManager with their title and start time. Each
 * refresh empties the store and fills it again, so closed sessions drop out. AutoRefresh does this
 * every second through a GLib timeout, whose source id is kept in timer; 0 means no timeout.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Navigation
{
    /// <summary>
    /// The sessions that are open.
    /// </summary>
    public class NavigationOpenedSessionsView : ScrolledWindow
    {
        /// <summary>
        /// The third column holds the session object itself. It is not shown, but lets a row be
        /// mapped back to its session.
        /// </summary>
        private readonly ListStore store = new ListStore(typeof(string), typeof(string), typeof(OpenedConnection));
        private readonly TreeView list;
        private uint timer;

        public NavigationOpenedSessionsView()
        {
            list = new TreeView(store);
            list.AppendColumn("Session", new CellRendererText(), "text", 0);
            list.AppendColumn("Started", new CellRendererText(), "text", 1);
            Add(list);
            ShowAll();
        }

        public int Count => store.IterNChildren();

        /// <summary>
        /// Refreshes the list every second while on.
        /// </summary>
        public bool AutoRefresh
        {
            get { return timer != 0; }
            set
            {
                // The timer == 0 check stops a second timeout from starting when auto-refresh is
                // already on. The callback returns true so GLib keeps repeating it.
                if (value && timer == 0)
                {
                    timer = GLib.Timeout.Add(1000, () =>
                    {
                        RefreshOpenedSessions();
                        return true;
                    });
                }
                else if (!value && timer != 0)
                {
                    // The source is removed and timer reset to 0, so the getter reports off and a
                    // later true starts a new timeout.
                    GLib.Source.Remove(timer);
                    timer = 0;
                }
            }
        }

        public void RefreshOpenedSessions()
        {
            store.Clear();
            foreach (var opened in OpenedConnectionManager.OpenedConnections)
            {
                // "HH:mm:ss" gives a 24-hour time, for example 14:05:09.
                store.AppendValues(opened.Title, opened.StartTime.ToString("HH:mm:ss"), opened);
            }
        }
    }
}
