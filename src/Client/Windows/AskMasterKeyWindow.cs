/*
 * Asks for a master key in a modal dialog whose layout comes from a builder resource. The OK
 * handler copies the entry text into MasterKey before responding Ok, so callers read MasterKey
 * after Run returns Ok. Cancel responds Cancel and hides the dialog.
 */
using System;

using Gdk;

using Gtk;

using Client.Helpers;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class AskMasterKeyWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Image imgDatasourceLock;
        [Builder.Object] private readonly Entry txtMasterKey;
        public AskMasterKeyWindow()
            : this(BuilderHelper.CreateBuilder("Windows.AskMasterKeyWindow"))
        {
            imgDatasourceLock.Pixbuf = ImageResources.RibbonLockLarge;
        }

        private AskMasterKeyWindow(Builder builder) : base(builder.GetObject("AskMasterKeyWindow").Handle)
        {
            // Binds the [Builder.Object] fields and the signal handlers. The public constructor
            // sets the lock image only after this runs, because the image field is still null
            // before.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);


        }

        public string MasterKey { get; set; }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(Gtk.ResponseType.Cancel);
            this.Hide();
        }

        private void OnBtnOkClicked(object sender, EventArgs args)
        {
            this.MasterKey = this.txtMasterKey.Text;


            this.Respond(Gtk.ResponseType.Ok);
        }
    }
}
