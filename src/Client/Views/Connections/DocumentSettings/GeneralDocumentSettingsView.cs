using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.DocumentSettings
{
    /// <summary>
    /// The general page of a document: name and folder.
    /// </summary>
    public class GeneralDocumentSettingsView : BaseGeneralSettingsView
    {
        /// <summary>
        /// Adds nothing to the base page.
        /// </summary>
        public GeneralDocumentSettingsView(Connection connection, string group) : base(connection, group)
        {
        }
    }
}
