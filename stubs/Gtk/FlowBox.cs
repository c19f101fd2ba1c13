// Stand-in: GtkFlowBox (GTK 3.12) is not bound by GtkSharp 3.1.2. This is our own P/Invoke binding over
// Debian's libgtk-3.so.0, with only the members the client calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gtk
{
    /// <summary>
    /// Wraps a GtkFlowBox by calling libgtk directly. The filter and sort delegates are wrapped in
    /// native callbacks that turn child pointers into FlowBoxChild objects. The selected children
    /// are read by walking the returned GList and then freeing it. The two invalidate methods ask
    /// GTK to run the filter and sort again.
    /// </summary>
    public class FlowBox : Container
    {
        private const string GtkLibrary = "libgtk-3.so.0";

        private Func<FlowBoxChild, bool> filterFunc;
        private Func<FlowBoxChild, FlowBoxChild, int> sortFunc;
        private FilterCallback filterCallback;
        private SortCallback sortCallback;

        public FlowBox(IntPtr raw) : base(raw)
        {
        }

        private delegate bool FilterCallback(IntPtr child, IntPtr data);

        private delegate int SortCallback(IntPtr child1, IntPtr child2, IntPtr data);

        [GLib.Signal("child-activated")]
        public event EventHandler<ChildActivatedArgs> ChildActivated
        {
            add { AddSignalHandler("child-activated", value, typeof(ChildActivatedArgs)); }
            remove { RemoveSignalHandler("child-activated", value); }
        }

        [GLib.Signal("selected-children-changed")]
        public event EventHandler SelectedChildrenChanged
        {
            add { AddSignalHandler("selected-children-changed", value); }
            remove { RemoveSignalHandler("selected-children-changed", value); }
        }

        public Func<FlowBoxChild, bool> FilterFunc
        {
            get { return filterFunc; }
            set
            {
                filterFunc = value;
                filterCallback = (child, data) => filterFunc(GLib.Object.GetObject(child) as FlowBoxChild);
                gtk_flow_box_set_filter_func(Handle, filterCallback, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public Func<FlowBoxChild, FlowBoxChild, int> SortFunc
        {
            get { return sortFunc; }
            set
            {
                sortFunc = value;
                sortCallback = (child1, child2, data) => sortFunc(GLib.Object.GetObject(child1) as FlowBoxChild, GLib.Object.GetObject(child2) as FlowBoxChild);
                gtk_flow_box_set_sort_func(Handle, sortCallback, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public List<FlowBoxChild> SelectedChildren
        {
            get
            {
                var children = new List<FlowBoxChild>();
                var list = gtk_flow_box_get_selected_children(Handle);
                for (var item = list; item != IntPtr.Zero; item = Marshal.ReadIntPtr(item, IntPtr.Size))
                {
                    children.Add(GLib.Object.GetObject(Marshal.ReadIntPtr(item)) as FlowBoxChild);
                }

                g_list_free(list);
                return children;
            }
        }

        public void InvalidateFilter()
        {
            gtk_flow_box_invalidate_filter(Handle);
        }

        public void InvalidateSort()
        {
            gtk_flow_box_invalidate_sort(Handle);
        }

        [DllImport(GtkLibrary)]
        private static extern void gtk_flow_box_set_filter_func(IntPtr box, FilterCallback func, IntPtr data, IntPtr destroy);

        [DllImport(GtkLibrary)]
        private static extern void gtk_flow_box_set_sort_func(IntPtr box, SortCallback func, IntPtr data, IntPtr destroy);

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_flow_box_get_selected_children(IntPtr box);

        [DllImport(GtkLibrary)]
        private static extern void gtk_flow_box_invalidate_filter(IntPtr box);

        [DllImport(GtkLibrary)]
        private static extern void gtk_flow_box_invalidate_sort(IntPtr box);

        [DllImport("libglib-2.0.so.0")]
        private static extern void g_list_free(IntPtr list);
    }
}
