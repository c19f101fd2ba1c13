// Stand-in: GtkStackTransitionType (GTK 3.10), not bound by GtkSharp 3.1.2; the values GTK gives them.
namespace Gtk
{
    public enum StackTransitionType
    {
        None = 0,
        SlideUp = 4,
        SlideDown = 5
    }
}
