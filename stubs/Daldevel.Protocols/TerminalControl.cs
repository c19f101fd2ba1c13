// Stand-in for the maker's terminal control (Daldevel.Protocols), which cannot be had: a plain GTK text
// widget that shows what the remote shell writes (escape sequences removed) and hands the typed keys to
// its terminal. No terminal emulation beyond that; the settings it cannot apply are kept as set.
using System;
using System.Text;
using System.Text.RegularExpressions;
using Gtk;

namespace Daldevel.Protocols
{
    public class TerminalControl : ScrolledWindow
    {
        private static readonly Regex escapeSequence = new Regex(@"\x1B(\[[0-?]*[ -/]*[@-~]|\][^\x07\x1B]*(\x07|\x1B\\)|[@-Z\\-_])|\r");

        private readonly TextView textView = new TextView { Editable = false, CursorVisible = true, WrapMode = WrapMode.Char };

        public TerminalControl()
        {
            Add(textView);
            textView.OverrideFont(Pango.FontDescription.FromString("Monospace 10"));
            textView.KeyPressEvent += OnKeyPress;
            BackscrollMax = 2000;
        }

        /// <summary>
        /// Raised with the characters the user typed, to send to the remote shell.
        /// </summary>
        public event Action<string> Input;

        public string DefaultBackground { get; set; }
        public string DefaultForeground { get; set; }
        public string CursorBackground { get; set; }
        public string CursorForeground { get; set; }
        public string TerminalType { get; set; }
        public string CodePage { get; set; }
        public int BackscrollMax { get; set; }
        public int PingInterval { get; set; }
        public bool ResetScrollOnDisplay { get; set; }
        public bool NoDestructiveBackspace { get; set; }
        public bool CRImpliesLF { get; set; }
        public bool LFImpliesCR { get; set; }
        public bool BackspaceIsDelete { get; set; }
        public bool ApplicationKeypad { get; set; }
        public bool AutoWrapMode { get; set; }
        public bool NoApplicationKeys { get; set; }
        public bool ApplicationCursorKeys { get; set; }
        public bool RXVTHomeEnd { get; set; }
        public TriState LocalEcho { get; set; }
        public KeyType FunctionKeys { get; set; }

        /// <summary>
        /// What the terminal shows.
        /// </summary>
        public string Text => textView.Buffer.Text;

        /// <summary>
        /// Shows text from the remote shell (call on the GTK thread).
        /// </summary>
        public void Write(string text)
        {
            var buffer = textView.Buffer;
            var end = buffer.EndIter;
            buffer.Insert(ref end, escapeSequence.Replace(text, string.Empty));
            if (buffer.LineCount > BackscrollMax && BackscrollMax > 0)
            {
                var start = buffer.StartIter;
                var cut = buffer.GetIterAtLine(buffer.LineCount - BackscrollMax);
                buffer.Delete(ref start, ref cut);
            }

            textView.ScrollToMark(buffer.InsertMark, 0, false, 0, 0);
        }

        public void ApplyColors()
        {
            var background = new Gdk.RGBA();
            var foreground = new Gdk.RGBA();
            if (DefaultBackground != null && background.Parse(DefaultBackground))
            {
                textView.OverrideBackgroundColor(StateFlags.Normal, background);
            }

            if (DefaultForeground != null && foreground.Parse(DefaultForeground))
            {
                textView.OverrideColor(StateFlags.Normal, foreground);
            }
        }

        [GLib.ConnectBefore]
        private void OnKeyPress(object sender, KeyPressEventArgs args)
        {
            var text = KeyToText(args.Event.Key, args.Event.State, (char)Gdk.Keyval.ToUnicode(args.Event.KeyValue));
            if (text != null)
            {
                Input?.Invoke(text);
                args.RetVal = true;
            }
        }

        private string KeyToText(Gdk.Key key, Gdk.ModifierType state, char character)
        {
            var cursor = ApplicationCursorKeys ? "\x1BO" : "\x1B[";
            switch (key)
            {
                case Gdk.Key.Return:
                case Gdk.Key.KP_Enter:
                    return "\r";
                case Gdk.Key.BackSpace:
                    return BackspaceIsDelete ? "\x7F" : "\b";
                case Gdk.Key.Tab:
                    return "\t";
                case Gdk.Key.Escape:
                    return "\x1B";
                case Gdk.Key.Up:
                    return cursor + "A";
                case Gdk.Key.Down:
                    return cursor + "B";
                case Gdk.Key.Right:
                    return cursor + "C";
                case Gdk.Key.Left:
                    return cursor + "D";
            }

            if (character == '\0')
            {
                return null;
            }

            if ((state & Gdk.ModifierType.ControlMask) != 0 && char.IsLetter(character))
            {
                return ((char)(char.ToUpperInvariant(character) - '@')).ToString();
            }

            return character.ToString();
        }
    }
}
