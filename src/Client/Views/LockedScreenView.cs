using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Views
{
    /// <summary>
    /// What the main window shows while the application is locked.
    /// </summary>
    public class LockedScreenView : Box
    {
        public LockedScreenView() : base(Orientation.Vertical, 12)
        {
            var unlock = new Button("Unlock");
            // The click does nothing but call LockService.Unlock.
            unlock.Clicked += (sender, args) => LockService.Unlock();
            // Centred both ways, so the label and button keep their natural size in the middle.
            Valign = Align.Center;
            Halign = Align.Center;
            PackStart(new Label("The application is locked."), false, false, 0);
            PackStart(unlock, false, false, 0);
            ShowAll();
        }
    }
}
