// Stand-in: GtkFlowBoxChild (GTK 3.12) is not bound by GtkSharp 3.1.2: our own P/Invoke binding over
// Debian's libgtk-3.so.0. A managed subclass wraps a plain GtkFlowBoxChild.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public class FlowBoxChild : Bin
    {
        public FlowBoxChild(IntPtr raw) : base(raw)
        {
        }

        public FlowBoxChild() : base(IntPtr.Zero)
        {
            Raw = gtk_flow_box_child_new();
        }

        [DllImport("libgtk-3.so.0")]
        private static extern IntPtr gtk_flow_box_child_new();
    }
}
