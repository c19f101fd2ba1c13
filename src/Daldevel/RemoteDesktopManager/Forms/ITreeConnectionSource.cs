using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A tree of entries.
    /// </summary>
    public interface ITreeConnectionSource : IConnectionSource
    {
        Connection CurrentGroupConnection { get; }

        ITreeListNode[] CurrentSelectedNodes { get; }

        /// <summary>
        /// ITreeList and ITreeListNode declare no members, so using them needs a cast to the
        /// control's own type.
        /// </summary>
        ITreeList TreeView { get; }

        void BeginRename();

        void ExpandAll();

        void RefreshView(bool checkOnline);

        void SelectConnection(Connection connection);
    }

    /// <summary>
    /// The tree list control of the Windows version.
    /// </summary>
    public interface ITreeList
    {
    }

    public interface ITreeListNode
    {
    }
}
