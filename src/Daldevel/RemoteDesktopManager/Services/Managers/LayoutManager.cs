using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    /// <summary>
    /// Keeps the window layout (Layout.xml in the settings folder).
    /// </summary>
    public static class LayoutManager
    {
        private const string LayoutFileName = "Layout.xml";

        public static void SaveLayout<T>(T layout)
        {
            FileService.SaveSettingsXml(LayoutFileName, layout);
        }

        /// <summary>
        /// The layout saved last; null when none was saved.
        /// </summary>
        public static T LoadLayout<T>() where T : class
        {
            try
            {
                return FileService.LoadSettingsXml<T>(LayoutFileName);
            }
            catch (System.InvalidOperationException)
            {
                // Only an InvalidOperationException lands here. Any other failure while loading
                // still reaches the caller.
                return null;
            }
        }
    }
}
