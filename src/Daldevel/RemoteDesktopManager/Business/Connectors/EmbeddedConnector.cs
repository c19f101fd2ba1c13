using System;
using System.Linq;
using System.Reflection;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Opens an entry in a tab of the main window.
    /// </summary>
    public abstract class EmbeddedConnector
    {
        /// <summary>
        /// The connector registered for the entry's type (and sub-mode); null when none is.
        /// </summary>
        public static EmbeddedConnector Find(Connection connection)
        {
            // A null descriptor matches no attribute, so the result is then null.
            var descriptor = ConnectionEditorManager.FindDescriptor(connection);
            // Scans every type of this assembly on each call. When several connectors match,
            // whichever GetTypes yields first is used. The connector needs a public parameterless
            // constructor.
            var type = Assembly.GetExecutingAssembly().GetTypes()
                .FirstOrDefault(t => typeof(EmbeddedConnector).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes<ConnectorForConnectionTypeDescriptorAttribute>().Any(a => a.Matches(descriptor, connection)));
            return type == null ? null : (EmbeddedConnector)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Shows the entry's session in a new tab, keeps it as an opened session and marks the entry connected.
        /// </summary>
        public IEmbeddedView Connect(Connection connection)
        {
            // A null view stops here, before anything is registered or marked connected.
            var view = CreateFrame(new EmbeddedConnectionResult(connection));
            if (view == null)
            {
                return null;
            }

            // One start time is shared by the connected record and the opened-session record, so
            // they agree.
            var startTime = DateTime.Now;
            EmbeddedViewManager.Add(view);
            var connected = new EmbeddedConnectionConnected(connection, true, startTime, view.Title, OpenConnectionMode.Embedded);
            OpenedConnectionManager.Add(new OpenedConnectionEmbedded(connection.ID, connection.ConnectionType, connection.ConnectionSubType, view.Title, OpenedMode.Embedded, startTime, connected));
            // Without a main window the update is skipped.
            UIService.FrmMain?.UpdateConnectedConnection(connection.ID, connection.GroupMain, null);
            return view;
        }

        protected abstract IEmbeddedView CreateFrame(EmbeddedConnectionResult result);
    }
}
