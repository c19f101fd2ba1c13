/*
 * Wraps a native button that shows or hides one or more password entries on each click and swaps
 * its icon to match.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Pixbuf = Gdk.Pixbuf;
using Image = Gtk.Image;
using Button = Gtk.Button;
using Entry = Gtk.Entry;
using Fixed = Gtk.Fixed;


namespace Client.Views.Controls {
    public class PasswordVisibiltyButton : Button {
        private Image image;

        /// <summary>
        /// Wraps the single native entry handle and reuses the array constructor.
        /// </summary>
        public PasswordVisibiltyButton(IntPtr raw, IntPtr passwordEntry)
            : this(raw, new Entry(passwordEntry)) {
        }

        public PasswordVisibiltyButton(IntPtr raw, params Entry[] passwordEntries) : base(raw) {
            PasswordEntries = passwordEntries;
            image = new Image() {Pixbuf = ImageResources.RibbonViewSmall};
            Image = image;
            this.Clicked += TogglePasswordVisibility;
        }

        public Entry[] PasswordEntries { get; }

        private void TogglePasswordVisibility(object sender, EventArgs args) {
            foreach (var passwordEntry in PasswordEntries) {
                // Each entry flips its own state, so entries that start out of step stay out of
                // step.
                passwordEntry.Visibility = !passwordEntry.Visibility;
            }

            // The icon follows the first entry only, and an empty array makes this index throw.
            image.Pixbuf = PasswordEntries[0].Visibility ? ImageResources.RibbonViewPasswordSmall : ImageResources.RibbonViewSmall;
        }
    }
}
