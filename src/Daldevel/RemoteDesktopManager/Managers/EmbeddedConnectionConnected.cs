/*
 * Holds a fixed snapshot of one open connection. The constructor stores the connection, connected
 * flag, start time, title and open mode, and fixes Index and HasEmbeddedView itself. Every
 * property is get-only, so nothing changes after construction.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class EmbeddedConnectionConnected : IEmbeddedConnectionConnected
	{
		public EmbeddedConnectionConnected(Connection connection, bool isConnected, DateTime startTime, string title, OpenConnectionMode openConnectionMode)
		{
			this.Connection = connection;
			this.IsConnected = isConnected;
			this.StartTime = startTime;
			this.Title = title;
			this.OpenConnectionMode = openConnectionMode;
			// No constructor argument sets Index, so every instance starts with -1.
			this.Index = -1;
			this.HasEmbeddedView = true;
		}

		public Connection Connection { get;}

		public bool HasEmbeddedView { get; }

		public int Index { get; }

		public bool IsConnected { get; }

		public OpenConnectionMode OpenConnectionMode { get; }

		public DateTime StartTime { get; }

		public string Title { get; }
	}
}
