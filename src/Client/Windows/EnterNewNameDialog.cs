using Client.Windows.Master;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Asks the new name of an entry or a folder; OK answers Yes.
    /// </summary>
    public class EnterNewNameDialog : PromptDialog
    {
        public EnterNewNameDialog(string name) : base("Rename", "New name:", false, name, ResponseType.Yes)
        {
        }

        /// <summary>
        /// Hides Widget.Name and returns the text entered in the prompt.
        /// </summary>
        public new string Name => Value;
    }
}
