/*
 * Runs an SSH session in a tab. The constructor builds the terminal, applies the entry's settings
 * and colours, and sends terminal output to the UI thread. It then starts a background thread to
 * connect. A failed connection is logged and written into the terminal. Disconnect disposes the
 * terminal.
 */
using System;
using System.Threading;
using Client.Interfaces;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    /// <summary>
    /// An SSH session in a tab: the terminal set from the entry's settings, connected in the background.
    /// </summary>
    public class EmbeddedSshTerminalView : Box, IEmbeddedView, IFormConnectionContainer
    {
        public EmbeddedSshTerminalView(EmbeddedConnectionResult result) : base(Orientation.Vertical, 0)
        {
            Connection = result.Connection;
            Terminal = new SshTerminal();
            EmbeddedSshTerminalConnector.SetTerminal(Terminal, Connection);
            Terminal.TerminalControl.ApplyColors();
            // Output can arrive on the connection thread. ThreadManager.Invoke moves each write
            // onto the UI thread. The handler is attached before the thread starts, so early
            // output is not lost.
            Terminal.Output += text => ThreadManager.Invoke(() => Terminal.TerminalControl.Write(text), true);
            PackStart(Terminal.TerminalControl, true, true, 0);

            // The constructor returns at once while connecting happens elsewhere. IsBackground
            // keeps this thread from holding the process open on exit.
            new Thread(Connect) { IsBackground = true }.Start();
        }

        public Connection Connection { get; }

        public SshTerminal Terminal { get; }

        public string Title => Connection.Name;

        public IEmbeddedView EmbeddedView => this;

        /// <summary>
        /// The SSH session has no special commands.
        /// </summary>
        public MenuItem[] GetSpecialCommands()
        {
            // An empty array, not null, so callers can loop over it without a check.
            return new MenuItem[0];
        }

        public void ExecuteSpecialCommand(string name)
        {
        }

        public void Disconnect()
        {
            Terminal.Dispose();
        }

        private void Connect()
        {
            // Catching here matters because an unhandled exception on a plain .NET thread ends the
            // process.
            try
            {
                Terminal.Connect();
            }
            catch (Exception e)
            {
                LogManager.LogDebug($"SSH connection to {Terminal.Host}:{Terminal.Port} failed: {e.Message}", DebugLevel.Error);
                ThreadManager.Invoke(() => Terminal.TerminalControl.Write("Connection failed: " + e.Message + Environment.NewLine), true);
            }
        }
    }
}
