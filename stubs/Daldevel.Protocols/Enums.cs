// Stand-in for the maker's terminal library (Daldevel.Protocols), which cannot be had: the enums that
// EmbeddedSshTerminalConnector.SetTerminal uses.
namespace Daldevel.Protocols
{
    public enum ProxyType { None, HTTP, Socks4, Socks5 }

    public enum ProxyResolveHint { LocalResolve, RemoteResolve }

    public enum KeyType { Linux, VT_100, VT_Plus, VT_400, XTerm, XTermR6 }

    public enum TriState { Auto, Enabled, Disabled }

    public enum NetworkFamilyHint { Auto, IPv4, IPv6 }
}
