using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class NativeSshManager
    {
        /// <summary>
        /// The terminal settings of a PuTTY session opened in the embedded terminal.
        /// </summary>
        public static TerminalConnection FromPuttyConnection(PuttyConnection putty)
        {
            // Only host, port, user name and password are carried over.
            return new TerminalConnection { Host = putty.Host, HostPort = putty.Port, Username = putty.Username, Password = putty.Password };
        }

        public static bool GetResetScrollOnDisplay(Connection connection)
        {
            var value = connection.Terminal.ResetScrollOnDisplay;
            // None means the entry defers to the application options.
            if (value == DefaultBoolean.None)
            {
                value = OptionManager.Options.Terminal.ResetScrollOnDisplay;
            }

            // An options value that is still None counts as false.
            return value == DefaultBoolean.True;
        }

        public static NetworkFamilyHint ToNetworkFamilyHint(this InternetProtocol internetProtocol)
        {
            switch (internetProtocol)
            {
                case InternetProtocol.IPv4: return NetworkFamilyHint.IPv4;
                case InternetProtocol.IPv6: return NetworkFamilyHint.IPv6;
                // Any other value maps to Auto.
                default: return NetworkFamilyHint.Auto;
            }
        }
    }

    public static class PrivateKeyManager
    {
        /// <summary>
        /// The private key of an entry: a credential entry's own, else the one its terminal settings name
        /// (a file or data, a credential entry of the vault or of the private vault, or the user's own); null for none.
        /// </summary>
        public static DataPrivateKey ResolvePrivateKey(Connection connection)
        {
            if (connection.ConnectionType == ConnectionType.Credential)
            {
                // A credential entry gives its own key and ignores terminal settings.
                return connection.Credentials.ToPrivateKey();
            }

            var key = connection.Terminal.ToPrivateKey();
            switch (key.PrivateKeyType)
            {
                case PrivateKeyType.File:
                case PrivateKeyType.Data:
                    return key;
                case PrivateKeyType.Keepass:
                    // The named credential entry is looked up in the vault; null when it isn't
                    // found.
                    return Kernel.ConnectionService.FindConnection(key.PrivateKeyConnectionID)?.Credentials.ToPrivateKey();
                case PrivateKeyType.Private:
                    // Here the named entry is looked up in the private vault instead.
                    return Kernel.PrivateConnectionService.FindConnection(key.PrivateKeyConnectionID)?.Credentials.ToPrivateKey();
                case PrivateKeyType.MyPersonalPrivateKeys:
                    return DataSourceManager.UserSettings.MyPersonalCredentials.ToPrivateKey();
                default:
                    return null;
            }
        }
    }
}
