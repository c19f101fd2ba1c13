using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.RootSettings
{
    /// <summary>
    /// The general page of the data source's root: the name shown at the top of the tree.
    /// </summary>
    public class RootGeneralSettingsView : BaseGeneralSettingsView
    {
        /// <summary>
        /// isNew has no effect: the base always receives an empty string and false.
        /// </summary>
        public RootGeneralSettingsView(Connection connection, bool isNew) : base(connection, string.Empty, false)
        {
        }
    }
}
