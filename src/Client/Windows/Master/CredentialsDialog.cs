/*
 * Asks for a user name and password in a modal dialog with Cancel and OK. The dialog sits above
 * the window that is currently modal. The caller runs it and then reads UserName and Password.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Windows.Master
{
    /// <summary>
    /// Asks a user name and a password.
    /// </summary>
    public class CredentialsDialog : Dialog
    {
        private readonly Entry txtUsername;
        private readonly Entry txtPassword;

        public CredentialsDialog(string title, string userName, string password)
            : base(title, UIService.GetCurrentModalWindow(), DialogFlags.Modal, "Cancel", ResponseType.Cancel, "OK", ResponseType.Ok)
        {
            txtUsername = new Entry(userName ?? string.Empty);
            // With ActivatesDefault and DefaultResponse Ok, pressing Enter in the password field
            // answers Ok. Visibility false masks the password.
            txtPassword = new Entry(password ?? string.Empty) { Visibility = false, ActivatesDefault = true };
            DefaultResponse = ResponseType.Ok;
            var grid = new Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 6 };
            grid.Attach(new Label("User name") { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(txtUsername, 1, 0, 1, 1);
            grid.Attach(new Label("Password") { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(txtPassword, 1, 1, 1, 1);
            ContentArea.PackStart(grid, false, false, 0);
            // The grid's widgets are created hidden, so ShowAll on the content area makes them
            // visible.
            ContentArea.ShowAll();
        }

        /// <summary>
        /// Both properties read the entries live, so they must be read before the dialog is
        /// destroyed.
        /// </summary>
        public string UserName => txtUsername.Text;

        public string Password => txtPassword.Text;
    }
}
