/*
 * Edits the terminal settings of an SSH shell connection: the constructor fills the widgets from
 * connection.Terminal and the global options, the user changes them, and Save copies them back.
 * Widgets and signal handlers are bound by builder.Autoconnect, which must run before LoadSettings
 * touches any field. Two sets of color buttons coexist: those without the Custom suffix only
 * display the global SSH terminal colors, while the Custom set holds the connection's own colors
 * and is the only set Save reads. The colors combo picks which set the stack shows, and the font
 * family decides both the monospace warning and whether Save stores the font.
 */
using System;
using System.Runtime.CompilerServices;
using Client.Helpers;
using Client.Interfaces;
using Cairo;
using Client.Utils;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager.Services;
using System.Data;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsTerminalView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// Column of both list stores that holds the enum value behind each row; Save and
        /// CurrentColorMode cast what they read from it to DefaultBoolean or TerminalColorMode.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        [Builder.Object]
        private readonly ComboBox cbResetScrollOnDisplay;
        [Builder.Object]
        private readonly ListStore resetScrollOnDisplayStore;
        [Builder.Object]
        private readonly SpinButton spinMaxScrollbackLines;
        [Builder.Object]
        private readonly Entry txtPasswordString;
        [Builder.Object]
        private readonly FontButton butFont;
        [Builder.Object]
        private readonly Label lblWarningNotMonospace;
        [Builder.Object]
        private readonly Stack stkColors;
        [Builder.Object]
        private readonly ComboBox cbColors;
        [Builder.Object]
        private readonly ListStore colorsStore;
        /// <summary>
        /// Display-only buttons: LoadSettings fills them from OptionManager.Options, and neither
        /// Save nor OnRestoreDefaults touches them.
        /// </summary>
        [Builder.Object]
        private readonly ColorButton butForeground;
        [Builder.Object]
        private readonly ColorButton butBackground;
        [Builder.Object]
        private readonly ColorButton butCursor;
        [Builder.Object]
        private readonly ColorButton butCursorText;
        [Builder.Object]
        private readonly ColorButton butBlackNormal;
        [Builder.Object]
        private readonly ColorButton butBlackBright;
        [Builder.Object]
        private readonly ColorButton butRedNormal;
        [Builder.Object]
        private readonly ColorButton butRedBright;
        [Builder.Object]
        private readonly ColorButton butGreenNormal;
        [Builder.Object]
        private readonly ColorButton butGreenBright;
        [Builder.Object]
        private readonly ColorButton butYellowNormal;
        [Builder.Object]
        private readonly ColorButton butYellowBright;
        [Builder.Object]
        private readonly ColorButton butBlueNormal;
        [Builder.Object]
        private readonly ColorButton butBlueBright;
        [Builder.Object]
        private readonly ColorButton butMagentaNormal;
        [Builder.Object]
        private readonly ColorButton butMagentaBright;
        [Builder.Object]
        private readonly ColorButton butCyanNormal;
        [Builder.Object]
        private readonly ColorButton butCyanBright;
        [Builder.Object]
        private readonly ColorButton butWhiteNormal;
        [Builder.Object]
        private readonly ColorButton butWhiteBright;
        /// <summary>
        /// Per-connection color buttons, loaded from connection.Terminal, reset by
        /// OnRestoreDefaults and written back by Save whatever color mode is selected.
        /// </summary>
        [Builder.Object]
        private readonly ColorButton butForegroundCustom;
        [Builder.Object]
        private readonly ColorButton butBackgroundCustom;
        [Builder.Object]
        private readonly ColorButton butCursorCustom;
        [Builder.Object]
        private readonly ColorButton butCursorTextCustom;
        [Builder.Object]
        private readonly ColorButton butBlackNormalCustom;
        [Builder.Object]
        private readonly ColorButton butBlackBrightCustom;
        [Builder.Object]
        private readonly ColorButton butRedNormalCustom;
        [Builder.Object]
        private readonly ColorButton butRedBrightCustom;
        [Builder.Object]
        private readonly ColorButton butGreenNormalCustom;
        [Builder.Object]
        private readonly ColorButton butGreenBrightCustom;
        [Builder.Object]
        private readonly ColorButton butYellowNormalCustom;
        [Builder.Object]
        private readonly ColorButton butYellowBrightCustom;
        [Builder.Object]
        private readonly ColorButton butBlueNormalCustom;
        [Builder.Object]
        private readonly ColorButton butBlueBrightCustom;
        [Builder.Object]
        private readonly ColorButton butMagentaNormalCustom;
        [Builder.Object]
        private readonly ColorButton butMagentaBrightCustom;
        [Builder.Object]
        private readonly ColorButton butCyanNormalCustom;
        [Builder.Object]
        private readonly ColorButton butCyanBrightCustom;
        [Builder.Object]
        private readonly ColorButton butWhiteNormalCustom;
        [Builder.Object]
        private readonly ColorButton butWhiteBrightCustom;

        public SshShellConnectionSettingsTerminalView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsTerminalView")) { }

        /// <summary>
        /// Autoconnect fills the [Builder.Object] fields and hooks up handlers by name, and
        /// Translate localizes the widgets. Only after both have run can LoadSettings write into
        /// the fields.
        /// </summary>
        private SshShellConnectionSettingsTerminalView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            LoadSettings(connection);
        }

        /// <summary>
        /// Reads the selected row's enum from column COMBOBOX_INDEX_VALUE; with no active row it
        /// reports Default, so OnColorModeChange then shows the default page.
        /// </summary>
        private TerminalColorMode CurrentColorMode
        {
            get
            {
                TreeIter iter;
                if (cbColors.GetActiveIter(out iter))
                    return (TerminalColorMode)colorsStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
                return TerminalColorMode.Default;
            }
        }

        /// <summary>
        /// Copies the widgets into connection.Terminal and returns false when either combo has no
        /// active row. The checks are not done up front: if only the colors combo is empty, the
        /// reset-scroll, scrollback, password-prompt and font values have already been written when
        /// false is returned.
        /// </summary>
        public override bool Save(Connection connection)
        {
            TreeIter iter;
            // The reset-scroll combo is checked first; without an active row there, nothing at all
            // is written.
            if (!cbResetScrollOnDisplay.GetActiveIter(out iter))
                return false;
            connection.Terminal.ResetScrollOnDisplay = (DefaultBoolean)resetScrollOnDisplayStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
            connection.Terminal.MaxScrollbackLines = spinMaxScrollbackLines.ValueAsInt;
            connection.Terminal.ExpectedPasswordPrompt = txtPasswordString.Text;
            // The size is the text after the last space of the font description. The space is kept
            // in the substring, and Int32.TryParse accepts leading white space, so "Monospace 12"
            // yields " 12" and then 12. A trailing word that is not a number falls back to 10, and
            // anything above 72 is clamped to 72.
            int size;
            if (!Int32.TryParse(butFont.Font.Substring(butFont.Font.LastIndexOf(' ')), out size))
                size = 10;
            if (size > 72)
                size = 72;
            // Font and size are stored only for a monospace family. Otherwise the connection keeps
            // its previous font and size, matching the warning OnFontChange shows.
            if (butFont.FontFamily != null && butFont.FontFamily.IsMonospace)
            {
                connection.Terminal.FontSize = size;
                // FontFamily.Name carries only the family, not the size, which is why the size is
                // parsed and stored separately.
                connection.Terminal.Font = butFont.FontFamily.Name;
            }
            if (!cbColors.GetActiveIter(out iter))
                return false;
            connection.Terminal.ColorMode = (TerminalColorMode)colorsStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
            // All custom colors are saved even in Default mode, so LoadSettings later puts the
            // last edited values back into the Custom buttons.
            connection.Terminal.ColorDefaultForeground = butForegroundCustom.Rgba.ToHexColor();
            connection.Terminal.ColorDefaultBackground = butBackgroundCustom.Rgba.ToHexColor();
            connection.Terminal.ColorCursorColor = butCursorCustom.Rgba.ToHexColor();
            connection.Terminal.ColorCursorText = butCursorTextCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlack = butBlackNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlackBold = butBlackBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIRed = butRedNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIRedBold = butRedBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIGreen = butGreenNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIGreenBold = butGreenBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIYellow = butYellowNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIYellowBold = butYellowBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlue = butBlueNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIBlueBold = butBlueBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIMagenta = butMagentaNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIMagentaBold = butMagentaBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSICyan = butCyanNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSICyanBold = butCyanBrightCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIWhite = butWhiteNormalCustom.Rgba.ToHexColor();
            connection.Terminal.ColorANSIWhiteBold = butWhiteBrightCustom.Rgba.ToHexColor();

            return true;
        }

        /// <summary>
        /// Fills every widget from connection.Terminal, except the display-only color buttons,
        /// which come from the global options. The combos are filled by PopulateLocalized with a
        /// predicate comparing each value against the stored one.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            cbResetScrollOnDisplay.PopulateLocalized<DefaultBoolean>(d => d == connection.Terminal.ResetScrollOnDisplay);
            spinMaxScrollbackLines.Value = connection.Terminal.MaxScrollbackLines;
            txtPasswordString.Text = connection.Terminal.ExpectedPasswordPrompt;
            // The size string is cut by length before being joined to the family. A five-character
            // string keeps its first two characters and a four-character one keeps its first, so
            // "12.50" becomes "12" and "9.50" becomes "9"; other lengths pass through unchanged.
            // The result forms a description like "Monospace 12", which Save later splits at its
            // last space.
            string fontSizeString = connection.Terminal.FontSize.ToString();
            if (fontSizeString.Length == 5)
            {
                fontSizeString = fontSizeString.Substring(0, 2);
            }
            else if (fontSizeString.Length == 4)
            {
                fontSizeString = fontSizeString.Substring(0, 1);
            }

            butFont.Font = connection.Terminal.Font + " " + fontSizeString;
            cbColors.PopulateLocalized<TerminalColorMode>(c => c == connection.Terminal.ColorMode);

            // Reference colors from the global options, shown on the default page beside the
            // custom set.
            butForeground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultForeground);
            butBackground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultBackground);
            butCursor.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorBackground);
            butCursorText.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorForeground);
            butBlackNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlack);
            butBlackBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlack);
            butRedNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalRed);
            butRedBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightRed);
            butGreenNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalGreen);
            butGreenBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightGreen);
            butYellowNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalYellow);
            butYellowBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightYellow);
            butBlueNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlue);
            butBlueBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlue);
            butMagentaNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalMagenta);
            butMagentaBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightMagenta);
            butCyanNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalCyan);
            butCyanBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightCyan);
            butWhiteNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalWhite);
            butWhiteBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightWhite);

            // The Custom buttons take the connection's own strings. Save writes them back through
            // ToHexColor, so what gets stored is the button's color in that form rather than the
            // original text.
            butForegroundCustom.Rgba = GetColorFromString(connection.Terminal.ColorDefaultForeground);
            butBackgroundCustom.Rgba = GetColorFromString(connection.Terminal.ColorDefaultBackground);
            butCursorCustom.Rgba = GetColorFromString(connection.Terminal.ColorCursorColor);
            butCursorTextCustom.Rgba = GetColorFromString(connection.Terminal.ColorCursorText);
            butBlackNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlack);
            butBlackBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlackBold);
            butRedNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIRed);
            butRedBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIRedBold);
            butGreenNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIGreen);
            butGreenBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIGreenBold);
            butYellowNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIYellow);
            butYellowBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIYellowBold);
            butBlueNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlue);
            butBlueBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIBlueBold);
            butMagentaNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIMagenta);
            butMagentaBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIMagentaBold);
            butCyanNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSICyan);
            butCyanBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSICyanBold);
            butWhiteNormalCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIWhite);
            butWhiteBrightCustom.Rgba = GetColorFromString(connection.Terminal.ColorANSIWhiteBold);
        }

        /// <summary>
        /// Shows the warning only for a non-monospace family; with no family selected the label
        /// keeps its current visibility.
        /// </summary>
        private void OnFontChange(object sender, EventArgs args)
        {
            if (butFont.FontFamily != null)
                lblWarningNotMonospace.Visible = !butFont.FontFamily.IsMonospace;
        }

        /// <summary>
        /// Switches the stack without animation to its "default" or "custom" page, chosen by
        /// CurrentColorMode; any mode other than Default shows the custom page.
        /// </summary>
        private void OnColorModeChange(object sender, EventArgs args)
        {
            stkColors.SetVisibleChildFull(CurrentColorMode == TerminalColorMode.Default ? "default" : "custom", StackTransitionType.None);
        }

        /// <summary>
        /// Resets only the Custom buttons to fixed color strings. The connection, the color mode
        /// and the display-only buttons stay as they are until Save runs.
        /// </summary>
        private void OnRestoreDefaults(object sender, EventArgs args)
        {
             butForegroundCustom.Rgba = GetColorFromString("#BBBBBB");       
             butBackgroundCustom.Rgba = GetColorFromString("#000000");       
             butCursorCustom.Rgba = GetColorFromString("#00FF00");           
             butCursorTextCustom.Rgba = GetColorFromString("#000000");       
             butBlackNormalCustom.Rgba = GetColorFromString("#000000");       
             butBlackBrightCustom.Rgba = GetColorFromString("#555555");       
             butRedNormalCustom.Rgba = GetColorFromString("#BB0000");         
             butRedBrightCustom.Rgba = GetColorFromString("#FF5555");       
             butGreenNormalCustom.Rgba = GetColorFromString("#00BB00");       
             butGreenBrightCustom.Rgba = GetColorFromString("#55FF55");       
             butYellowNormalCustom.Rgba = GetColorFromString("#BBBB00");      
             butYellowBrightCustom.Rgba = GetColorFromString("#FFFF55");      
             butBlueNormalCustom.Rgba = GetColorFromString("#0000BB");        
             butBlueBrightCustom.Rgba = GetColorFromString("#5555FF");        
             butMagentaNormalCustom.Rgba = GetColorFromString("#BB00BB");     
             butMagentaBrightCustom.Rgba = GetColorFromString("#FF55FF");     
             butCyanNormalCustom.Rgba = GetColorFromString("#00BBBB");        
             butCyanBrightCustom.Rgba = GetColorFromString("#55FFFF");        
             butWhiteNormalCustom.Rgba = GetColorFromString("#BBBBBB");       
             butWhiteBrightCustom.Rgba = GetColorFromString("#FFFFFF");     

        }

        /// <summary>
        /// Starts from a zeroed RGBA and lets RGBA.Parse fill it. Parse's boolean result is
        /// dropped, so callers get no signal when a string is rejected.
        /// </summary>
        private Gdk.RGBA GetColorFromString(string colorInformation)
        {
            var colorRGBA = new Gdk.RGBA();
            colorRGBA.Parse(colorInformation);
            return colorRGBA;
        }
     }
}
