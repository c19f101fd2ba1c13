using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Interfaces
{
    /// <summary>
    /// A session shown in a tab of the main window.
    /// </summary>
    public interface IEmbeddedView
    {
        Connection Connection { get; }

        string Title { get; }

        MenuItem[] GetSpecialCommands();

        void ExecuteSpecialCommand(string name);

        /// <summary>
        /// Ends the session.
        /// </summary>
        void Disconnect();
    }

    /// <summary>
    /// A tab page that holds an embedded view.
    /// </summary>
    public interface IFormConnectionContainer
    {
        /// <summary>
        /// Lets the main window reach the session held by a tab page.
        /// </summary>
        IEmbeddedView EmbeddedView { get; }
    }
}
