/*
 * Builds a modal GTK dialog with a label and one text entry, and returns what the user typed. The
 * constructor parents the dialog to the current modal window, packs the message above the entry,
 * and lets Enter trigger the OK response. Ask runs the dialog, reads Value only on an Ok response,
 * and destroys the dialog whatever the outcome.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Windows.Master
{
    /// <summary>
    /// A small dialog that asks one value (a password, a passphrase, a name).
    /// </summary>
    public class PromptDialog : Dialog
    {
        private readonly Entry entry;

        public PromptDialog(string title, string message, bool isSecret, string value = "", ResponseType okResponse = ResponseType.Ok)
            : base(title, UIService.GetCurrentModalWindow(), DialogFlags.Modal, "Cancel", ResponseType.Cancel, "OK", okResponse)
        {
            // A null value becomes an empty entry. Visibility false masks the characters for
            // secrets, and ActivatesDefault makes Enter fire DefaultResponse.
            entry = new Entry(value ?? string.Empty) { Visibility = !isSecret, ActivatesDefault = true };
            DefaultResponse = okResponse;
            ContentArea.Spacing = 6;
            ContentArea.BorderWidth = 6;
            ContentArea.PackStart(new Label(message) { Xalign = 0 }, false, false, 0);
            ContentArea.PackStart(entry, false, false, 0);
            ContentArea.ShowAll();
        }

        public string Value => entry.Text;

        /// <summary>
        /// Shows the dialog; the value given, or null when cancelled.
        /// </summary>
        public static string Ask(string title, string message, bool isSecret, string value = "")
        {
            var dialog = new PromptDialog(title, message, isSecret, value);
            try
            {
                // The result is compared with ResponseType.Ok rather than an okResponse parameter,
                // which is safe here because Ask never passes one. Cancel, closing the window or
                // any other response gives null.
                return dialog.Run() == (int)ResponseType.Ok ? dialog.Value : null;
            }
            finally
            {
                // Destroy runs after Value has been read, so the entry text is taken before the
                // widgets go.
                dialog.Destroy();
            }
        }
    }
}
