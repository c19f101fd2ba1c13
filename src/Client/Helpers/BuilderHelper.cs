using System.Linq;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Helpers
{
    /// <summary>
    /// Loads the GtkBuilder files embedded in the application and translates their texts.
    /// </summary>
    public static class BuilderHelper
    {
        /// <summary>
        /// Runs once, before the first use of this class, so the registration always comes before
        /// any builder made here.
        /// </summary>
        static BuilderHelper()
        {
            FontButton.Register();
        }

        /// <summary>
        /// A builder for the embedded resource of that name (e.g. "Windows.MainWindow" for Resources/Windows/MainWindow.ui).
        /// </summary>
        public static Builder CreateBuilder(string resourceName)
        {
            // The resource is looked up in the assembly that holds this class.
            return new Builder(Assembly.GetExecutingAssembly(), resourceName, null);
        }

        /// <summary>
        /// Replaces the texts that name a user interface string (e.g. "lblCancel") by that string, in the widget and its children.
        /// </summary>
        public static void Translate(this Widget widget)
        {
            switch (widget)
            {
                case Window window:
                    window.Title = TranslateText(window.Title);
                    break;
                // A menu item's label is skipped here because the MenuItem case below handles it.
                // Otherwise the recursion would translate it a second time as plain text and drop
                // its mnemonic.
                case Label label when !(label.Parent is MenuItem):
                    label.Text = TranslateText(label.Text);
                    break;
                case Button button when button.Label != null:
                    button.Label = TranslateText(button.Label);
                    break;
                // The lookup uses Text, which has no mnemonic underscore. Setting TextWithMnemonic
                // lets an underscore in the translation mark the access key.
                case MenuItem menuItem when menuItem.Child is Label itemLabel:
                    itemLabel.TextWithMnemonic = TranslateText(itemLabel.Text);
                    break;
            }

            // A Window is a Container too, so its title and then its children are translated.
            if (widget is Container container)
            {
                foreach (var child in container.Children)
                {
                    Translate(child);
                }
            }
        }

        private static string TranslateText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // The text is used as a property name, for example "lblCancel" reads
            // UIResources.lblCancel. If there is no such property or it is not a string, the text
            // stays as it is.
            var property = typeof(UIResources).GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            return property?.GetValue(null) as string ?? text;
        }
    }
}
