/*
 * Prompts for a comment, a ticket number and a name in a modal dialog. IsRequired and
 * IsTicketRequired gate the OK button. SetControlStates reruns whenever either flag is set and on
 * each comment or ticket change. A button pastes back the most recent entry of the open-prompt MRU
 * list, and OK adds a non-empty, editable comment to that list and saves the options before
 * responding Ok.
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
    public class ConnectionLogOpenConnectionCommentWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Button butLastComment;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly TextView txtComment;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtTicketNumber;
        /// <summary>
        /// Both flags default to false, so OK stays enabled until a caller sets one of them.
        /// </summary>
        private bool isRequired;
        private bool isTicketRequired;

        public ConnectionLogOpenConnectionCommentWindow(bool isOpenCredentialComment = false, bool readOnly = false)
            : this(isOpenCredentialComment, readOnly, BuilderHelper.CreateBuilder("Windows.ConnectionLogOpenConnectionCommentWindow"))
        {
        }

        private ConnectionLogOpenConnectionCommentWindow(bool isOpenCredentialComment, bool readOnly, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            if (isOpenCredentialComment)
            {
                this.lblTitle.Text = UIResources.lblCredentialsViewedComment;
            }

            // Read-only mode locks the comment and ticket fields and hides the last-comment
            // button; the name field is left editable.
            this.txtComment.Sensitive = !readOnly;
            this.txtTicketNumber.Sensitive = !readOnly;
            this.butLastComment.Visible = !readOnly;

            // The button is enabled only when the MRU list has a non-empty first entry, which is
            // also shown as its tooltip.
            this.butLastComment.Sensitive = !String.IsNullOrEmpty(OptionManager.OptionExtension.LastOpenPromptMru.First);

            if (this.butLastComment.Sensitive)
            {
                this.butLastComment.TooltipText = OptionManager.OptionExtension.LastOpenPromptMru.First;
            }
        }

        public string Comment
        {
            get { return this.txtComment.Buffer.Text; }
            set { this.txtComment.Buffer.Text = value; }
        }

        public bool IsRequired
        {
            set
            {
                this.isRequired = value;
                this.SetControlStates();
            }

            get { return this.isRequired; }
        }

        public bool IsTicketRequired
        {
            set
            {
                this.isTicketRequired = value;
                this.SetControlStates();
            }

            get { return this.isTicketRequired; }
        }

        public string Name
        {
            get { return this.txtName.Text; }
            set { this.txtName.Text = value; }
        }

        public string TicketNumber
        {
            get { return this.txtTicketNumber.Text; }
            set { this.txtTicketNumber.Text = value; }
        }

        /// <summary>
        /// Treats null, empty and whitespace-only text as empty. CRLF pairs become spaces before
        /// trimming, so "\r\n  " counts as empty.
        /// </summary>
        private static bool IsEmpty(string s)
        {
            return s == null || string.IsNullOrEmpty(s.Replace("\r\n", " ").Trim());
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(Gtk.ResponseType.Cancel);
            this.Hide();
        }

        private void OnCommentChanged(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// Replaces any current comment text with the most recent MRU entry rather than appending
        /// to it.
        /// </summary>
        private void OnLastComment(object sender, EventArgs args)
        {
            this.txtComment.Buffer.Text = OptionManager.OptionExtension.LastOpenPromptMru.First;
        }

        /// <summary>
        /// The comment is recorded only when non-empty and editable, so a read-only dialog adds
        /// nothing to the MRU list. Ok is sent even for an empty comment; required fields are
        /// enforced only by the OK button's sensitivity.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            if (!IsEmpty(this.Comment) && this.txtComment.Sensitive)
            {
                OptionManager.OptionExtension.LastOpenPromptMru.Add(this.Comment);
                OptionManager.SaveOptionExtension();
            }

            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }

        private void OnTicketChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void SetControlStates()
        {
            // For example, with isRequired true and isTicketRequired false, an empty comment
            // disables OK whatever the ticket holds. With both flags false, OK is always enabled.
            this.butOk.Sensitive = !(IsEmpty(this.Comment) && this.isRequired) && !(IsEmpty(this.TicketNumber) && this.isTicketRequired);
        }
    }
}
