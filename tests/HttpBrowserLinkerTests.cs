/*
 * Drives the browser extension link end to end over HTTP. The fixture picks a free loopback port,
 * hands it to the linker through an environment variable, fills a reset vault with web entries
 * whose URL rules differ, starts the linker and associates a random 32-byte key. Each test then
 * posts requests through Send, which signs them with a fresh nonce and AES-encrypts the fields,
 * and reads answers back with Decrypt, which uses the nonce each response carries. xUnit builds
 * one fixture for the whole class, so every test shares the same linker, vault and association.
 * The Find theory checks the URL rules directly, without HTTP.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    /// <summary>
    /// The browser extension link started on a free localhost port over a vault in a temporary settings folder,
    /// and a browser extension associated with it.
    /// </summary>
    public class LinkerFixture : IDisposable
    {
        /// <summary>
        /// Shared by every test of the class; Dispose stops it when the class is done.
        /// </summary>
        public readonly HttpBrowserLinker Linker = new HttpBrowserLinker();
        /// <summary>
        /// 32 bytes, so Crypt runs AES-256; filled with random bytes before the association, and
        /// used by Send and Decrypt unless another key is passed.
        /// </summary>
        public readonly byte[] Key = new byte[32];
        public readonly string Url;
        /// <summary>
        /// Null while the constructor's own associate call runs, so that call goes out without an
        /// Id, without the application key and with no field encrypted.
        /// </summary>
        public readonly HttpBrowserLinkerResponse Association;

        public LinkerFixture()
        {
            // Port 0 makes the OS pick a free loopback port, which is read back and released again
            // so the linker can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Set before Start so the linker listens on the port chosen above, the same one Url
            // points at.
            Environment.SetEnvironmentVariable("RDM_HTTP_LINKER_PORT", port.ToString());
            Url = $"http://localhost:{port}/";

            TestEnvironment.Reset();
            MainFormManager.CheckRegistration();
            // These entries cover each case Find_AppliesTheUrlRules checks: a plain site with
            // credentials, an explicit port, two URLs joined by ';', a '-' prefixed path that is
            // refused, a '+' prefixed path that is required, a host regex, a full-URL regex and an
            // entry with the extension turned off.
            AddWebEntry("Intranet", "https://intranet.example.test", c => { c.DataEntry.WebUserName = "alice"; c.DataEntry.WebPassword = "s3cret"; });
            AddWebEntry("Portal", "https://portal.example.test:8443");
            AddWebEntry("Mail", "https://webmail.example.test;https://mail.example.test");
            AddWebEntry("Shop", "https://shop.example.test;-https://shop.example.test/admin");
            AddWebEntry("Sso", "https://sso.example.test;+https://sso.example.test/login");
            AddWebEntry("Nodes", null, c => { c.DataEntry.WebUrlUseRegularExpression = true; c.DataEntry.WebRegularExpression = @"^node\d+\.example\.test$"; });
            AddWebEntry("Wiki", null, c =>
            {
                c.DataEntry.WebUrlUseRegularExpression = true;
                c.DataEntry.WebRegularExpression = @"^https://wiki\.example\.test/team/";
                c.DataEntry.BrowserExtensionLinkerCompareTypeWeb = BrowserExtensionLinkerCompareType.FullURL;
            });
            // The extension is turned off for this entry only, so get-credentials on its uuid must
            // come back empty although it has a password.
            AddWebEntry("Hidden", "https://hidden.example.test", c => { c.DataEntry.WebPassword = "not for the extension"; c.DataEntry.WebEnableWebBrowserExtension = false; });

            Assert.True(Linker.Start());
            new Random().NextBytes(Key);
            // Goes through Send while Association is still null, so the key travels as plain
            // base64 next to the nonce and verifier.
            Association = Send(new HttpBrowserLinkerRequest { RequestType = "associate", Key = Convert.ToBase64String(Key) });
        }

        /// <summary>
        /// Builds a web entry from the default template, lets the caller change it, then saves it
        /// to the data source; a null url suits the entries that match by regular expression.
        /// </summary>
        private static void AddWebEntry(string name, string url, Action<Connection> set = null)
        {
            var connection = TemplateService.CreateDefaultTypeTemplate(DataEntryConnectionType.Web);
            connection.Name = name;
            connection.DataEntry.Url = url;
            set?.Invoke(connection);
            ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.Data, false);
        }

        /// <summary>
        /// Posts the request signed with the nonce (and the key given, else the associated one), encrypting the
        /// values set (all but the uuid of get-credentials); returns the answer, or null with the HTTP status in LastStatus.
        /// </summary>
        public HttpBrowserLinkerResponse Send(HttpBrowserLinkerRequest request, byte[] key = null, string applicationKey = null)
        {
            // A fresh random 16-byte IV per request; it is also sent as the nonce, and the
            // verifier is that nonce encrypted under the key with the same IV.
            var iv = new byte[16];
            new Random().NextBytes(iv);
            key = key ?? Key;
            // An Id set by the caller wins over the associated one.
            request.Id = request.Id ?? Association?.Id;
            request.Nonce = Convert.ToBase64String(iv);
            request.Verifier = Crypt(key, iv, request.Nonce, true);
            if (Association != null)
            {
                // applicationKey overrides the configured option so a test can send a wrong one
                // under a correct verifier.
                request.ApplicationKey = Crypt(key, iv, applicationKey ?? OptionManager.OptionExtension.HttpBrowserLinkerApplicationKey, true);
                // Unset properties stay null instead of being encrypted; for set-login, for
                // example, Url, Login and Password are encrypted while Uuid and Name stay null.
                var names = request.RequestType == "get-credentials" ? new[] { "Url" } : new[] { "Url", "Uuid", "Name", "Login", "Password" };
                // Properties are found by name through reflection; a name the request type lacks
                // makes GetProperty return null and the loop throw.
                foreach (var property in names.Select(typeof(HttpBrowserLinkerRequest).GetProperty))
                {
                    var value = (string)property.GetValue(request);
                    property.SetValue(request, value == null ? null : Crypt(key, iv, value, true));
                }
            }

            using (var client = new WebClient())
            {
                try
                {
                    // One JSON POST to the root URL; an HTTP error status makes UploadString throw
                    // a WebException.
                    return JsonConvert.DeserializeObject<HttpBrowserLinkerResponse>(client.UploadString(Url, JsonConvert.SerializeObject(request)));
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    // Only WebExceptions carrying an HTTP response land here; a refused connection
                    // still throws out of the test.
                    LastStatus = response.StatusCode;
                    return null;
                }
            }
        }

        /// <summary>
        /// Set only by a Send that failed with an HTTP status; successful sends leave the previous
        /// value.
        /// </summary>
        public HttpStatusCode LastStatus;

        /// <summary>
        /// Posts the body as it is and reads the answer until the program closes the connection.
        /// </summary>
        public string PostRaw(string path, string body)
        {
            // Raw TCP lets a test send bytes WebClient would not, such as truncated JSON or
            // another path; the 5-second receive timeout bounds a hang.
            using (var client = new TcpClient("localhost", new Uri(Url).Port) { ReceiveTimeout = 5000 })
            using (var stream = client.GetStream())
            {
                var request = Encoding.UTF8.GetBytes($"POST /{path} HTTP/1.1\r\nHost: localhost\r\nConnection: close\r\nContent-Length: {body.Length}\r\n\r\n{body}");
                stream.Write(request, 0, request.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// A value of the answer decrypted with its nonce.
        /// </summary>
        public string Decrypt(HttpBrowserLinkerResponse response, string value)
        {
            // The IV for decrypting a response's fields is its own nonce, not the one of the
            // request.
            return Crypt(Key, Convert.FromBase64String(response.Nonce), value, false);
        }

        /// <summary>
        /// Aes.Create uses CBC with PKCS7 padding by default; encryption turns UTF-8 text into
        /// base64 and decryption the reverse, so the same key and IV round-trip a value.
        /// </summary>
        private static string Crypt(byte[] key, byte[] iv, string value, bool encrypt)
        {
            using (var aes = Aes.Create())
            using (var transform = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv))
            {
                var input = encrypt ? Encoding.UTF8.GetBytes(value) : Convert.FromBase64String(value);
                var output = transform.TransformFinalBlock(input, 0, input.Length);
                return encrypt ? Convert.ToBase64String(output) : Encoding.UTF8.GetString(output);
            }
        }

        public void Dispose()
        {
            // Stopping the linker frees the port for the next run.
            Linker.Stop();
        }
    }

    /// <summary>
    /// All tests share the fixture's vault; set-login adds an entry under new.example.test, a host
    /// no other request or rule here matches.
    /// </summary>
    public class HttpBrowserLinkerTests : IClassFixture<LinkerFixture>
    {
        private const string IntranetUrl = "https://intranet.example.test/login";
        private readonly LinkerFixture linker;

        public HttpBrowserLinkerTests(LinkerFixture linker)
        {
            this.linker = linker;
        }

        [Fact]
        public void Associate_IsKeptAcrossARestartAndTestAssociateVerifies()
        {
            Assert.True(linker.Association.Success);
            // The server's verifier is its nonce encrypted under the associated key, so decrypting
            // it must give the nonce back.
            Assert.Equal(linker.Association.Nonce, linker.Decrypt(linker.Association, linker.Association.Verifier));

            // Reloading the options before test-associate shows the association was stored, not
            // only held in memory.
            OptionManager.Reload();
            var response = linker.Send(new HttpBrowserLinkerRequest { RequestType = "test-associate" });

            Assert.True(response.Success);
            Assert.Equal(ApplicationService.ApplicationName, response.AppName);
        }

        [Fact]
        public void GetLogins_GiveTheMatchingEntryOnly()
        {
            Assert.Equal(1, linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-logins-count", Url = IntranetUrl }).Count);
            Assert.Equal(0, linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-logins-count", Url = "https://none.example.test/" }).Count);

            var logins = linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-logins", Url = IntranetUrl });
            var login = logins.Entries.Single();
            Assert.Equal(("Intranet", "alice", "s3cret"), (linker.Decrypt(logins, login.Name), linker.Decrypt(logins, login.Login), linker.Decrypt(logins, login.Password)));
            Assert.Empty(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-logins", Url = "https://none.example.test/" }).Entries);

            // get-weblogins gives the same entry but with an empty password, flagged by
            // MustRetrievePassword.
            var webLogins = linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-weblogins", Url = IntranetUrl });
            var entry = webLogins.Entries.Single();
            Assert.Equal(("Intranet", "alice", ""), (linker.Decrypt(webLogins, entry.Name), linker.Decrypt(webLogins, entry.Login), linker.Decrypt(webLogins, entry.Password)));
            Assert.True(entry.MustRetrievePassword);
        }

        [Fact]
        public void GetAllLoginsAndGetCredentials_GiveTheEntryAndItsPassword_OnlyForTheBrowserExtensionEntries()
        {
            var all = linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-all-logins" });
            var intranet = all.Entries.Single(e => linker.Decrypt(all, e.Name) == "Intranet");
            Assert.Equal("alice", linker.Decrypt(all, intranet.Login));

            // The uuid read from get-all-logins is decrypted and sent in clear, as Send leaves
            // Uuid unencrypted for get-credentials.
            var credentials = linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-credentials", Uuid = linker.Decrypt(all, intranet.Uuid) });
            var entry = credentials.Entries.Single();
            Assert.Equal(("alice", "s3cret"), (linker.Decrypt(credentials, entry.Login), linker.Decrypt(credentials, entry.Password)));

            // The id is taken from the vault itself and sent in the hex form the request uses.
            var hidden = ConnectionService.Connections.Single(c => c.Name == "Hidden").ID.ToHexString();
            Assert.Empty(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-credentials", Uuid = hidden }).Entries);
        }

        [Fact]
        public void SetLogin_AddsAWebEntryAndSetCredentialsLogLogsItsUse()
        {
            var response = linker.Send(new HttpBrowserLinkerRequest { RequestType = "set-login", Url = "https://new.example.test/signin", Login = "bob", Password = "pw" });

            Assert.True(response.Success);
            var added = ConnectionService.ConnectionWithSubConnections.Single(c => c.Name == "https://new.example.test - bob");
            Assert.Equal(("https://new.example.test", "bob", "pw"), (added.DataEntry.Url, added.DataEntry.WebUserName, added.DataEntry.WebPassword));
            Assert.Contains(added.DataEntry.ConnectionTypeInfos, t => t.DataEntryConnectionType == DataEntryConnectionType.Web);

            linker.Send(new HttpBrowserLinkerRequest { RequestType = "set-credentials-log", Uuid = added.ID.ToHexString() });
            // The request sent the id as hex, while the log line shows the Guid in its default
            // string form inside brackets.
            Assert.Contains($"[{added.ID}] used to log in", File.ReadAllText(Path.Combine(ApplicationService.SettingsFolder, "RemoteDesktopManager.log")));
        }

        [Fact]
        public void WrongVerifierWrongApplicationKeyAndLock_GetNoData_UnknownTypeAndMalformedBodyGet400()
        {
            // A key other than the associated one makes the verifier fail; the answer still
            // arrives, only with no entries.
            Assert.Empty(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-logins", Url = IntranetUrl }, new byte[32]).Entries);
            Assert.Empty(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-logins", Url = IntranetUrl }, null, "not-the-key").Entries);
            Assert.Empty(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-all-logins" }, null, "not-the-key").Entries);

            // While locked even test-associate fails; the finally block unlocks so the tests
            // sharing this fixture are not left locked.
            LockService.Lock();
            try
            {
                Assert.False(linker.Send(new HttpBrowserLinkerRequest { RequestType = "test-associate" }).Success);
                Assert.Empty(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-all-logins" }).Entries);
            }
            finally
            {
                LockService.Unlock();
            }

            // An unknown request type gets HTTP 400, which Send reports as null with the status in
            // LastStatus.
            Assert.Null(linker.Send(new HttpBrowserLinkerRequest { RequestType = "get-everything" }));
            Assert.Equal(HttpStatusCode.BadRequest, linker.LastStatus);

            // JSON cut off mid-object gets a 400 answer instead of an unhandled handler failure.
            Assert.StartsWith("HTTP/1.1 400", linker.PostRaw("", "{\"RequestType\": \"test-associate\", \"Id\": "));
            // The pattern demands a 200 status, at least one header and nothing after the blank
            // line, so the answer body must be empty.
            Assert.Matches(@"^HTTP/1.1 200 OK\r\n(.+\r\n)+\r\n$", linker.PostRaw("GETURLDATA", ""));
            var log = Path.Combine(ApplicationService.SettingsFolder, "RemoteDesktopManager.log");
            // No request above may have written the handler's failure message; a log file that
            // does not exist counts as passing.
            Assert.False(File.Exists(log) && File.ReadAllText(log).Contains(MsgResources.RequestHandlerFailed));
        }

        [Theory]
        [InlineData("https://portal.example.test:8443/app", "Portal")]
        [InlineData("https://portal.example.test/app", null)]
        [InlineData("https://mail.example.test/inbox", "Mail")]
        [InlineData("https://shop.example.test/cart", "Shop")]
        [InlineData("https://shop.example.test/admin/users", null)]
        [InlineData("https://sso.example.test/login?next=1", "Sso")]
        [InlineData("https://sso.example.test/other", null)]
        [InlineData("https://node12.example.test/", "Nodes")]
        [InlineData("https://nodex.example.test/", null)]
        [InlineData("https://wiki.example.test/team/page", "Wiki")]
        [InlineData("https://wiki.example.test/public/page", null)]
        public void Find_AppliesTheUrlRules(string url, string expected)
        {
            // SingleOrDefault makes a URL matching two entries fail the test and no match give
            // null; portal without :8443 misses because Portal's URL names the port, and /public/
            // misses Wiki because its pattern is compared with the full URL.
            Assert.Equal(expected, HttpBrowserLinker.Find(url).SingleOrDefault()?.Name);
        }
    }
}
