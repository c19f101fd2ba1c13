namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class ClipboardService
    {
        /// <summary>
        /// Copies the text to the GTK clipboard.
        /// </summary>
        public static void Copy(string text)
        {
            // Null is copied as empty text.
            Gtk.Clipboard.Get(Gdk.Selection.Clipboard).Text = text ?? string.Empty;
        }
    }
}
