using System;
using System.Linq;
using Client.Operations;
using Client.Windows;
using Client.Windows.Master;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The actions the user starts from the main window.
    /// </summary>
    public static class ActionManager
    {
        /// <summary>
        /// Saves the layout and the options, and quits; true when quitting.
        /// </summary>
        public static bool QuitApplication()
        {
            UIService.FrmMain?.SaveLayout();
            OptionManager.SaveOptions(false);
            Gtk.Application.Quit();
            return true;
        }

        /// <summary>
        /// Ends an open session: its tab, its opened connection and its connected icon.
        /// </summary>
        public static void CloseConnection(Connection connection)
        {
            var opened = OpenedConnectionManager.Find(connection);
            if (opened == null)
            {
                return;
            }

            opened.Close();
            OpenedConnectionManager.Remove(opened);
            UIService.FrmMain?.UpdateDisconnectedConnection(connection.ID, connection.GroupMain, null);
        }

        /// <summary>
        /// Renames a folder: the folder entry and every entry under it move to the new path.
        /// </summary>
        public static void RenameGroup(string oldGroupName, string newGroupName, Guid dataSourceID)
        {
            var isPrivate = PrivateConnectionService.IsCurrent;
            var entries = isPrivate ? PrivateConnectionService.Connections : ConnectionService.Connections;
            foreach (var connection in entries)
            {
                var groups = (connection.Group ?? string.Empty).Split(';').Select(g => MoveGroup(g, oldGroupName, newGroupName)).ToArray();
                var group = string.Join(";", groups);
                if (group == connection.Group)
                {
                    continue;
                }

                connection.Group = group;
                if (connection.ConnectionType == ConnectionType.Group && string.Equals(connection.GroupMain, newGroupName, StringComparison.OrdinalIgnoreCase))
                {
                    connection.Name = newGroupName.Split('\\').Last();
                }

                ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Data, false);
            }
        }

        /// <summary>
        /// Opens the entry (its session in a tab).
        /// </summary>
        public static void OpenConnection(Connection connection)
        {
            OpenConnectionOperation.Run(connection);
        }

        /// <summary>
        /// Asks a host ([user@]host[:port]) and opens an SSH session to it, without saving an entry.
        /// </summary>
        public static void QuickConnect()
        {
            var address = PromptDialog.Ask("Quick connect", "Host ([user@]host[:port]):", false);
            if (string.IsNullOrWhiteSpace(address))
            {
                return;
            }

            OpenConnection(CreateQuickConnection(address.Trim()));
        }

        /// <summary>
        /// An SSH shell entry for [user@]host[:port]; the password is asked when it opens.
        /// </summary>
        public static Connection CreateQuickConnection(string address)
        {
            var connection = ConnectionService.CreateConnectionInstance(ConnectionType.SSHShell, false);
            var at = address.LastIndexOf('@');
            if (at >= 0)
            {
                connection.Terminal.Username = address.Substring(0, at);
                address = address.Substring(at + 1);
            }

            var colon = address.LastIndexOf(':');
            if (colon >= 0 && int.TryParse(address.Substring(colon + 1), out var port))
            {
                connection.Terminal.HostPort = port;
                address = address.Substring(0, colon);
            }

            connection.Terminal.Host = address;
            connection.Terminal.AlwaysAskForPassword = true;
            connection.Name = address;
            return connection;
        }

        /// <summary>
        /// Picks a type, then edits the new entry in its settings window and saves it in the current folder.
        /// </summary>
        public static void AddConnection()
        {
            Connection connection;
            var picker = new AddConnectionWindow();
            try
            {
                if (picker.Run() != (int)ResponseType.Accept || picker.SelectedConnection == null)
                {
                    return;
                }

                connection = picker.SelectedConnection;
            }
            finally
            {
                picker.Destroy();
            }

            connection.Group = UIService.FrmMain?.CurrentGroup ?? string.Empty;
            connection.IsPrivate = PrivateConnectionService.IsCurrent;
            if (EditAndSave(connection, true))
            {
                UIService.FrmMain?.SelectConnection(connection);
            }
        }

        /// <summary>
        /// Edits the selected entry, folder or root in its settings window and saves it.
        /// </summary>
        public static void EditConnection()
        {
            var mainForm = UIService.FrmMain;
            if (mainForm == null)
            {
                return;
            }

            var connection = mainForm.TreeSource?.IsConnectionRootSelected == true ? RootConnectionManager.RootConnection
                : mainForm.IsGroupSelected ? mainForm.CurrentGroupConnection : mainForm.CurrentConnection;
            if (connection != null)
            {
                EditAndSave(connection.Clone(true, true), false);
            }
        }

        public static void EditCyberArkMyAccountSettings()
        {
            var window = new CyberArkMyAccountSettingsWindow();
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Lets the user pick one of the credential entries.
        /// </summary>
        public static Connection BrowseCredentials(Connection[] credentials)
        {
            return UIService.ShowSelectEntry(credentials, false);
        }

        /// <summary>
        /// Edits the user's own credentials (user settings).
        /// </summary>
        public static void EditMyPersonalCredentials()
        {
            var credentials = DataSourceManager.UserSettings.MyPersonalCredentials;
            var dialog = new CredentialsDialog("My personal credentials", credentials.UserName, credentials.Password);
            try
            {
                if (dialog.Run() == (int)ResponseType.Ok)
                {
                    credentials.UserName = dialog.UserName;
                    credentials.Password = dialog.Password;
                    DataSourceManager.SaveUserSettings();
                }
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Shows the entry's settings window; once accepted, saves the entry (in its parent for a sub connection,
        /// moving the entries of a renamed folder) and refreshes the main window.
        /// </summary>
        private static bool EditAndSave(Connection connection, bool isNew)
        {
            var oldGroup = connection.GroupMain;
            var editor = ConnectionEditorManager.GetEditor(connection, isNew);
            try
            {
                if (editor.Run() != (int)ResponseType.Accept)
                {
                    return false;
                }
            }
            finally
            {
                editor.Destroy();
            }

            var saved = connection;
            if (connection.IsChild)
            {
                var children = connection.Parent.Children;
                children[children.FindIndex(c => c.ID == connection.ID)] = connection;
                saved = connection.Parent;
            }

            ConnectionService.SaveConnection(ConnectionService.DataSource, saved, null, ConnectionDataSourceDestination.Current, true);
            if (!isNew && connection.ConnectionType == ConnectionType.Group && !string.Equals(oldGroup, connection.GroupMain, StringComparison.OrdinalIgnoreCase))
            {
                RenameGroup(oldGroup, connection.GroupMain, Guid.Empty);
            }

            UIService.RefreshView();
            return true;
        }

        private static string MoveGroup(string group, string oldGroupName, string newGroupName)
        {
            if (string.Equals(group, oldGroupName, StringComparison.OrdinalIgnoreCase))
            {
                return newGroupName;
            }

            return group.StartsWith(oldGroupName + "\\", StringComparison.OrdinalIgnoreCase) ? newGroupName + group.Substring(oldGroupName.Length) : group;
        }
    }
}
