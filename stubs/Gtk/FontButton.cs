// Stand-in: GtkSharp 3.1.2 binds GtkFontButton without its GtkFontChooser interface (GTK 3.2), so the font
// and the font family can't be read or set. This is our own P/Invoke binding of GtkFontButton over Debian's
// libgtk-3.so.0, with only the members the client calls; Register() maps GtkFontButton to it for .ui files.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public class FontButton : Button
    {
        private const string GtkLibrary = "libgtk-3.so.0";

        public FontButton(IntPtr raw) : base(raw)
        {
        }

        /// <summary>
        /// The font, as "Family Size".
        /// </summary>
        public string Font
        {
            get { return GLib.Marshaller.PtrToStringGFree(gtk_font_chooser_get_font(Handle)); }
            set { gtk_font_chooser_set_font(Handle, value); }
        }

        public Pango.FontFamily FontFamily
        {
            get
            {
                var family = gtk_font_chooser_get_font_family(Handle);
                return family == IntPtr.Zero ? null : (Pango.FontFamily)GLib.Object.GetObject(family);
            }
        }

        /// <summary>
        /// The user chose a font ("font-set" in .ui files).
        /// </summary>
        [GLib.Signal("font-set")]
        public event EventHandler FontSet
        {
            add { AddSignalHandler("font-set", value); }
            remove { RemoveSignalHandler("font-set", value); }
        }

        /// <summary>
        /// Makes the GtkFontButton of .ui files wrapped by this class.
        /// </summary>
        public static void Register()
        {
            GLib.GType.Register(new GLib.GType(gtk_font_button_get_type()), typeof(FontButton));
        }

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_font_button_get_type();

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_font_chooser_get_font(IntPtr chooser);

        [DllImport(GtkLibrary)]
        private static extern void gtk_font_chooser_set_font(IntPtr chooser, string font);

        [DllImport(GtkLibrary)]
        private static extern IntPtr gtk_font_chooser_get_font_family(IntPtr chooser);
    }
}
