// Stand-in: GtkSearchEntry (GTK 3.6) is not bound by GtkSharp 3.1.2. GtkSharp picks this class up for a
// GtkSearchEntry built from a .ui file through its IntPtr constructor; it is an Entry with its search-changed signal.
using System;

namespace Gtk
{
    public class SearchEntry : Entry
    {
        public SearchEntry(IntPtr raw) : base(raw)
        {
        }

        [GLib.Signal("search-changed")]
        public event EventHandler SearchChanged
        {
            add { AddSignalHandler("search-changed", value); }
            remove { RemoveSignalHandler("search-changed", value); }
        }
    }
}
