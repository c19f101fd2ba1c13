/*
 * Holds the user's options and the extension settings in classes that are written to and read from
 * XML, together with a short list of recently used values. The defaults come from property
 * initializers and constructors, so options missing from the file keep those values after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's options (Options.xml in the settings folder).
    /// </summary>
    [Serializable]
    public class Options
    {
        /// <summary>
        /// Creates the lists and the terminal settings, so code reading a fresh Options never finds
        /// them null.
        /// </summary>
        public Options()
        {
            DebugLevels = new List<DebugLevel>();
            Terminal = new TerminalConnection();
        }

        /// <summary>
        /// The DefaultValue attribute lets the XML serializer omit the value when it is true, and
        /// the matching initializer restores true when the element is absent; both must change
        /// together.
        /// </summary>
        [DefaultValue(true)] public bool AutoFocusItemOnTabSelect { get; set; } = true;
        [DefaultValue(true)] public bool CheckForUpdateAtStartup { get; set; } = true;
        public bool DisableAutoUpdate { get; set; }
        public bool DisableHttpLinker { get; set; }
        public bool DisableHttpLinkerPrivateVault { get; set; }
        public bool DisableSmartAutoExpandFilter { get; set; }
        public bool EnableSessionLogging { get; set; }
        public bool FilterTreeListOnlyOnEnterKeySearchOption { get; set; }
        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }
        public bool IncludeSubConnectionsInFilter { get; set; }
        [DefaultValue(true)] public bool LoadSubConnectionInTreeView { get; set; } = true;
        public bool ShowDeprecatedEntry { get; set; }
        [DefaultValue(true)] public bool ShowSessionSectionPane { get; set; } = true;
        [DefaultValue(true)] public bool ShowTopSectionPane { get; set; } = true;
        public bool ShowTreeViewGroupLast { get; set; }
        public StartupFormState StartupFormState { get; set; }
        public TerminalCopyMode TerminalCopyMode { get; set; }

        /// <summary>
        /// The categories written to the log besides errors.
        /// </summary>
        public List<DebugLevel> DebugLevels { get; set; }

        /// <summary>
        /// The default terminal settings.
        /// </summary>
        public TerminalConnection Terminal { get; set; }

        /// <summary>
        /// Colors are "#RRGGBB" hex strings; the defaults below give normal colors at BB and bright
        /// ones at FF with 55 mixed in.
        /// </summary>
        public string SSHTerminalColorDefaultForeground { get; set; } = "#BBBBBB";
        public string SSHTerminalColorDefaultBackground { get; set; } = "#000000";
        public string SSHTerminalColorCursorBackground { get; set; } = "#00FF00";
        public string SSHTerminalColorCursorForeground { get; set; } = "#000000";
        public string SSHTerminalColorNormalBlack { get; set; } = "#000000";
        public string SSHTerminalColorBrightBlack { get; set; } = "#555555";
        public string SSHTerminalColorNormalRed { get; set; } = "#BB0000";
        public string SSHTerminalColorBrightRed { get; set; } = "#FF5555";
        public string SSHTerminalColorNormalGreen { get; set; } = "#00BB00";
        public string SSHTerminalColorBrightGreen { get; set; } = "#55FF55";
        public string SSHTerminalColorNormalYellow { get; set; } = "#BBBB00";
        public string SSHTerminalColorBrightYellow { get; set; } = "#FFFF55";
        public string SSHTerminalColorNormalBlue { get; set; } = "#0000BB";
        public string SSHTerminalColorBrightBlue { get; set; } = "#5555FF";
        public string SSHTerminalColorNormalMagenta { get; set; } = "#BB00BB";
        public string SSHTerminalColorBrightMagenta { get; set; } = "#FF55FF";
        public string SSHTerminalColorNormalCyan { get; set; } = "#00BBBB";
        public string SSHTerminalColorBrightCyan { get; set; } = "#55FFFF";
        public string SSHTerminalColorNormalWhite { get; set; } = "#BBBBBB";
        public string SSHTerminalColorBrightWhite { get; set; } = "#FFFFFF";

        /// <summary>
        /// Copies only the default and cursor colors; cursor background maps to ColorCursorColor
        /// and cursor foreground to ColorCursorText, and the sixteen palette colors are not
        /// included.
        /// </summary>
        public TerminalColorList GetSSHTerminalColorList()
        {
            return new TerminalColorList
            {
                ColorDefaultForeground = SSHTerminalColorDefaultForeground,
                ColorDefaultBackground = SSHTerminalColorDefaultBackground,
                ColorCursorColor = SSHTerminalColorCursorBackground,
                ColorCursorText = SSHTerminalColorCursorForeground
            };
        }

        /// <summary>
        /// Error always counts, even when the list is empty; any other level counts only when it is
        /// in DebugLevels. For example, with an empty list only errors are logged.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            return level == DebugLevel.Error || DebugLevels.Contains(level);
        }
    }

    /// <summary>
    /// What the application keeps beside the options (OptionExtension.xml): browser extension links, recent comments.
    /// </summary>
    [Serializable]
    public class OptionExtension
    {
        /// <summary>
        /// The constructor generates a new GUID key each time; when the extension is loaded from
        /// XML, the saved key replaces it after construction.
        /// </summary>
        public OptionExtension()
        {
            // Kept as a string, the GUID is written in its standard hyphenated form.
            HttpBrowserLinkerApplicationKey = Guid.NewGuid().ToString();
            HttpBrowserLinkerInfos = new List<HttpBrowserLinkerInfo>();
            LastOpenPromptMru = new MruList();
        }

        /// <summary>
        /// The key a browser extension sends to prove it was given access by the user.
        /// </summary>
        public string HttpBrowserLinkerApplicationKey { get; set; }

        public List<HttpBrowserLinkerInfo> HttpBrowserLinkerInfos { get; set; }

        public MruList LastOpenPromptMru { get; set; }
    }

    /// <summary>
    /// Most recently used values, the newest first.
    /// </summary>
    [Serializable]
    public class MruList
    {
        /// <summary>
        /// Caps the list at ten values.
        /// </summary>
        private const int MaxCount = 10;

        public List<string> Items { get; set; } = new List<string>();

        /// <summary>
        /// Null on an empty list rather than an exception.
        /// </summary>
        public string First => Items.Count == 0 ? null : Items[0];

        /// <summary>
        /// Moves an existing value to the front or inserts a new one there, then trims at most one
        /// item from the end. For example, adding "c" to [a, b, c] gives [c, a, b], and adding a
        /// new value to a full list of ten drops the tenth.
        /// </summary>
        public void Add(string value)
        {
            // Removes the first equal value, compared case-sensitively, so a value never appears
            // twice.
            Items.Remove(value);
            Items.Insert(0, value);
            if (Items.Count > MaxCount)
            {
                Items.RemoveAt(MaxCount);
            }
        }
    }
}
