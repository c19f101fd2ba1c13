/*
 * Shows the prompt message configured in a connection's events and asks for a passcode. OK
 * responds Ok only when the typed text equals the configured passcode; otherwise the dialog stays
 * open with no feedback. Cancel responds Cancel.
 */
using System;

using Client.Helpers;

using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Windows
{
    public class BeforeConnectionPromptMessageWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtPasscode;
        [Builder.Object] private readonly Label lblMessage;
        [Builder.Object] private readonly Image imgMain;
        private readonly ConnectionEvents connectionEvents;

        public BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents)
            : this(connectionEvents, BuilderHelper.CreateBuilder("Windows.BeforeConnectionPromptMessageWindow"))
        {
        }

        private BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connectionEvents = connectionEvents;

            Title = string.Empty;
            this.lblMessage.Text = this.connectionEvents.BeforeConnectionPromptMessage;

            this.imgMain.Pixbuf = ImageManager.ApplicationLarge.ToPixbuf();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Uses ordinal string equality, so case and spaces must match exactly; for example,
            // "abc " does not match "abc".
            if(this.txtPasscode.Text == this.connectionEvents.BeforeConnectionPassCode)
            {
                this.Respond(Gtk.ResponseType.Ok);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(Gtk.ResponseType.Cancel);
        }
    }
}
