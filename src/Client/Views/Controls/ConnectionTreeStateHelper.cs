/*
 * Records which folders of a tree view are open and which rows are selected, so both can be put
 * back after the model is refilled. It stores strings, not tree paths, because the paths of the
 * refilled model can differ from the old ones. The order of calls is SaveState while the old rows
 * are still loaded, then LoadState and LoadSelectionState against the new model.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// Keeps which folders of a tree are expanded and which entries are selected, to restore them after a reload.
    /// </summary>
    public class ConnectionTreeStateHelper
    {
        private readonly TreeView treeView;
        /// <summary>
        /// Folder paths are compared ignoring case, so "Servers" and "servers" count as one folder.
        /// GetRowKey upper-cases folder keys to match this.
        /// </summary>
        private readonly HashSet<string> expandedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> selectedRows = new List<string>();
        private bool hasState;

        public ConnectionTreeStateHelper(TreeView treeView)
        {
            this.treeView = treeView;
        }

        public void SaveState()
        {
            expandedGroups.Clear();
            selectedRows.Clear();
            // Only expanded rows tagged with a StringTag, the folders, are recorded; expanded
            // entries and the root are skipped.
            treeView.MapExpandedRows((view, path) =>
            {
                if (view.Model.GetIter(out var iter, path) && view.Model.GetValue(iter, ConnectionTreeView.CONN_TREE_COLUMN_TAG) is StringTag tag)
                {
                    expandedGroups.Add(tag.Value);
                }
            });

            foreach (var path in treeView.Selection.GetSelectedRows())
            {
                if (treeView.Model.GetIter(out var iter, path))
                {
                    // Each selected row becomes a key from GetRowKey. Any tag other than an entry
                    // or a folder becomes "Root".
                    selectedRows.Add(GetRowKey(treeView.Model.GetValue(iter, ConnectionTreeView.CONN_TREE_COLUMN_TAG)));
                }
            }

            // Set so that LoadState can tell an empty saved state from no saved state at all.
            hasState = true;
        }

        /// <summary>
        /// Expands the folders that were expanded; false when no state was saved.
        /// </summary>
        public bool LoadState()
        {
            if (!hasState)
            {
                return false;
            }

            var model = treeView.Model;
            // The callback returns false to keep walking the whole model. ExpandToPath opens the
            // folder's ancestors, and ExpandRow with false opens the folder itself without opening
            // its children.
            model.Foreach((m, path, iter) =>
            {
                if (m.GetValue(iter, ConnectionTreeView.CONN_TREE_COLUMN_TAG) is StringTag tag && expandedGroups.Contains(tag.Value))
                {
                    treeView.ExpandToPath(path);
                    treeView.ExpandRow(path, false);
                }

                return false;
            });
            return true;
        }

        public void LoadSelectionState()
        {
            // hasState is not checked here. Before any SaveState the key list is empty and nothing
            // is selected. Matching rows are added to the current selection, which is not cleared
            // first.
            treeView.Model.Foreach((m, path, iter) =>
            {
                if (selectedRows.Contains(GetRowKey(m.GetValue(iter, ConnectionTreeView.CONN_TREE_COLUMN_TAG))))
                {
                    treeView.ExpandToPath(path);
                    treeView.Selection.SelectPath(path);
                }

                return false;
            });
        }

        /// <summary>
        /// What a row stands for: an entry (its id), a folder (its path) or the root.
        /// </summary>
        private static string GetRowKey(object tag)
        {
            switch (tag)
            {
                case Connection connection:
                    // An entry with ID 42 gives "Entry:42", and the folder "Servers" gives
                    // "Folder:SERVERS".
                    return "Entry:" + connection.ID;
                case StringTag group:
                    return "Folder:" + group.Value.ToUpperInvariant();
                default:
                    return "Root";
            }
        }
    }
}
