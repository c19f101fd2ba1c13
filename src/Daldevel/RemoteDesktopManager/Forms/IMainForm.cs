using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// The main window, as the application's services use it.
    /// </summary>
    public interface IMainForm
    {
        Connection CurrentConnection { get; }

        Connection CurrentConnectionWithGroup { get; }

        string CurrentGroup { get; }

        string FilterText { get; }

        Connection CurrentGroupConnection { get; }

        bool IsGroupSelected { get; }

        /// <summary>
        /// The tree in the window. CurrentGroupConnection, SelectConnection and RefreshView here
        /// match the tree's members of the same names.
        /// </summary>
        ITreeConnectionSource TreeSource { get; }

        void ActivateMdiChild(IForm form);

        void ApplyFilter();

        void Lock();

        void RefreshView(bool checkOnline);

        void SaveLayout();

        void SelectConnection(Connection connection);

        void SetControlStates();

        bool Unlock();

        /// <summary>
        /// Both update calls take the entry id, its group name and the remote application name.
        /// </summary>
        void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName);

        void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName);
    }
}
