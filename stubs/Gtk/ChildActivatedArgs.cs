// Stand-in: the arguments of GtkFlowBox's "child-activated" signal (GTK 3.12), not bound by GtkSharp 3.1.2.
namespace Gtk
{
    public class ChildActivatedArgs : GLib.SignalArgs
    {
        public FlowBoxChild Child => Args[0] as FlowBoxChild;
    }
}
