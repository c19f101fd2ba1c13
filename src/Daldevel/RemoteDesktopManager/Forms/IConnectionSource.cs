using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// Something that shows entries and has a selection of them.
    /// </summary>
    public interface IConnectionSource
    {
        /// <summary>
        /// ITreeConnectionSource extends this interface with members of the tree.
        /// </summary>
        Connection CurrentConnection { get; }

        Connection[] CurrentConnections { get; }

        Connection[] CurrentConnectionsWithGroups { get; }

        string CurrentGroup { get; }

        bool IsConnectionRootSelected { get; }

        bool IsGroupSelected { get; }
    }
}
