using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// A button that runs an action and is enabled when the action can run.
    /// </summary>
    public class ActionButton
    {
        private readonly Button button;

        public ActionButton(Button button)
        {
            this.button = button;
            // A click while ActionState is null does nothing.
            button.Clicked += (sender, args) => ActionState?.Execute();
        }

        public ActionState ActionState { get; set; }

        public void SetControlState(ITreeConnectionSource source, ConnectionControlStates states)
        {
            // With no ActionState the button stays disabled, since a null result is not equal to
            // true.
            button.Sensitive = ActionState?.CanExecute(states) == true;
        }
    }
}
