/*
 * Hosts the SSH connection's settings pages in one Gtk Stack, each page built from the same
 * Connection object. Save walks the pages in the order they were added and lets each write its
 * part into the connection. It stops at the first page that fails.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Cairo;
using Client.Utils;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Client.Operations;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// View used for the SSH connection settings.
    /// </summary>
    [EditorForTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor))]
    public class SshShellConnectionSettingsView : Box, ISettingPage
    {
        [Builder.Object]
        private readonly Stack stack;

        /// <summary>
        /// Passed to every page except the private key page, which gets
        /// connection.Terminal.ToPrivateKey() instead. Save hands this same instance to each page's
        /// Save.
        /// </summary>
        private readonly Connection connection;

        public SshShellConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsView")) { }

        private SshShellConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            stack.AddTitled(new SshShellConnectionSettingsGeneralView(this.connection), "general", UIResources.gbGeneral);
            stack.AddTitled(new PrivateKeySettingsView(this.connection.Terminal.ToPrivateKey()), "privateKey", UIResources.gbPrivateKey);
            stack.AddTitled(new SshShellConnectionSettingsProxyView(this.connection), "proxy", UIResources.gbProxy);
            stack.AddTitled(new SshShellConnectionSettingsGatewayView(this.connection), "gateway", UIResources.gbGateway);
            stack.AddTitled(new SshShellConnectionSettingsAfterLoginCommandsView(this.connection), "afterLoginCommands", UIResources.gbPostLoginCommands);
            stack.AddTitled(new SshShellConnectionSettingsTerminalView(this.connection), "terminal", UIResources.gbTerminal);
            stack.AddTitled(new SshShellConnectionSettingsX11ForwardingView(this.connection), "x11Forwarding", UIResources.gbX11Forwarding);
            stack.AddTitled(new SshShellConnectionSettingsAdvancedView(this.connection), "advanced", UIResources.gbAdvanced);

            // Hack to fix missing label
            this.stack.Children[0].Visible = false;
            this.stack.Children[0].Visible = true;
            // Makes the first page, general, the one shown when the view opens.
            stack.VisibleChild = stack.Children[0];
        }

        /// <summary>
        /// Returns false at the first page whose Save fails; pages saved before it keep their
        /// changes. A child that is not a BaseSshShellConnectionSettingsView also counts as a
        /// failure, because the cast gives null and ?? turns it into false.
        /// </summary>
        public bool Save()
        {
            foreach (var child in stack.Children)
            {
                if (!((child as BaseSshShellConnectionSettingsView)?.Save(connection) ?? false))
                    return false;
            }
            return true;
        }
    }
}
