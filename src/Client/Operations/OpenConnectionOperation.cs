/*
 * Runs the open steps in order and returns null at the first one that declines. The steps are: a
 * null or group entry, a prompt window not answered with Ok, a cancelled open comment, or no
 * embedded connector for the prepared entry. Only when every step passes is the connector's view
 * returned.
 */
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Operations
{
    /// <summary>
    /// Opens an entry: its before-connection prompt, its open comment, its credentials, then its connector.
    /// </summary>
    public static class OpenConnectionOperation
    {
        /// <summary>
        /// The view of the session opened; null when the entry was not opened.
        /// </summary>
        public static IEmbeddedView Run(Connection connection)
        {
            if (connection == null || connection.ConnectionType == ConnectionType.Group)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(connection.Events.BeforeConnectionPromptMessage))
            {
                var prompt = new BeforeConnectionPromptMessageWindow(connection.Events);
                try
                {
                    // Any response other than Ok, including closing the window, stops the open.
                    if (prompt.Run() != (int)ResponseType.Ok)
                    {
                        return null;
                    }
                }
                finally
                {
                    // This is in a finally block so the prompt window is destroyed whether it
                    // returns Ok, returns another response, or throws.
                    prompt.Destroy();
                }
            }

            UIService.ShowOpenConnectionComment(connection, false, out var cancelled);
            if (cancelled)
            {
                return null;
            }

            // Prepare receives the original entry. Only its result goes to the connector lookup
            // and to Connect. A null result falls through to the same message as a missing
            // connector.
            var prepared = ConnectionService.Prepare(connection, true, true, true, true, true, true, CredentialResolveMode.Password);
            var connector = prepared == null ? null : EmbeddedConnector.Find(prepared);
            if (connector == null)
            {
                // The message uses the original entry's name, because prepared may be null here.
                UIService.ShowMessage($"{connection.Name} can't be opened in this client.");
                return null;
            }

            return connector.Connect(prepared);
        }
    }
}
