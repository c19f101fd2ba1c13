using System;
using System.Linq;
using System.Text.RegularExpressions;
using Gtk;

namespace Client.Helpers
{
    public static class WidgetExtensions
    {
        /// <summary>
        /// Fills a combo box with the values of an enum (text, value), but the excluded ones, and selects the first value that matches.
        /// </summary>
        public static void PopulateLocalized<T>(this ComboBox comboBox, Func<T, bool> isSelected, params T[] excluded) where T : struct
        {
            // An existing ListStore is reused. Any other model, or none, is replaced by two
            // columns: the shown text and the value as an int.
            var store = comboBox.Model as ListStore;
            if (store == null)
            {
                comboBox.Model = store = new ListStore(typeof(string), typeof(int));
            }

            // The text cell is added only once, so filling the same combo again does not add
            // another column.
            if (comboBox.Cells.Length == 0)
            {
                var cell = new CellRendererText();
                comboBox.PackStart(cell, true);
                comboBox.AddAttribute(cell, "text", 0);
            }

            store.Clear();
            var selected = false;
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (excluded.Contains(value))
                {
                    continue;
                }

                // Column 1 holds the int that GetValue reads back. Convert.ToInt32 throws for enum
                // values outside the int range.
                var iter = store.AppendValues(Localize(value), Convert.ToInt32(value));
                // Only the first match is selected. If nothing matches, the combo has no active
                // item.
                if (!selected && isSelected(value))
                {
                    comboBox.SetActiveIter(iter);
                    selected = true;
                }
            }
        }

        /// <summary>
        /// The words of a value's name ("MyPersonalCredentials": "My personal credentials").
        /// </summary>
        public static string Localize(object value)
        {
            // "MyPersonalCredentials" becomes "My Personal Credentials", then "My personal
            // credentials". "HTTP_Proxy" becomes "Http proxy". The name must not be empty, or
            // Substring throws.
            var words = Regex.Replace(value.ToString(), "(?<=[a-z0-9])(?=[A-Z])", " ").Replace('_', ' ');
            return words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// The colour as #RRGGBB.
        /// </summary>
        public static string ToHexColor(this Gdk.RGBA color)
        {
            // Each channel goes from 0..1 to 0..255 and is rounded. Red 1, Green 0.5, Blue 0 gives
            // "#FF8000".
            return $"#{(int)Math.Round(color.Red * 255):X2}{(int)Math.Round(color.Green * 255):X2}{(int)Math.Round(color.Blue * 255):X2}";
        }
    }
}
