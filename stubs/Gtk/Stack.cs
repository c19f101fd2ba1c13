// Stand-in: GtkStack (GTK 3.10) is not bound by GtkSharp 3.1.2. This is our own P/Invoke binding over
// Debian's libgtk-3.so.0, with only the members the client calls. GtkSharp picks it up for a GtkStack
// built from a .ui file through its IntPtr constructor.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    /// <summary>
    /// Wraps a GtkStack by calling libgtk-3 directly and offers only adding named or titled
    /// children and reading or switching the visible child. GTK's other stack members, such as the
    /// transition duration or the homogeneous settings, have no member here.
    /// </summary>
    public class Stack : Container
    {
        private const string GtkLibrary = "libgtk-3.so.0";

        public Stack(IntPtr raw) : base(raw)
        {
        }

        public Stack() : base(IntPtr.Zero)
        {
            Raw = gtk_stack_new();
        }

        public Widget VisibleChild
        {
            get { return GLib.Object.GetObject(gtk_stack_get_visible_child(Handle)) as Widget; }
            set { gtk_stack_set_visible_child(Handle, value.Handle); }
        }

        public string VisibleChildName => GLib.Marshaller.Utf8PtrToString(gtk_stack_get_visible_child_name(Handle));

        public void AddNamed(Widget child, string name)
        {
            gtk_stack_add_named(Handle, child.Handle, name);
        }

        public void AddTitled(Widget child, string name, string title)
        {
            gtk_stack_add_titled(Handle, child.Handle, name, title);
        }

        public void SetVisibleChildFull(string name, StackTransitionType transition)
        {
            gtk_stack_set_visible_child_full(Handle, name, (int)transition);
        }

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_stack_new();

        [DllImport(GtkLibrary)]
        private static extern void gtk_stack_add_named(IntPtr stack, IntPtr child, string name);

        [DllImport(GtkLibrary)]
        private static extern void gtk_stack_add_titled(IntPtr stack, IntPtr child, string name, string title);

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_stack_get_visible_child(IntPtr stack);

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_stack_get_visible_child_name(IntPtr stack);

        [DllImport(GtkLibrary)]
        private static extern void gtk_stack_set_visible_child(IntPtr stack, IntPtr child);

        [DllImport(GtkLibrary)]
        private static extern void gtk_stack_set_visible_child_full(IntPtr stack, string name, int transition);
    }
}
