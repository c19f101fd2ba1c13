/*
 * Tracks an opened connection hosted in an embedded container. Closing goes through
 * EmbeddedViewService with that container, and focusing activates the container as an MDI child of
 * the main form.
 */
using System;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class OpenedConnectionEmbedded : OpenedConnection
    {
        public OpenedConnectionEmbedded(Guid connectionId, ConnectionType connectionType, string connectionSubType, string title, OpenedMode openedMode, DateTime startTime, IEmbeddedConnectionConnected embeddedContainer)
            : base(connectionId, connectionType, connectionSubType, title, openedMode, startTime)
        {
            EmbeddedContainer = embeddedContainer;
        }

        /// <summary>
        /// Set once by the constructor and used by both Close and Focus.
        /// </summary>
        public IEmbeddedConnectionConnected EmbeddedContainer { get; private set; }

        public override void Close()
        {
            EmbeddedViewService.Close(EmbeddedContainer);
        }

        public override void Focus()
        {
            UIService.FrmMain.ActivateMdiChild(EmbeddedContainer);
        }
    }
}
