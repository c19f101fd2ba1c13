/*
 * Models sessions that are open. The abstract class fixes an entry's ID, type, subtype, title,
 * mode and start time at construction, with no way to change them afterwards, and leaves closing
 * and focusing to subclasses. The interface describes a session hosted in the main window by its
 * entry, connection state, start time and title.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A session that is open.
    /// </summary>
    public abstract class OpenedConnection
    {
        /// <summary>
        /// The values are stored exactly as given; nothing here checks them.
        /// </summary>
        protected OpenedConnection(Guid connectionId, ConnectionType connectionType, string connectionSubType, string title, OpenedMode openedMode, DateTime startTime)
        {
            ConnectionID = connectionId;
            ConnectionType = connectionType;
            ConnectionSubType = connectionSubType;
            Title = title;
            OpenedMode = openedMode;
            StartTime = startTime;
        }

        public Guid ConnectionID { get; }

        public ConnectionType ConnectionType { get; }

        public string ConnectionSubType { get; }

        public string Title { get; }

        public OpenedMode OpenedMode { get; }

        public DateTime StartTime { get; }

        public abstract void Close();

        public abstract void Focus();
    }

    /// <summary>
    /// A session shown in the main window.
    /// </summary>
    public interface IEmbeddedConnectionConnected : Forms.IForm
    {
        Connection Connection { get; }

        bool IsConnected { get; }

        DateTime StartTime { get; }

        string Title { get; }
    }
}
