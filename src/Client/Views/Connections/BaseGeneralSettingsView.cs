/*
 * Lays out an entry's settings as a two-column grid of label and widget rows, filled top down by
 * AddRow. The name comes first, then the optional folder, then the rows that subclasses add after
 * calling this constructor. Save checks the name, writes the name and folder, and only then calls
 * SaveFields for the subclass's own fields. Folder choices come from the private cache or the
 * shared cache, according to the entry.
 */
using System.Linq;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.ServicesCore.Services;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// The general page of an entry: its name and folder, then the fields of its kind.
    /// </summary>
    public abstract class BaseGeneralSettingsView : Grid, ISettingPage
    {
        private readonly Entry txtName = new Entry();
        private readonly ComboBoxText cbFolder = new ComboBoxText();
        private readonly string[] folders;
        /// <summary>
        /// This is the next free grid row; AddRow uses it and moves it on by one.
        /// </summary>
        private int rows;

        protected BaseGeneralSettingsView(Connection connection, string group, bool showFolder = true)
        {
            Connection = connection;
            RowSpacing = 6;
            ColumnSpacing = 12;
            BorderWidth = 12;

            txtName.Text = connection.Name ?? string.Empty;
            txtName.Hexpand = true;
            AddRow("Name", txtName);

            var entries = connection.IsPrivate ? PrivateConnectionService.ConnectionsCache : ConnectionService.ConnectionsCache;
            // Index 0 is the empty string, shown as "(Root)". This keeps the combo's positions
            // equal to the folders array, so Save can turn Active straight back into a folder.
            folders = new[] { string.Empty }.Concat(GroupConnectionService.GetConnectionGroupList(entries, false, true).Select(g => g.GroupMain)).ToArray();
            foreach (var folder in folders)
            {
                cbFolder.AppendText(folder.Length == 0 ? "(Root)" : folder);
            }

            var index = System.Array.FindIndex(folders, f => string.Equals(f, group, System.StringComparison.OrdinalIgnoreCase));
            // The group argument wins when it matches a folder, ignoring case. Otherwise the
            // entry's own GroupMain is looked up by exact match, and a miss (-1) becomes 0, the
            // root. Example: with folders {"", "Servers"}, group "servers" gives 1; group "x" and
            // GroupMain "y" give 0.
            cbFolder.Active = index >= 0 ? index : System.Math.Max(0, System.Array.IndexOf(folders, connection.GroupMain));
            if (showFolder)
            {
                AddRow(UIResources.lblFolder, cbFolder);
            }
        }

        protected Connection Connection { get; }

        /// <summary>
        /// Shows its fields once added to the settings window (they are built in code, hidden).
        /// </summary>
        protected override void OnParentSet(Widget previousParent)
        {
            base.OnParentSet(previousParent);
            ShowAll();
        }

        public bool Save()
        {
            var name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                UIService.ShowValidationMessage(MsgResources.NameIsRequired);
                return false;
            }

            Connection.Name = name;
            // The combo has a parent only when showFolder added it as a row. A page without the
            // folder row leaves the entry's group as it was.
            if (cbFolder.Parent != null)
            {
                Connection.Group = folders[cbFolder.Active];
            }

            SaveFields();
            return true;
        }

        protected virtual void SaveFields()
        {
        }

        protected void AddRow(string label, Widget widget)
        {
            Attach(new Label(label) { Xalign = 0 }, 0, rows, 1, 1);
            Attach(widget, 1, rows++, 1, 1);
        }

        protected Entry AddEntry(string label, string value, bool isSecret = false)
        {
            var entry = new Entry(value ?? string.Empty) { Visibility = !isSecret, Hexpand = true };
            AddRow(label, entry);
            return entry;
        }
    }
}
