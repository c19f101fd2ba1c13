/*
 * Loads the options and the option extension from XML in the settings folder the first time each
 * is read, keeps them in memory, and writes them back when asked.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Loads and saves the options and the option extension.
    /// </summary>
    public static class OptionManager
    {
        private const string OptionsFileName = "Options.xml";
        private const string OptionExtensionFileName = "OptionExtension.xml";

        private static Options options;
        private static OptionExtension optionExtension;

        /// <summary>
        /// When the loader returns null, fresh defaults are used but not saved until SaveOptions
        /// runs.
        /// </summary>
        public static Options Options => options ?? (options = FileService.LoadSettingsXml<Options>(OptionsFileName) ?? new Options());

        public static OptionExtension OptionExtension
        {
            get
            {
                if (optionExtension == null)
                {
                    // Unlike Options, a newly created extension is saved at once, so the
                    // application key generated in its constructor stays the same across runs.
                    optionExtension = FileService.LoadSettingsXml<OptionExtension>(OptionExtensionFileName);
                    if (optionExtension == null)
                    {
                        optionExtension = new OptionExtension();
                        SaveOptionExtension();
                    }
                }

                return optionExtension;
            }
        }

        /// <summary>
        /// Forgets what was loaded, so that the next use reads the files again.
        /// </summary>
        public static void Reload()
        {
            // The next read of Options or OptionExtension loads from disk again, so any unsaved
            // changes in memory are lost.
            options = null;
            optionExtension = null;
        }

        public static void SaveOptions(bool refreshMainForm = true)
        {
            // Going through the property means saving before any read first loads the file or
            // creates defaults.
            FileService.SaveSettingsXml(OptionsFileName, Options);
            // The main form is refreshed only once it exists, so the options can be saved during
            // startup.
            if (refreshMainForm && UIService.MainFormReady)
            {
                UIService.FrmMain.SetControlStates();
            }
        }

        public static void SaveOptionExtension()
        {
            FileService.SaveSettingsXml(OptionExtensionFileName, OptionExtension);
        }
    }
}
