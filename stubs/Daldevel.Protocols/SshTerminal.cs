// Stand-in for the maker's SSH terminal (Daldevel.Protocols), which cannot be had: it hands the connection
// to SSH.NET (host, port, user, password or private key and passphrase, HTTP/SOCKS proxy, SSH gateway through
// a forwarded port) and runs the remote shell in its TerminalControl. The other settings are kept as set.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Daldevel.Protocols
{
    public class SshTerminal : IDisposable
    {
        private SshClient jumpClient;
        private SshClient client;
        private ShellStream shell;

        public SshTerminal()
        {
            TerminalControl = new TerminalControl();
            TerminalControl.Input += text => Send(text);
        }

        public static bool CopyAsPlainText { get; set; }

        /// <summary>
        /// Raised (on a worker thread) with what the remote shell writes, all of it and in order.
        /// </summary>
        public event Action<string> Output;

        public TerminalControl TerminalControl { get; }

        public string Host { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public SecureString Password { get; set; }
        public bool UseAgent { get; set; }
        public string KeyFilePath { get; set; }
        public string KeyData { get; set; }
        public SecureString KeyFilePassword { get; set; }
        public string JumpHost { get; set; }
        public int JumpPort { get; set; }
        public string JumpUser { get; set; }
        public SecureString JumpPassword { get; set; }
        public string JumpKeyFilePath { get; set; }
        public string JumpKeyData { get; set; }
        public SecureString JumpKeyFilePassword { get; set; }
        public ProxyType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public SecureString ProxyPassword { get; set; }
        public ProxyResolveHint ProxyResolveHint { get; set; }
        public NetworkFamilyHint InternetProtocol { get; set; }
        public bool X11Forwarding { get; set; }
        public string X11Authentication { get; set; }
        public string X11AuthorityFile { get; set; }
        public string X11Display { get; set; }
        public short VerboseLevel { get; set; }
        public bool AgentForwarding { get; set; }
        public bool TcpKeepAlive { get; set; }
        public string ExpectedPasswordPrompt { get; set; }
        public bool InteractiveAuthOnTerminal { get; set; }
        public bool LogToTerminal { get; set; }
        public int TunnelCount { get; private set; }

        public void ClearAllTunnels()
        {
            TunnelCount = 0;
        }

        /// <summary>
        /// Connects (through the gateway when set) and opens the shell; throws when it can't.
        /// </summary>
        public void Connect()
        {
            var host = Host;
            var port = Port;
            if (!string.IsNullOrEmpty(JumpHost))
            {
                jumpClient = new SshClient(CreateConnectionInfo(JumpHost, JumpPort, JumpUser, JumpPassword, JumpKeyFilePath, JumpKeyData, JumpKeyFilePassword));
                jumpClient.Connect();
                var forwarded = new ForwardedPortLocal("127.0.0.1", 0, Host, (uint)Port);
                jumpClient.AddForwardedPort(forwarded);
                forwarded.Start();
                host = "127.0.0.1";
                port = (int)forwarded.BoundPort;
            }

            client = new SshClient(CreateConnectionInfo(host, port, User, Password, KeyFilePath, KeyData, KeyFilePassword));
            if (TcpKeepAlive && TerminalControl.PingInterval > 0)
            {
                client.KeepAliveInterval = TimeSpan.FromSeconds(TerminalControl.PingInterval);
            }

            client.Connect();
            shell = client.CreateShellStream(string.IsNullOrEmpty(TerminalControl.TerminalType) ? "xterm" : TerminalControl.TerminalType, 120, 40, 0, 0, 4096);
            var reader = new StreamReader(shell, GetEncoding());
            new Thread(() =>
            {
                var buffer = new char[4096];
                int count;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Output?.Invoke(new string(buffer, 0, count));
                }

                shell = null;
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends text to the remote shell, as typed.
        /// </summary>
        public void Send(string text)
        {
            if (shell == null)
            {
                return;
            }

            shell.Write(text);
            shell.Flush();
        }

        public void Disconnect()
        {
            shell?.Dispose();
            client?.Disconnect();
            jumpClient?.Disconnect();
            shell = null;
        }

        public void Dispose()
        {
            Disconnect();
            client?.Dispose();
            jumpClient?.Dispose();
        }

        private Encoding GetEncoding()
        {
            return string.IsNullOrEmpty(TerminalControl.CodePage) || TerminalControl.CodePage.StartsWith("UTF") || TerminalControl.CodePage.StartsWith("Use") ? Encoding.UTF8 : Encoding.GetEncoding("ISO-8859-1");
        }

        private ConnectionInfo CreateConnectionInfo(string host, int port, string user, SecureString password, string keyFile, string keyData, SecureString keyPassword)
        {
            var methods = new System.Collections.Generic.List<AuthenticationMethod>();
            if (!string.IsNullOrEmpty(keyFile) || !string.IsNullOrEmpty(keyData))
            {
                var passPhrase = ToPlain(keyPassword);
                var key = !string.IsNullOrEmpty(keyData)
                    ? new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(keyData)), passPhrase)
                    : new PrivateKeyFile(keyFile, passPhrase);
                methods.Add(new PrivateKeyAuthenticationMethod(user, key));
            }

            var plainPassword = ToPlain(password);
            if (plainPassword != null)
            {
                methods.Add(new PasswordAuthenticationMethod(user, plainPassword));
                var interactive = new KeyboardInteractiveAuthenticationMethod(user);
                interactive.AuthenticationPrompt += (sender, args) =>
                {
                    foreach (var prompt in args.Prompts)
                    {
                        prompt.Response = plainPassword;
                    }
                };
                methods.Add(interactive);
            }

            if (methods.Count == 0)
            {
                methods.Add(new NoneAuthenticationMethod(user));
            }

            var proxyType = ProxyType == ProxyType.HTTP ? ProxyTypes.Http : ProxyType == ProxyType.Socks4 ? ProxyTypes.Socks4 : ProxyType == ProxyType.Socks5 ? ProxyTypes.Socks5 : ProxyTypes.None;
            return proxyType == ProxyTypes.None || string.IsNullOrEmpty(ProxyHost)
                ? new ConnectionInfo(host, port, user ?? string.Empty, methods.ToArray())
                : new ConnectionInfo(host, port, user ?? string.Empty, proxyType, ProxyHost, ProxyPort, ProxyUser, ToPlain(ProxyPassword), methods.ToArray());
        }

        private static string ToPlain(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
