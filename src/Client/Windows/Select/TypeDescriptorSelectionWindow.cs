/*
 * Lets the user pick a type descriptor among those of one kind of entry, in a modal dialog.
 * GetDescriptors maps the kind to the descriptor list of the matching manager or service. The
 * constructor lists each descriptor's name in column 0 with the descriptor object in column 1, and
 * preselects the one whose runtime class matches the current descriptor. SelectedDescriptor reads
 * column 1 of the selected row.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Windows.Select
{
    /// <summary>
    /// Picks another type of the same kind for an entry.
    /// </summary>
    public class TypeDescriptorSelectionWindow : Dialog
    {
        /// <summary>
        /// Created in the field initializer, so it exists before the constructor body builds the
        /// TreeView over it.
        /// </summary>
        private readonly ListStore store = new ListStore(typeof(string), typeof(object));
        private readonly TreeView list;

        public TypeDescriptorSelectionWindow(ConnectionType connectionType, IConnectionTypeDescriptor current)
            : base("Change type", UIService.GetCurrentModalWindow(), DialogFlags.Modal, "Cancel", ResponseType.Cancel, "OK", ResponseType.Ok)
        {
            list = new TreeView(store) { HeadersVisible = false };
            list.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
            foreach (var descriptor in GetDescriptors(connectionType))
            {
                var iter = store.AppendValues(descriptor.Name, descriptor);
                // Descriptors are matched by runtime class, not by reference. With a null current
                // the right side is null and no row is preselected.
                if (descriptor.GetType() == current?.GetType())
                {
                    list.Selection.SelectIter(iter);
                }
            }

            SetDefaultSize(300, 300);
            ContentArea.PackStart(new ScrolledWindow { list }, true, true, 0);
            ContentArea.ShowAll();
        }

        /// <summary>
        /// Null when no row is selected, which happens when no descriptor matched current and the
        /// user clicked none.
        /// </summary>
        public IConnectionTypeDescriptor SelectedDescriptor => list.Selection.GetSelected(out var model, out var iter) ? model.GetValue(iter, 1) as IConnectionTypeDescriptor : null;

        /// <summary>
        /// The types of the kind of entry.
        /// </summary>
        public static IEnumerable<IConnectionTypeDescriptor> GetDescriptors(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Credential:
                    return Daldevel.RemoteDesktopManager.Managers.CredentialTypeManager.Descriptors;
                case ConnectionType.Group:
                    return Daldevel.RemoteDesktopManager.Managers.GroupConnectionTypeManager.Descriptors;
                case ConnectionType.Document:
                    return DocumentTypeService.Descriptors;
                case ConnectionType.DataEntry:
                    return DataEntryConnectionTypeService.Descriptors;
                // Every kind not listed above falls back to the ConnectionTypeService descriptors.
                default:
                    return ConnectionTypeService.Descriptors;
            }
        }
    }
}
