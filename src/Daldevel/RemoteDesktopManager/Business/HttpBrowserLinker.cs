/*
 * Runs a localhost HTTP endpoint that browser extensions call to pair with the application, look
 * up stored web credentials for a page URL, fetch or save logins, and record credential use.
 * StartHttp registers handlers keyed by request type, starts an HttpListener, and launches a
 * background thread (Run) that waits for each incoming context in turn. DoRequestHandler parses
 * each context body as JSON, and ProcessRequest passes it to the handler registered for its
 * RequestType. Every handler except associate calls VerifyRequest before decrypting anything,
 * because that check loads the stored pairing key and the request nonce into the per-request Aes
 * that later decrypts request fields and encrypts response fields. URL-to-entry matching runs
 * through SearchEntries, GetMatches and FindMatchingEntries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Core.Graphics;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets callers in another application domain or remoting
	/// channel use the instance by reference rather than by a serialized copy.
	/// </summary>
	public sealed class HttpBrowserLinker : MarshalByRefObject, IHttpBrowserLinker
	{
		public const string ChannelClientName = "PVMLinkerClient";
		public const string ChannelServerName = "PVMLinkerChannel";
		public const string ChannelServerPath = "PVMLinkerRemoteObject";

		#region Private methods

		/// <summary>
		/// Returns the entries a page may log into. It uses the decrypted submit URL, or the page
		/// URL when there is none, runs the public URL search, and then narrows the result by
		/// shortcut status, execute rights, realm, and host containment. It needs an Aes whose key
		/// and IV were already set by VerifyRequest.
		/// </summary>
		private static Connection[] FindMatchingEntries(HttpBrowserLinkerRequest request, Aes aes)
		{
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("FindMatchingEntries", DebugLevel.HttpBrowserLinker);
			}

			string decryptedRealm = null;
			var connectionList = new List<Connection>();

			// verify the url
			string host;
			string decryptedSubmitUrl = null;
			// A submit URL that is missing or cannot be decrypted is ignored on purpose here, so
			// the page URL can be used below.
			try
            {
				decryptedSubmitUrl = Decrypt(request.SubmitUrl, aes);
            }
			catch
            {
            }

			try
            {
				// Decrypt returns an empty string for a null or empty field, so this branch covers
				// both an absent submit URL and a failed decryption.
				if (string.IsNullOrEmpty(decryptedSubmitUrl))
				{
					decryptedSubmitUrl = Decrypt(request.Url, aes);
				}
				// If the page URL cannot be decrypted, or GetHost or GetPort throws, the catch
				// below returns an empty array rather than failing the whole request.
				host = GetHost(decryptedSubmitUrl);
				var port = GetPort(decryptedSubmitUrl);
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
					LogManager.LogDebug($"\r\n\tRequest: {decryptedSubmitUrl}\r\n\tHost: {host}\r\n\tPort: {port}", DebugLevel.HttpBrowserLinker);
			}
			catch
			{
				return connectionList.ToArray(); // invalid
			}

			// The realm is only decrypted when sent. While it stays null, the realm filter in the
			// loop is skipped.
			if (request.Realm != null)
			{
				decryptedRealm = Decrypt(request.Realm, aes);
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
					LogManager.LogDebug($"FindMatchingEntries\r\realm: {decryptedRealm}", DebugLevel.HttpBrowserLinker);
			}

			//URL filtering
			connectionList = SearchEntries(decryptedSubmitUrl).ToList();

			// The returned list is built separately from connectionList, because connectionList
			// holds every URL match before the per-entry filters run.
			var entries = new List<Connection>();

			foreach (Connection connection in connectionList)
			{
				// Shortcut entries count only at their root. Children of a non-root shortcut are
				// also dropped, so one shortcut tree yields at most its root.
				if (connection.IsShortcut && !connection.IsShortcutRoot) continue;
				if (connection.Parent?.IsShortcut == true && !connection.Parent.IsShortcutRoot) continue;

				// Entries the current user's roles do not allow to execute never reach the
				// browser.
				if (SecurityRoleManager.CanExecute(connection) != CanExecuteResult.Allowed) continue;

				var name = connection.Name;

				// The pairing record is looked up by request id on every pass. If its stored realm
				// differs from the decrypted request realm, every entry is skipped, so the whole
				// result is empty.
				var httpBrowserLinkerInfo = HttpBrowserLinkerInfoManager.GetHttpBrowserLinkerInfo(new Guid(request.Id));

				if (decryptedRealm != null && httpBrowserLinkerInfo != null && httpBrowserLinkerInfo.Realm != decryptedRealm) continue;

				// Regex-based entries are kept without further checks, because GetMatches has
				// already tested their pattern against the URL.
				if (connection.DataEntry.UrlUseRegularExpression || connection.DataEntry.WebUrlUseRegularExpression ||
				    connection.Web.UseRegularExpression)
				{
					entries.Add(connection);
					continue;
				}

				// Attempting to match using the title
				var urls = GetUrl(connection).Split(';');
				for (var i = 0; i < urls.Length; i++)
				{
					var entryUrl = urls[i];

					string resolvedEntryUrl = null;
					// Variable replacement runs through ThreadManager.Invoke. resolvedEntryUrl
					// stays null if nothing is assigned, and the null checks below handle that
					// case.
					ThreadManager.Invoke(() => { resolvedEntryUrl = VariableManager.ReplaceVariables(entryUrl, connection); }, false, false);
					if (resolvedEntryUrl != null)
					{
						if (resolvedEntryUrl.StartsWith("http://") || resolvedEntryUrl.StartsWith("https://"))
						{
							try
							{
								var uri = new Uri(resolvedEntryUrl);
								// This is substring containment, not equality. For example, a
								// request host of mail.example.com matches an entry URL whose host
								// is example.com.
								if (host.Contains(uri.Host))
								{
									entries.Add(connection);
									break;
								}
							}
							catch (Exception)
							{
							}
						}
					}

					// When no absolute URL matched, the connection name or the raw resolved URL
					// text may still be contained in the request host, such as an entry named
					// example.com.
					if (host.Contains(name) || (resolvedEntryUrl != null && host.Contains(resolvedEntryUrl)))
					{
						entries.Add(connection);
						break;
					}
				}
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug($"FindMatchingEntries : Found {entries.Count} entries", DebugLevel.HttpBrowserLinker);
			}

			return entries.ToArray();
		}

		private static string GetHost(string uri)
		{
			string host = uri;
			try
			{
				var u = new Uri(uri);
				if (u.HostNameType == UriHostNameType.Unknown)
				{
					host = uri.Split(':')[0];
				}
				else
				{
					host = u.Host;
				}
			}
			catch
			{
			}

			return host;
		}

		// Returns all the entries that match the provided URL
		private static Connection[] GetMatches(Connection[] entries, string url)
		{
			// Filters entries against a URL by host and port, by regex, and by the + and - markers
			// in the entry URL list. A null or empty URL, or one with no host, gives an empty
			// result.
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				LogManager.LogDebug($"GetMatches: {entries.Length} entries", DebugLevel.HttpBrowserLinker);

			if (string.IsNullOrEmpty(url))
			{
				return new Connection[] { };
			}

			// Both the request URL and each entry URL are lowercased, so host comparisons and
			// Contains checks ignore case. Regex patterns, however, are matched against the
			// lowercased URL.
			url = url.ToLower();
			string host = GetHost(url);
			int port = GetPort(url);

			if (string.IsNullOrEmpty(host))
			{
				return new Connection[] { };
			}

			var resolvedConnections = new List<Connection>();
			// Each entry is replaced by a copy with its variables applied, through
			// ThreadManager.Invoke. The matching below works on these copies, so the copies are
			// what get returned.
			foreach (var connection in entries)
			{
				ThreadManager.Invoke(() =>
				{
					var sub = VariableManager.ApplyVariables(true, false, connection);
					resolvedConnections.Add(sub);
				}, false, false);
			}

			var ret = resolvedConnections
				.Select(s => new { Connection = s, Url = GetUrl(s).ToLower() })
				.Where(s => s.Url.Contains(host) || s.Connection.DataEntry.WebUrlUseRegularExpression || s.Connection.DataEntry.UrlUseRegularExpression || s.Connection.Web.UseRegularExpression)
				.Select(s => new { s.Connection, s.Url, Split = s.Url.Split(';').Select(c => c.Trim()) })
				.Select(c => new { c.Connection, Urls = c.Split.Where(x => !string.IsNullOrEmpty(x)).Select(x => x.StartsWith("-") || x.StartsWith("+") ? x.Substring(1) : x).ToList(), Ignores = c.Split.Where(x => x.StartsWith("-")).Select(x => x.Substring(1)).ToList(), Exact = c.Split.Where(x => x.StartsWith("+")).Select(x => x.Substring(1)).ToList(), IsRegex = c.Connection.DataEntry.WebUrlUseRegularExpression || c.Connection.DataEntry.UrlUseRegularExpression || c.Connection.Web.UseRegularExpression })
				.Select(c => new { match = c, HostAndPorts = c.IsRegex ? new[] { new HostAndPort { Host = GetRegexHost(c.Connection) } } : c.Urls.Select(u => new HostAndPort { Host = GetHost(u), Port = GetPort(u) }).ToArray() })
				.Where(u => u.HostAndPorts.Any(f => !u.match.IsRegex ? f.Host == host && f.Port == port : RegexMatch(u.match.Connection, f.Host, url, host)))
				.Select(d => d.match)
				.Where(f => !f.Exact.Any() || (!f.IsRegex ? f.Exact.Any(url.Contains) : f.Exact.Any(s => Regex.IsMatch(url, s))))
				.Where(f => !f.IsRegex ? !f.Ignores.Any(url.Contains) : !f.Ignores.Any(s => Regex.IsMatch(url, s)))
				.Select(c => c.Connection);

			return ret.ToArray();
		}

		/// <summary>
		/// Pairs a host with a port from GetPort, where -1 means the scheme's default port. Regex
		/// entries leave Port at zero and never compare it.
		/// </summary>
		private class HostAndPort
		{
			public string Host { get; set; }
			public int Port { get; set; }
		}

		private static int GetPort(string uri)
		{
			try
			{
				var u = new Uri(uri);
				if (u.HostNameType == UriHostNameType.Unknown)
				{
					return Kernel.HelperService.ExtractPort(uri);
				}
				else
				{
					if (u.IsDefaultPort)
						return -1;

					return u.Port;
				}
			}
			catch
			{
			}

			return Kernel.HelperService.ExtractPort(uri);
		}

		/// <summary>
		/// Chooses the pattern for regex matching. Web connections use their own expression. Data
		/// entries prefer the web expression when they have a Web subtype, then the credentials
		/// expression when they have a Credentials subtype, and otherwise fall back to the entry
		/// URL used as the pattern.
		/// </summary>
		private static string GetRegexHost(Connection connection)
		{
			if (connection.ConnectionType == ConnectionType.Web)
			{
				return connection.Web.RegularExpression;
			}

			var isSubTypeWeb = connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.Web);
			var isSubTypeCredentials = connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.Credentials);

			if (isSubTypeWeb && !string.IsNullOrEmpty(connection.DataEntry.WebRegularExpression))
			{
				return connection.DataEntry.WebRegularExpression;
			}

			if (isSubTypeCredentials && !string.IsNullOrEmpty(connection.DataEntry.RegularExpression))
			{
				return connection.DataEntry.RegularExpression;
			}

			return connection.DataEntry.Url;
		}

		/// <summary>
		/// Returns the connection's URL with variables replaced, on the thread chosen by
		/// ThreadManager. If the delegate does not assign, the result stays an empty string.
		/// </summary>
		private static string GetUrl(Connection connection)
		{
			string url = string.Empty;
			ThreadManager.Invoke(() =>
			{
				url = VariableManager.ReplaceVariables(ConnectionDefinitionManager.GetUrl(connection), connection);
			}, false, false);
			return url;
		}

		private static string GetURLWithoutPath(string uri)
		{
			string url = uri;
			try
			{
				var u = new Uri(uri);
				if (u.HostNameType != UriHostNameType.Unknown)
				{
					url = u.GetLeftPart(UriPartial.Authority);
				}
			}
			catch
			{
			}

			return url;
		}

		/// <summary>
		/// This serializer leaves out null properties and properties holding default values. For
		/// example, a false Success or a zero Count does not appear in the JSON body.
		/// </summary>
		private static JsonSerializer NewJsonSerializer()
		{
			return JsonSerializer.Create(new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore });
		}

		/// <summary>
		/// Asks the UI to refresh after an entry is saved, running through ThreadManager so the
		/// view is touched from the right context.
		/// </summary>
		private static void RefreshView()
		{
			ThreadManager.Invoke(() => Kernel.UIService.RefreshView(), false, false);
		}

		/// <summary>
		/// The listener callback for one request. The stopped check matters because StopHttp aborts
		/// the listener, and that can still complete a pending context.
		/// </summary>
		private void DoRequestHandler(IAsyncResult r)
		{
			if (stopped)
			{
				return;
			}

			var httpListener = (HttpListener)r.AsyncState;
			var ctx = httpListener.EndGetContext(r);
			var req = ctx.Request;
			var resp = ctx.Response;

			// While the connection service is not ready, every request gets 503 with no body.
			if (Kernel.ConnectionService.IsReady)
			{
				var sw = new StringWriter();

				// The path check is case-insensitive and ignores everything before the suffix.
				if (req.Url.AbsolutePath.ToUpperInvariant().EndsWith("GETURLDATA"))
				{
					resp.ContentType = "text/html";
					var resStr = sw.ToString();
					var buffer = System.Text.Encoding.UTF8.GetBytes(resStr);
					resp.ContentLength64 = buffer.Length;
					resp.OutputStream.Write(buffer, 0, buffer.Length);
					resp.Close();
					return;
				}

				// continue with normal request
				var js = NewJsonSerializer();

				HttpBrowserLinkerRequest httpBrowserLinkerRequest = null;
				// The status is set before any body bytes are written, because HttpListener sends
				// headers with the first write. Later status changes must also come before a
				// write.
				resp.StatusCode = (int)HttpStatusCode.OK;

				using (JsonTextReader sr = new JsonTextReader(new StreamReader(req.InputStream)))
				{
					try
					{
						// A malformed body gets 400 with the exception text. The request stays
						// null, so ProcessRequest is skipped and only that error text is sent.
						httpBrowserLinkerRequest = js.Deserialize<HttpBrowserLinkerRequest>(sr);
					}
					catch (JsonException e)
					{
						var buffer = System.Text.Encoding.UTF8.GetBytes(e + string.Empty);
						resp.StatusCode = (int)HttpStatusCode.BadRequest;
						resp.ContentLength64 = buffer.Length;
						resp.OutputStream.Write(buffer, 0, buffer.Length);
					}
				}

				HttpBrowserLinkerResponse res = null;
				if (httpBrowserLinkerRequest != null)
				{
					res = ProcessRequest(httpBrowserLinkerRequest, resp);
				}

				// A response object is written whenever the body was parsed, even when the handler
				// rejected the request and left Success unset.
				if (res != null)
				{
					resp.ContentType = "application/json";
					js.Serialize(sw, res);
					var s = sw.ToString();
					var buffer = System.Text.Encoding.UTF8.GetBytes(s);
					resp.ContentLength64 = buffer.Length;
					resp.OutputStream.Write(buffer, 0, buffer.Length);
				}
			}
			else
			{
				resp.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
			}

			// Both the output stream and the response are closed on every path that reaches here.
			// The early URL-data branch closes on its own.
			resp.OutputStream.Close();
			resp.Close();
		}

		/// <summary>
		/// Returns every browser-enabled entry with its login and form field names but no password.
		/// This requires the HTTP integration access right, a verified request, and a matching
		/// application key. No URL matching is applied.
		/// </summary>
		private void GetAllLoginsHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse resp, Aes aes)
		{
			//Test Security
			if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser(), UserHasAccessMode.HttpIntegration))
			{
				LogManager.LogDebug("GetAllLoginsHandler: User doesn't have access to WebLogin", DebugLevel.Error);
				return;
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("GetAllLoginsHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			// The application key in the request must decrypt to the key held in the options.
			// Otherwise the handler returns with Success left false.
			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				LogManager.LogDebug("GetAllLoginsHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				return;
			}

			var entries = SearchEntries().ToList();
			foreach (var connection in entries)
			{
				var name = connection.Name;
				// GetCredentials may show a message prompt for each entry and prepares each
				// connection, so a large vault makes this call slow.
				var cred = GetCredentials(connection);
				var uuid = connection.ID.ToHexString();

				var responseEntry = new HttpBrowserLinkerResponseEntry
				{
					Name = name,
					Login = cred.Username,
					Uuid = uuid,
					PasswordHtmlElementName = cred.PasswordElementName,
					UsernameHtmlElementName = cred.UsernameElementName,
					SubmitHtmlElementName = cred.SubmitElementName,
					DomainHtmlElementName = cred.DomainElementName,
					CustomJavascript = cred.CustomJavaScript,
					WebCustomAutoFillHtmlItem = cred.WebCustomAutoFillHtmlItem
				};
				resp.Entries.Add(responseEntry);
			}

			// The verifier is generated before the entries are encrypted, because
			// SetResponseVerifier replaces the IV and the entries must be encrypted under the IV
			// that goes out as Nonce.
			resp.Success = true;
			resp.Id = request.Id;
			SetResponseVerifier(resp, aes);

			// Encrypt turns a null string into an exception from UTF8.GetBytes, so each field
			// encrypted here must be non-null. ProcessRequest turns such an exception into a 400.
			foreach (var entry in resp.Entries)
			{
				entry.Name = Encrypt(entry.Name, aes);
				entry.Login = Encrypt(entry.Login, aes);
				entry.Uuid = Encrypt(entry.Uuid, aes);

				if (entry.WebCustomAutoFillHtmlItem != null)
				{
					foreach (var item in entry.WebCustomAutoFillHtmlItem)
					{
						item.FormID = Encrypt(item.FormID, aes);
						item.HtmlControlID = Encrypt(item.HtmlControlID, aes);
						item.InputType = Encrypt(item.InputType, aes);
						item.Name = Encrypt(item.Name, aes);
						item.Value = Encrypt(item.Value, aes);
					}
				}
			}
		}

		/// <summary>
		/// Tests the entry's pattern against the full lowercased URL or only its host, depending on
		/// the entry's compare setting. An invalid pattern is logged at debug level and counts as
		/// no match.
		/// </summary>
		private static bool RegexMatch(Connection connection, string connectionHost, string url, string host)
		{
			try
			{
				return Regex.IsMatch(ShouldCompareRegexWithFullURL(connection) ? url : host, connectionHost);
			}
			catch (Exception e)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug($"RegexMatch: Invalid regex - {e.Message}", DebugLevel.HttpBrowserLinker);
				}

				return false;
			}
		}

		/// <summary>
		/// Collects the browser-enabled entries from the main data source, and adds the private
		/// vault's entries unless linking to it is disabled or the vault is unsupported.
		/// </summary>
		private static Connection[] SearchEntries()
		{
			var resultList = Kernel.ConnectionService.ConnectionWithSubConnections.ToList();

			// This same condition decides PrivateVaultSupported in GetBrowserLinkerCapabilities,
			// so the search scope and the advertised capability agree.
			if (!Kernel.OptionService.Options.DisableHttpLinkerPrivateVault && Kernel.PrivateConnectionService.IsSupported)
			{
				resultList = resultList.Concat(Kernel.PrivateConnectionService.ConnectionWithSubConnections).ToList();
			}

			return SearchEntries(resultList);
		}

		/// <summary>
		/// Keeps only entries that opted in to the browser extension. Data entries qualify through
		/// their Web subtype flag or their Credentials subtype flag, and Web, ILO and IDrac
		/// connections qualify through their own flag.
		/// </summary>
		private static Connection[] SearchEntries(IEnumerable<Connection> list)
		{
			var ret = list.Where(c =>
				{
					if (c.ConnectionType == ConnectionType.ConnectionDataEntry && c.DataEntry.ConnectionTypes.Any(ct => ct.DataEntryConnectionType == DataEntryConnectionType.Web) && c.DataEntry.WebEnableWebBrowserExtension) return true;
					if (c.ConnectionType == ConnectionType.ConnectionDataEntry && c.DataEntry.ConnectionTypes.Any(ct => ct.DataEntryConnectionType == DataEntryConnectionType.Credentials) && c.DataEntry.EnableWebBrowserExtension) return true;
					if (c.ConnectionType == ConnectionType.Web && c.Web.EnableWebBrowserExtension) return true;
					if (c.ConnectionType == ConnectionType.ILO && c.ILO.EnableWebBrowserExtension) return true;
					if (c.ConnectionType == ConnectionType.IDrac && c.IDrac.EnableWebBrowserExtension) return true;
					return false;

				});

			return ret.ToArray();
		}

		/// <summary>
		/// Pairs a new extension. The verifier must decrypt under the key sent in this same
		/// request, and that key and the realm are then stored under a fresh id that later requests
		/// must send back.
		/// </summary>
		private static void AssociateHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
		{
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("AssociateHandler", DebugLevel.HttpBrowserLinker);
			}

			// Here the key comes from the request itself rather than from a stored pairing, which
			// is why VerifyRequest cannot be used yet.
			if (!TestRequestVerifier(request, aes, request.Key))
			{
				return;
			}

			var id = Guid.NewGuid();
			var loginInfo = new HttpBrowserLinkerInfo()
			{
				Id = id,
				AesKey = request.Key,
				Realm = request.Realm
			};

			// The realm is stored as received and not decrypted. FindMatchingEntries later
			// compares it with decrypted realms.
			HttpBrowserLinkerInfoManager.AddHttpBrowserLinkerInfo(loginInfo);

			// set return values
			response.Id = id.ToString();
			response.Success = true;
			response.AppName = Kernel.ApplicationService.ApplicationName;
			response.Version = Kernel.SystemService.AssemblyVersion;
			response.Capabilities = GetBrowserLinkerCapabilities();
			// This replaces the IV on the Aes that still holds the new key, so the client can
			// check the reply with the key it sent.
			SetResponseVerifier(response, aes);
		}

		/// <summary>
		/// Decodes Base64 and decrypts with the Key and IV currently on the cipher. A null or empty
		/// input returns an empty string without touching the cipher.
		/// </summary>
		private static string Decrypt(string input, Aes cipher)
		{
			if (string.IsNullOrEmpty(input))
			{
				return string.Empty;
			}

			var inputBytes = input.DecodeBase64();
			using (var decryptor = cipher.CreateDecryptor())
			{
				var outputBytes = decryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
				return Encoding.UTF8.GetString(outputBytes);
			}
		}

		/// <summary>
		/// Encrypts UTF-8 bytes with the cipher's current Key and IV and returns Base64. The input
		/// must not be null.
		/// </summary>
		private static string Encrypt(string input, Aes cipher)
		{
			var sourceBytes = Encoding.UTF8.GetBytes(input);
			using (var encryptor = cipher.CreateEncryptor())
			{
				var output = encryptor.TransformFinalBlock(sourceBytes, 0, sourceBytes.Length);
				return output.EncodeBase64();
			}
		}

		/// <summary>
		/// Returns the full secret set for one entry, named by the hex Uuid in the request. The
		/// entry must still be browser-enabled and executable by the current user, or nothing is
		/// returned.
		/// </summary>
		private void GetCredentialsHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse resp, Aes aes)
		{
			//Test Security
			if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser(), UserHasAccessMode.HttpIntegration))
			{
				LogManager.LogDebug("GetCredentialsHandler: User doesn't have access to WebLogin", DebugLevel.Error);
				return;
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("GetCredentialsHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				LogManager.LogDebug("GetCredentialsHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				return;
			}

			// The Uuid is read here as plain hex, without Decrypt, unlike the set handlers, which
			// decrypt it first.
			var c = FindConnection(request.Uuid.FromHexString());
			// Checking membership in SearchEntries stops a client from fetching an entry that has
			// not opted in to the browser extension, even when it knows the id.
			if (!SearchEntries().Contains(c) || SecurityRoleManager.CanExecute(c) != CanExecuteResult.Allowed)
			{
				return;
			}

			var cred = GetCredentials(c);

			var uuid = c.ID.ToHexString();
			var name = c.Name;

			var responseEntry = new HttpBrowserLinkerResponseEntry
			{
				Name = name,
				Icon = cred.Icon,
				Login = cred.Username,
				Password = cred.Password,
				Otp = cred.Otp,
				Uuid = uuid,
				UsernameHtmlElementName = cred.UsernameElementName,
				SubmitHtmlElementName = cred.SubmitElementName,
				PasswordHtmlElementName = cred.PasswordElementName,
				DomainHtmlElementName = cred.DomainElementName,
				OtpHtmlElementName = cred.OtpHtmlElementName,
				Domain = cred.Domain,
				CustomJavascript = cred.CustomJavaScript,
				WebCustomAutoFillHtmlItem = cred.WebCustomAutoFillHtmlItem
			};

			// The verifier is set before the encryption loop so that password and OTP are
			// encrypted under the IV sent as Nonce.
			resp.Entries.Add(responseEntry);
			resp.Success = true;
			resp.Id = request.Id;
			SetResponseVerifier(resp, aes);

			foreach (var entry in resp.Entries)
			{
				entry.Name = Encrypt(entry.Name, aes);
				entry.Login = Encrypt(entry.Login, aes);
				entry.Uuid = Encrypt(entry.Uuid, aes);
				entry.Password = Encrypt(entry.Password, aes);
				entry.Otp = Encrypt(entry.Otp, aes);

				if (entry.WebCustomAutoFillHtmlItem != null)
				{
					foreach (var item in entry.WebCustomAutoFillHtmlItem)
					{
						item.FormID = Encrypt(item.FormID, aes);
						item.HtmlControlID = Encrypt(item.HtmlControlID, aes);
						item.InputType = Encrypt(item.InputType, aes);
						item.Name = Encrypt(item.Name, aes);
						item.Value = Encrypt(item.Value, aes);
					}
				}
			}
		}

		/// <summary>
		/// Reports how many entries match the page. No credentials are read and no prompt is shown.
		/// </summary>
		private void GetLoginsCountHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse resp, Aes aes)
		{
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("GetLoginsCountHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				LogManager.LogDebug("GetLoginsCountHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				return;
			}

			resp.Success = true;
			resp.Id = request.Id;

			var entries = FindMatchingEntries(request, aes);
			// FindMatchingEntries always returns an array in the shown paths, so the null branch
			// only guards the count.
			resp.Count = entries != null ? entries.Length : 0;

			SetResponseVerifier(resp, aes);
		}

		/// <summary>
		/// Returns at most one entry with its password. When several match, the user picks one.
		/// When none match, or the app is locked, the response keeps Success false and carries no
		/// verifier.
		/// </summary>
		private void GetLoginsHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse resp, Aes aes)
		{
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("GetLoginsHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				LogManager.LogDebug("GetLoginsHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				return;
			}

			var entries = FindMatchingEntries(request, aes);

			// GetSingleConnection can show a selection dialog, so this request can block until the
			// user answers.
			var entry = GetSingleConnection(entries);

			if (entry == null)
			{
				entries = new Connection[0];
			}
			else
			{
				entries = new Connection[] { entry };
			}


			if (entries.Length != 0)
			{
				foreach (var connection in entries)
				{
					var name = connection.Name;
					var cred = GetCredentials(connection);
					var uuid = connection.ID.ToHexString();

					var responseEntry = new HttpBrowserLinkerResponseEntry
					{
						Name = name,
						Login = cred.Username,
						Password = cred.Password,
						Uuid = uuid,
						UsernameHtmlElementName = cred.UsernameElementName,
						SubmitHtmlElementName = cred.SubmitElementName,
						PasswordHtmlElementName = cred.PasswordElementName,
						DomainHtmlElementName = cred.DomainElementName,
						Domain = cred.Domain,
						CustomJavascript = cred.CustomJavaScript,
					};
					resp.Entries.Add(responseEntry);
				}

				resp.Success = true;
				resp.Id = request.Id;
				SetResponseVerifier(resp, aes);

				// Only name, login, uuid and password are encrypted here, because this handler
				// fills neither OTP nor custom auto-fill items.
				foreach (var responseEntry in resp.Entries)
				{
					responseEntry.Name = Encrypt(responseEntry.Name, aes);
					responseEntry.Login = Encrypt(responseEntry.Login, aes);
					responseEntry.Uuid = Encrypt(responseEntry.Uuid, aes);
					responseEntry.Password = Encrypt(responseEntry.Password, aes);
				}
			}
		}

		/// <summary>
		/// Returns an empty string when the web browser service gives no OTP result.
		/// </summary>
		private string GetOtpCode(IWebConnection webConnection)
		{
			var otpResult = Kernel.WebBrowserService.GetOtpResult(webConnection);

			if (otpResult is null) return string.Empty;

			return otpResult.Code;
		}

		/// <summary>
		/// Carries plain-text values from a connection to the response builders before they are
		/// encrypted. Fields a connection type does not set stay null.
		/// </summary>
		private class WebCredential
		{
			public string CustomJavaScript { get; set; }
			public string Domain { get; set; }
			public string DomainElementName { get; set; }
			public string Icon { get; set; }
			public string Otp { get; set; }
			public string OtpHtmlElementName { get; set; }
			public string Password { get; set; }
			public string PasswordElementName { get; set; }
			public string SubmitElementName { get; set; }
			public string Username { get; set; }
			public string UsernameElementName { get; set; }
			public WebCredentialCustomAutoFillHtmlItem[] WebCustomAutoFillHtmlItem { get; set; }
		}

		/// <summary>
		/// Reads real secrets from a prepared copy of the connection. A cancelled open-session
		/// prompt returns an object whose fields are all null.
		/// </summary>
		private WebCredential GetCredentials(Connection connection)
		{
			// This may ask the user for an open-session comment. The comment is then recorded
			// through SuppliedLoginCredentials before any secrets are read.
			var openSessionComment = Kernel.ConnectionService.GetMessageOpenSessionFormBrowserExtension(connection, out var cancelled);
			if (cancelled)
			{
				return new WebCredential();
			}

			Kernel.DataEntryConnectionTypeService.SuppliedLoginCredentials(connection, openSessionComment);

			byte[] imageBytes = null;
			ThreadManager.Invoke(() =>
			{
				// Prepare returns the connection with credentials resolved for the browser
				// extension, and the local variable is replaced with it. The switch below
				// therefore reads the prepared values, not the stored ones.
				connection = Kernel.ConnectionService.Prepare(connection, true, false, false, true, true, false, CredentialResolveMode.BrowserExtension);
				var image = Kernel.ImageService.GetLargeImage(connection);
				imageBytes = Kernel.ImageService.GetImageBytes(image);
			}, false, false);

			var ret = new WebCredential();

			if (imageBytes != null)
			{
				ret.Icon = Convert.ToBase64String(imageBytes);
			}

			// Connection types other than these four leave every credential field null, and only
			// Icon is set.
			switch (connection.ConnectionType)
			{
				case ConnectionType.ConnectionDataEntry:
					var isSubTypeWeb = connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.Web);
					if (isSubTypeWeb)
					{
						ret.Username = connection.DataEntry.WebUserName;
						ret.Password = connection.DataEntry.WebPassword;
						ret.Domain = connection.DataEntry.WebDomain;
						ret.UsernameElementName = connection.DataEntry.WebUsernameHtmlElementName;
						ret.PasswordElementName = connection.DataEntry.WebPasswordHtmlElementName;
						ret.SubmitElementName = connection.DataEntry.WebSubmitHtmlElementName;
						ret.DomainElementName = connection.DataEntry.WebDomainHtmlElementName;
						ret.CustomJavaScript = connection.DataEntry.CustomJavaScript;
						ret.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.DataEntry.CustomAutoFillHtmlItems);
						ret.OtpHtmlElementName = connection.DataEntry.WebOTPHtmlElementName;
					}
					else
					{
						ret.Username = connection.DataEntry.UserName;
						ret.Password = connection.DataEntry.Password;
						ret.Domain = connection.DataEntry.Domain;
						ret.UsernameElementName = connection.DataEntry.UsernameHtmlElementName;
						ret.PasswordElementName = connection.DataEntry.PasswordHtmlElementName;
						ret.SubmitElementName = connection.DataEntry.SubmitHtmlElementName;
						ret.DomainElementName = connection.DataEntry.DomainHtmlElementName;
						ret.CustomJavaScript = connection.DataEntry.CustomJavaScript;
						ret.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.DataEntry.CustomAutoFillHtmlItems);
						ret.OtpHtmlElementName = string.Empty;
					}
					ret.Otp = GetOtpCode(connection.DataEntry);

					break;

				case ConnectionType.Web:
					ret.Username = connection.Web.UserName;
					ret.Password = connection.Web.Password;
					ret.Domain = connection.Web.Domain;
					ret.UsernameElementName = connection.Web.UserNameControlId;
					ret.PasswordElementName = connection.Web.PasswordControlId;
					ret.SubmitElementName = connection.Web.SubmitControlId;
					ret.DomainElementName = connection.Web.DomainControlId;
					ret.CustomJavaScript = connection.Web.CustomJavaScript;
					ret.OtpHtmlElementName = connection.Web.OTPControlId;
					ret.Otp = GetOtpCode(connection.Web);
					ret.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.Web.CustomAutoFillHtmlItems);

					break;

				case ConnectionType.IDrac:
					ret.Username = connection.IDrac.UserName;
					ret.Password = connection.IDrac.Password;
					ret.Domain = connection.IDrac.Domain;
					ret.UsernameElementName = connection.IDrac.UserNameControlId;
					ret.PasswordElementName = connection.IDrac.PasswordControlId;
					ret.SubmitElementName = connection.IDrac.SubmitControlId;
					ret.DomainElementName = connection.IDrac.DomainControlId;
					ret.CustomJavaScript = connection.IDrac.CustomJavaScript;
					ret.OtpHtmlElementName = connection.IDrac.OTPControlId;
					ret.Otp = GetOtpCode(connection.IDrac);
					ret.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.IDrac.CustomAutoFillHtmlItems);
					break;

				case ConnectionType.ILO:
					ret.Username = connection.ILO.UserName;
					ret.Password = connection.ILO.Password;
					ret.Domain = connection.ILO.Domain;
					ret.UsernameElementName = connection.ILO.UserNameControlId;
					ret.PasswordElementName = connection.ILO.PasswordControlId;
					ret.SubmitElementName = connection.ILO.SubmitControlId;
					ret.DomainElementName = connection.ILO.DomainControlId;
					ret.CustomJavaScript = connection.ILO.CustomJavaScript;
					ret.OtpHtmlElementName = connection.ILO.OTPControlId;
					ret.Otp = GetOtpCode(connection.ILO);
					ret.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.ILO.CustomAutoFillHtmlItems);
					break;
			}

			return ret;
		}

		/// <summary>
		/// Builds the preview used for get-weblogins. It carries only the icon and the resolved
		/// user name, and every secret and field name is empty, so the password must be fetched
		/// later with get-credentials.
		/// </summary>
		private WebCredential GetPreCredentials(Connection connection)
		{
			var ret = new WebCredential();

			byte[] imageBytes = null;
			ThreadManager.Invoke(() =>
			{
				var image = Kernel.ImageService.GetLargeImage(connection);
				imageBytes = Kernel.ImageService.GetImageBytes(image);
			}, false, false);

			if (imageBytes != null)
			{
				ret.Icon = Convert.ToBase64String(imageBytes);
			}

			CredentialInfo credentials;
			// Data entries are resolved as the Web subtype. Every other connection type uses the
			// default subtype value.
			if (connection.ConnectionType == ConnectionType.ConnectionDataEntry)
			{
				credentials = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.Web);
			}
			else
			{
				credentials = CredentialTypeManager.GetProcessedCredentials(connection, default(DataEntryConnectionType));
			}

			ret.Username = string.IsNullOrEmpty(credentials.UserName) ? string.Empty : credentials.UserName;
			ret.Password = string.Empty;
			ret.Domain = string.Empty;
			ret.Otp = string.Empty;
			ret.OtpHtmlElementName = string.Empty;
			ret.UsernameElementName = string.Empty;
			ret.PasswordElementName = string.Empty;
			ret.SubmitElementName = string.Empty;
			ret.DomainElementName = string.Empty;
			ret.CustomJavaScript = string.Empty;

			return ret;
		}

		/// <summary>
		/// Returns null when the app is locked or the list is empty. A single match is returned
		/// directly. For more than one, the user picks through the UI. Every entry handed out is
		/// logged as sent to the plugin.
		/// </summary>
		private Connection GetSingleConnection(IEnumerable<Connection> connections)
		{
			if (Kernel.LockService.IsLocked)
			{
				return null;
			}

			// The sequence is materialised once so that Count, First and ToArray do not enumerate
			// the source again.
			connections = connections.ToList();
			var count = connections.Count();
			if (count == 0)
			{
				return null;
			}

			Connection connection = null;
			if (count == 1)
			{
				connection = connections.First();
				LogManager.LogCredentialsSentToPlugin(connection, true);
				return connection;
			}

			// The dialog runs through the UI service. A null result from the selection means
			// nothing is logged and null is returned.
			Kernel.UIService.Invoke(() =>
			{
				connection = Kernel.UIService.ShowSelectEntry(connections.ToArray(), false);
			});

			if (connection != null)
			{
				LogManager.LogCredentialsSentToPlugin(connection, true);
			}

			return connection;
		}

		/// <summary>
		/// Resolves custom auto-fill items by attaching them to a temporary Web connection, running
		/// the browser service's resolver, and copying each non-null item with its resolved value.
		/// </summary>
		private WebCredentialCustomAutoFillHtmlItem[] GetWebCustomAutoFillHtmlItem(WebCustomAutoFillHtmlItem[] webCustomAutoFillHtmlItems)
		{
			var connection = Kernel.ConnectionService.CreateConnectionDynamicInstance(ConnectionType.Web);

			connection.Web.CustomAutoFillHtmlItems = webCustomAutoFillHtmlItems;

			ThreadManager.Invoke(() =>
			{
				Kernel.WebBrowserService.ResolveCustomAutoFillSettings(connection);
			}, false, false);

			var items = new List<WebCredentialCustomAutoFillHtmlItem>();
			foreach (var item in connection.Web.CustomAutoFillHtmlItems)
			{
				if (item == null) continue;

				var itemToAdd = new WebCredentialCustomAutoFillHtmlItem();
				itemToAdd.FormID = item.FormID;
				itemToAdd.HtmlControlID = item.HtmlControlID;
				itemToAdd.InputType = item.InputType;
				itemToAdd.Name = item.Name;
				itemToAdd.Value = item.GetResolvedValue();
				items.Add(itemToAdd);
			}

			return items.ToArray();
		}

		/// <summary>
		/// Lists matching entries as previews without passwords, marked MustRetrievePassword. An
		/// empty match leaves the response with Success false and no verifier.
		/// </summary>
		private void GetWebLoginsHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse resp, Aes aes)
		{
			//Test Security
			if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser(), UserHasAccessMode.HttpIntegration))
			{
				LogManager.LogDebug("GetWebLoginsHandler: User doesn't have access to WebLogin", DebugLevel.Error);
				return;
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("GetWebLoginsHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				LogManager.LogDebug("GetWebLoginsHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				return;
			}

			var entries = FindMatchingEntries(request, aes);

			if (entries.Length != 0)
			{
				foreach (var connection in entries)
				{
					var name = connection.Name;
					var cred = GetPreCredentials(connection);
					var uuid = connection.ID.ToHexString();

					// cred.WebCustomAutoFillHtmlItem is always null from GetPreCredentials, so the
					// item encryption loop below does nothing for these entries.
					var responseEntry = new HttpBrowserLinkerResponseEntry
					{
						Name = name,
						Icon = cred.Icon,
						Login = cred.Username,
						Password = cred.Password,
						Otp = cred.Otp,
						Uuid = uuid,
						UsernameHtmlElementName = cred.UsernameElementName,
						SubmitHtmlElementName = cred.SubmitElementName,
						PasswordHtmlElementName = cred.PasswordElementName,
						DomainHtmlElementName = cred.DomainElementName,
						OtpHtmlElementName = cred.OtpHtmlElementName,
						Domain = cred.Domain,
						CustomJavascript = cred.CustomJavaScript,
						WebCustomAutoFillHtmlItem = cred.WebCustomAutoFillHtmlItem,
						MustRetrievePassword = true,
					};
					resp.Entries.Add(responseEntry);
				}

				resp.Success = true;
				resp.Id = request.Id;
				SetResponseVerifier(resp, aes);

				foreach (var entry in resp.Entries)
				{
					entry.Name = Encrypt(entry.Name, aes);
					entry.Login = Encrypt(entry.Login, aes);
					entry.Uuid = Encrypt(entry.Uuid, aes);
					entry.Password = Encrypt(entry.Password, aes);
					entry.Otp = Encrypt(entry.Otp, aes);

					if (entry.WebCustomAutoFillHtmlItem != null)
					{
						foreach (var item in entry.WebCustomAutoFillHtmlItem)
						{
							item.FormID = Encrypt(item.FormID, aes);
							item.HtmlControlID = Encrypt(item.HtmlControlID, aes);
							item.InputType = Encrypt(item.InputType, aes);
							item.Name = Encrypt(item.Name, aes);
							item.Value = Encrypt(item.Value, aes);
						}
					}
				}

				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug($"GetWebLoginsHandler : response {resp.Entries.Count} entries", DebugLevel.HttpBrowserLinker);
				}
			}
		}

		/// <summary>
		/// Creates one Aes per request, in CBC mode with PKCS7 padding. Its key and IV are only set
		/// inside the handler, by the verifier check. A handler exception or an unknown type
		/// becomes an Error text and status 400.
		/// </summary>
		private HttpBrowserLinkerResponse ProcessRequest(HttpBrowserLinkerRequest request, HttpListenerResponse resp)
		{
			var response = new HttpBrowserLinkerResponse(request.RequestType);

			// The Aes is disposed when this method ends, so handlers must finish all encryption
			// before returning.
			using (var aes = new AesManaged())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;

				RequestHandler handler = null;
				if (request.RequestType != null)
				{
					// A null RequestType is not looked up, because a Dictionary throws on a null
					// key. It falls through to the unknown-command branch instead.
					handlers.TryGetValue(request.RequestType, out handler);
				}

				if (handler != null)
				{
					try
					{
						handler(request, response, aes);
					}
					catch (Exception e)
					{
						// The full exception text, including its stack, is sent back in Error.
						response.Error = e + string.Empty;
						resp.StatusCode = (int)HttpStatusCode.BadRequest;
					}
				}
				else
				{
					response.Error = "Unknown command: " + request.RequestType;
					resp.StatusCode = (int)HttpStatusCode.BadRequest;
				}
			}

			return response;
		}

		/// <summary>
		/// Listener callback. HttpListener and thread-abort exceptions, which come with shutdown,
		/// are ignored. Any other failure is shown to the user as an error message.
		/// </summary>
		private void RequestHandler(IAsyncResult r)
		{
			try
			{
				DoRequestHandler(r);
			}
			catch (HttpListenerException)
			{
				// silently fail on those.
			}
			catch (ThreadAbortException)
			{

			}
			catch (Exception e)
			{
				Kernel.UIService.ShowErrorMessage(MsgResources.RequestHandlerFailed + e, false);
			}
		}

		// Runs in a background thread until stopped.
		private void Run()
		{
			// Posts one asynchronous context request at a time and blocks until it completes. The
			// stopped flag ends the loop, and StopHttp also aborts the thread.
			try
			{
				while (!stopped)
				{
					try
					{
						var r = listener.BeginGetContext(RequestHandler, listener);
						r.AsyncWaitHandle.WaitOne();
						r.AsyncWaitHandle.Close();
					}
					catch (Exception e)
					{
						// Listener exceptions are shown to the user. Every exception is logged,
						// and the loop goes on.
						if (e is HttpListenerException)
						{
							Kernel.UIService.ShowErrorMessage(MsgResources.UnableToPprocessRequest + e, false);
						}

						LogManager.LogDebug(e, false, true);
					}
				}
			}
			catch (Exception e)
			{
				LogManager.LogDebug(e, false, true);
			}
		}

		/// <summary>
		/// Marks an entry's login credentials as used. This requires add permission, a verified
		/// request and a matching application key, and it does nothing when no Uuid or an empty
		/// Guid is sent.
		/// </summary>
		private void SetCredentialLogHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
		{
			if (!SecurityManager.AllowAdd)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("SetCredentialLogHandler: Cancelled", DebugLevel.HttpBrowserLinker);
				}

				return;
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("SetCredentialLogHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("SetLoginHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				}
				return;
			}

			// The Uuid is decrypted and then parsed as hex bytes into a Guid. Malformed text
			// throws, and ProcessRequest reports it as 400.
			Guid? guid = null;
			if (request.Uuid != null)
			{
				var uuidString = Decrypt(request.Uuid, aes);
				guid = new Guid(uuidString.HexStringToByteArray());
			}

			if (guid != null && guid != Guid.Empty)
			{
				var c = FindConnection(guid.Value);

				Kernel.DataEntryConnectionTypeService.TouchLoginCredentials(c, null);
			}
		}

		/// <summary>
		/// Saves a login sent by the extension. If a Uuid is given, it offers to update that
		/// entry's user name and password. Otherwise it creates a new data entry with a Web subtype
		/// in the chosen vault and group.
		/// </summary>
		private void SetLoginHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
		{
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("SetLoginHandler", DebugLevel.HttpBrowserLinker);
			}

			if (!VerifyRequest(request, aes))
			{
				return;
			}

			// The new connection is built from the template before the checks, so add rights and
			// the private vault policy can be judged against this concrete entry.
			var connection = Kernel.TemplateService.CreateDefaultTypeTemplate(DataEntryConnectionType.Web);
			connection.IsPrivate = request.PrivateVault;
			if (request.DestinationGroup != null)
			{
			    connection.Group = Decrypt(request.DestinationGroup, aes);
			}

			var ccs = new ConnectionControlStates(new VirtualConnectionSource(new[] { connection }));
			// Saving is refused while the registration or data source is not ready, when offline
			// without write access, or when the user may not add this entry.
			if (!IsReady || !OfflineManager.IsOnlineOrWritableOffline || !ccs.CanAdd || !ccs.IsAllowedByPrivateVaultCredentialPolicy)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("SetLoginHandler: Cancelled", DebugLevel.HttpBrowserLinker);
				}
				return;
			}

			if (request.PrivateVault && Kernel.OptionService.Options.DisableHttpLinkerPrivateVault)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("SetLoginHandler: Cannot save in the private vault", DebugLevel.HttpBrowserLinker);
				}

				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("SetLoginHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				}

				return;
			}

			string uuidString = null;
			string submitUrl = null;
			Guid? guid = null;
			string realm = null;
			string destinationGroup = null;

			// Only scheme, host and port of the page URL are kept, and they serve both as the new
			// entry's URL and in its default name.
			var rawToUrl = GetURLWithoutPath(Decrypt(request.Url, aes));
			if (request.SubmitUrl != null)
				submitUrl = GetURLWithoutPath(Decrypt(request.SubmitUrl, aes));
			if (request.Realm != null)
				realm = Decrypt(request.Realm, aes);
			var name = Decrypt(request.Name, aes);
			var imageBytes = Decrypt(request.ImageBytes, aes);
			var login = Decrypt(request.Login, aes);
			var password = Decrypt(request.Password, aes);
			if (request.DestinationGroup != null)
				destinationGroup = Decrypt(request.DestinationGroup, aes);
			if (request.Uuid != null)
			{
				uuidString = Decrypt(request.Uuid, aes);
				guid = new Guid(uuidString.HexStringToByteArray());
			}

			// For an existing entry, the user is asked only when the user name or password differs
			// from the prepared credentials.
			if (uuidString != null)
			{
				connection = FindConnection(guid.Value);
				var cred = GetCredentials(connection);
				var userName = cred.Username;
				var pass = cred.Password;

				if (userName != login || pass != password)
				{
					// Entries whose credentials come from another connection are not changed here,
					// and the user sees a message instead.
					if (string.IsNullOrEmpty(connection.DataEntry.CredentialConnectionID))
					{
						if (Kernel.UIService.ShowConfirmationMessage(string.Format(MsgResources.DoYouWantToUpdateTheInformationInXY, rawToUrl, userName), false, MessageBoxIcon.Question))
						{
							// Only data entries and Web connections are updated. For other types
							// the values are not changed, yet the entry is still touched and
							// saved.
							switch (connection.ConnectionType)
							{
								case ConnectionType.ConnectionDataEntry:
									var isSubTypeWeb = connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.Web);
									if (isSubTypeWeb)
									{
										connection.DataEntry.WebUserName = login;
										connection.DataEntry.WebPassword = password;
									}
									else
									{
										connection.DataEntry.UserName = login;
										connection.DataEntry.Password = password;
									}
									break;

								case ConnectionType.Web:
									connection.Web.UserName = login;
									connection.Web.Password = password;
									break;
							}

							Kernel.DataEntryConnectionTypeService.TouchLoginCredentials(connection, null);
							// The update is saved to the current destination, whereas a new entry
							// below goes to the private or the data destination.
							Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.Current, true);
							RefreshView();
						}
					}
					else
					{
						Kernel.UIService.ShowMessage(MsgResources.YouCantUpdateThisTypeOfCredentials);
					}
				}
			}
			else
			{
				// The new entry gets exactly one connection type, the Web subtype, which replaces
				// whatever the template set.
				var appGeneratedConnectionType = new List<DataEntryConnectionTypeInfo>();
				var conTypeInfo = new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, string.Empty);
				appGeneratedConnectionType.Add(conTypeInfo);
				connection.DataEntry.ConnectionTypeInfos = appGeneratedConnectionType.ToArray();

				if (string.IsNullOrEmpty(name))
				{
					connection.Name = rawToUrl + " - " + login;
				}
				else
				{
					connection.Name = name;
				}

				// The icon is decoded from Base64 and rebuilt as a 32-pixel image before it is
				// stored as bytes.
				if (!string.IsNullOrEmpty(imageBytes))
				{
					IImage image = Kernel.BitmapWrapperFactory.Create(Convert.FromBase64String(imageBytes), 32);
					connection.Image = Kernel.ImageService.GetImageBytes(image);
				}

				connection.DataEntry.Url = rawToUrl;

				connection.DataEntry.CredentialConnectionID = string.Empty;
				connection.DataEntry.CredentialConnectionGroup = string.Empty;
				connection.DataEntry.PersonalConnectionID = string.Empty;
				connection.DataEntry.CredentialDynamicValue = string.Empty;
				connection.DataEntry.CredentialDynamicDescription = string.Empty;
				connection.DataEntry.PrivateVaultSearchString = string.Empty;
				connection.DataEntry.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";

				connection.DataEntry.WebUserName = login;
				connection.DataEntry.WebPassword = password;

				connection.Group = destinationGroup;

				if ((submitUrl != null && rawToUrl != submitUrl) || realm != null)
				{
					// When a realm is sent, the stored pairing record takes it, so later realm
					// checks in FindMatchingEntries compare against the new value.
					if (realm != null)
					{
						var info = HttpBrowserLinkerInfoManager.GetHttpBrowserLinkerInfo(new Guid(request.Id));
						if (info != null && info.Realm != realm)
						{
							info.Realm = realm;
						}
					}
				}

				var dest = request.PrivateVault ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Data;
				Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connection, null, dest, true);
				RefreshView();
			}

			// Success and a verifier are set on every path that gets past the checks, including
			// when the user declines the update.
			response.Success = true;
			response.Id = request.Id;
			SetResponseVerifier(response, aes);
		}

		/// <summary>
		/// Generates a fresh IV, sends it as Base64 in Nonce, and encrypts that Base64 text as
		/// Verifier. Everything encrypted after this call uses the same IV.
		/// </summary>
		private static void SetResponseVerifier(HttpBrowserLinkerResponse response, Aes aes)
		{
			aes.GenerateIV();
			response.Nonce = aes.IV.EncodeBase64();
			response.Verifier = Encrypt(response.Nonce, aes);
		}

		/// <summary>
		/// Web connections use their single compare setting. Data entries use the full URL when
		/// either the account or the web setting asks for it. Every other type compares the host
		/// only.
		/// </summary>
		private static bool ShouldCompareRegexWithFullURL(Connection connection)
		{
			if (connection.ConnectionType == ConnectionType.Web)
			{
				return connection.Web.BrowserExtensionLinkerCompareType == BrowserExtensionLinkerCompareType.FullURL;
			}
			else if (connection.ConnectionType == ConnectionType.ConnectionDataEntry)
			{
				return
					connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount ==
					BrowserExtensionLinkerCompareType.FullURL
					|| connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb ==
					BrowserExtensionLinkerCompareType.FullURL;
			}

			return false;
		}

		// basic verification to see if the incoming requests are from a trusted source.
		// This uses a AES key received when a association is requested.
		// This secures the messages
		private static bool TestRequestVerifier(HttpBrowserLinkerRequest request, Aes aes, string key)
		{
			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("TestRequestVerifier", DebugLevel.HttpBrowserLinker);
			}

			// A missing key fails without touching the cipher, so a pairing without a stored key
			// can never verify.
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			bool ret = false;
			var encryptedVerifierBytes = StringUtils.DecodeBase64(request.Verifier);

			// Key and IV stay on the Aes after this check, and later Decrypt and Encrypt calls in
			// the same request rely on them.
			aes.Key = StringUtils.DecodeBase64(key);
			aes.IV = StringUtils.DecodeBase64(request.Nonce);

			using (var decryptor = aes.CreateDecryptor())
			{
				try
				{
					var plainText = decryptor.TransformFinalBlock(encryptedVerifierBytes, 0, encryptedVerifierBytes.Length);

					// The verifier passes only when it decrypts to exactly the Base64 nonce text.
					// A wrong key usually breaks the padding and ends up in the catch.
					ret = Encoding.UTF8.GetString(plainText) == request.Nonce;
				}
				catch (CryptographicException)
				{
					// swallow the exception. 
					// a cryptographic exception means the input does not have the proper format
				}
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug($"TestRequestVerifier:{ret}", DebugLevel.HttpBrowserLinker);
			}

			return ret;
		}

		/// <summary>
		/// Rejects every request while the application is locked, or when the id is not a stored
		/// pairing, and otherwise checks the verifier with that pairing's key.
		/// </summary>
		private static bool VerifyRequest(HttpBrowserLinkerRequest request, Aes aes)
		{
			if (Kernel.LockService.IsLocked)
			{
				LogManager.LogDebug("Application is locked", DebugLevel.HttpBrowserLinker);
				return false;
			}

			// new Guid throws on a null or malformed id, and ProcessRequest turns that into 400.
			var info = HttpBrowserLinkerInfoManager.GetHttpBrowserLinkerInfo(new Guid(request.Id));
			if (info == null)
			{
				LogManager.LogDebug("The data source is not link to the http browser linker", DebugLevel.HttpBrowserLinker);
				return false;
			}

			return TestRequestVerifier(request, aes, info.AesKey);
		}

		/// <summary>
		/// Lets a paired extension confirm that its id and key are still accepted. On success it
		/// gets the application name, version and capabilities with a fresh verifier.
		/// </summary>
		private void TestAssociateHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
		{
			if (!VerifyRequest(request, aes))
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("TestAssociateHandler: Failed", DebugLevel.HttpBrowserLinker);
				}

				return;
			}

			if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
			{
				if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
				{
					LogManager.LogDebug("TestAssociateHandler: Application code is different", DebugLevel.HttpBrowserLinker);
				}

				return;
			}

			if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.HttpBrowserLinker))
			{
				LogManager.LogDebug("TestAssociateHandler: Succeed", DebugLevel.HttpBrowserLinker);
			}

			response.Success = true;
			response.Id = request.Id;
			response.AppName = Kernel.ApplicationService.ApplicationName;
			response.Version = Kernel.SystemService.AssemblyVersion;
			response.Capabilities = GetBrowserLinkerCapabilities();
			SetResponseVerifier(response, aes);
		}

		/// <summary>
		/// Needs a ready registration. When the private vault is the current source, its readiness
		/// replaces that of the main connection service.
		/// </summary>
		private bool IsReady
		{
			get
			{
				if (!Kernel.RegistrationService.IsReady)
				{
					return false;
				}

				var ready = Kernel.ConnectionService.IsReady;
				if (Kernel.PrivateConnectionService.IsCurrent)
				{
					ready = Kernel.PrivateConnectionService.IsReady;
				}

				return ready;
			}
		}


		#endregion Private methods

		#region Public methods

		/// <summary>
		/// Find entries based on their URLs.
		/// </summary>
		/// <param name="url">The URL of the login/password input.</param>
		/// <returns>The Entries matching the provided URL</returns>
		public static IEnumerable<Connection> Find(string url)
		{
			// Public URL lookup with the same matching as SearchEntries(string).
			return SearchEntries(url);
		}

		/// <summary>
		/// Tells extensions whether saving to and searching the private vault is available.
		/// </summary>
		public static HttpBrowserLinkerCapabilities GetBrowserLinkerCapabilities()
        {
			return new HttpBrowserLinkerCapabilities
			{
				PrivateVaultSupported = !Kernel.OptionService.Options.DisableHttpLinkerPrivateVault && Kernel.PrivateConnectionService.IsSupported
			};
        }

		/// <summary>
		/// Searches all browser-enabled entries, including the private vault when allowed, and
		/// filters them with GetMatches.
		/// </summary>
		public static IEnumerable<Connection> SearchEntries(string url)
		{
			Connection[] entries = SearchEntries();
			return GetMatches(entries, url);
		}

		public void AddConnection(Connection connection)
		{
			Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.Current, true);
		}

		public Connection FindConnection(Guid connectionID)
		{
			return Kernel.ConnectionService.FindConnection(connectionID);
		}

		/// <summary>
		/// Returns the user name and password of the single matching entry, or the one the user
		/// picks, as a two-item array. It returns an empty array when nothing is chosen or the app
		/// is locked.
		/// </summary>
		public string[] GetUrlData(string url)
		{
			var entries = Find(url).ToList();
			var entry = GetSingleConnection(entries);

			if (entry == null)
			{
				return ArrayUtils.Empty;
			}

			var login = Kernel.ConnectionService.ExtractUserName(entry, true);
			var password = Kernel.ConnectionService.ExtractPassword(entry, true);

			return new[] { login, password };
		}

		/// <summary>
		/// Start the Http communication.
		/// </summary>
		/// <returns>true if started</returns>
		public bool Start()
		{
			return StartHttp();
		}

		/// <summary>
		/// Stop the Http communication
		/// </summary>
		public void Stop()
		{
			// A stopped instance ignores further Stop calls.
			if (stopped)
			{
				return;
			}

			StopHttp();
		}

		/// <summary>
		/// The listener only binds to localhost, on the port given by the application descriptor.
		/// </summary>
		private const string HttpPrefix = "http://localhost:";
		private Thread httpThread;
		private HttpListener listener;
		/// <summary>
		/// Maps request type strings to handler methods. It is filled in StartHttp and cleared in
		/// StopHttp.
		/// </summary>
		private readonly Dictionary<string, RequestHandler> handlers = new Dictionary<string, RequestHandler>();
		/// <summary>
		/// Volatile because the listener thread and the callback threads read it while StopHttp
		/// sets it.
		/// </summary>
		private volatile bool stopped;

		// start listening for request through HTTP.
		private bool StartHttp()
		{
			// A second start is refused while a thread exists. It also refuses when the options
			// disable the linker or the OS lacks HttpListener support.
			if (httpThread != null)
			{
				return false;
			}

			if (Kernel.OptionService.Options.DisableHttpLinker)
			{
				LogManager.LogDebug(MsgResources.TheNETHttpListenerIsDisabledInYourRDMOptions, DebugLevel.Error);
				return false;
			}

			bool httpSupported = HttpListener.IsSupported;
			if (httpSupported)
			{
				try
				{
					// Dictionary.Add throws on a duplicate key, so the handler map must be empty
					// before this runs.
					handlers.Add("test-associate", TestAssociateHandler);
					handlers.Add("associate", AssociateHandler);
					handlers.Add("get-logins", GetLoginsHandler);
					handlers.Add("get-weblogins", GetWebLoginsHandler);
					handlers.Add("get-logins-count", GetLoginsCountHandler);
					handlers.Add("get-all-logins", GetAllLoginsHandler);
					handlers.Add("set-login", SetLoginHandler);
					handlers.Add("set-credentials-log", SetCredentialLogHandler);
					handlers.Add("get-credentials", GetCredentialsHandler);

					listener = new HttpListener();
					// The prefix must end with a slash for HttpListener to accept it.
					listener.Prefixes.Add(HttpPrefix + Kernel.ApplicationService.Descriptor.HttpBrowserLinkerPort + "/");
					listener.Start();
					LogManager.LogDebug($"HttpListener listing at {listener.Prefixes.FirstOrDefault()}", DebugLevel.HttpBrowserLinker);

					httpThread = new Thread(Run);
					httpThread.Start();
					LogManager.LogDebug("HttpListener thread started.", DebugLevel.HttpBrowserLinker);
				}
				catch (Exception e) // on the development computer we swallow those errors. The user probably don't need to be notified.
				{
					// Any start failure is reported as not started, and the exception is logged
					// except on a development computer.
					httpSupported = false;
					if (!Kernel.SystemService.IsDevelopmentComputer) // We don't need to log this
						LogManager.LogDebug(e, false, true);
				}
			}
			else
			{
				LogManager.LogDebug(MsgResources.TheNETHttpListenerIsNotSupportedOnYourOS, DebugLevel.Error);
			}

			return httpSupported;
		}

		// stop the http listener.
		private void StopHttp()
		{
			// Clears the handlers, raises the stopped flag, aborts the listener, and then aborts
			// and joins the thread.
			try
			{
				handlers.Clear();

				// The flag is raised before the listener is aborted, so a callback that completes
				// during the abort returns at once.
				stopped = true;

				listener?.Abort();

				if (httpThread != null)
				{
					httpThread.Abort();
					httpThread.Join();
					httpThread = null;
				}
			}
			catch (Exception e)
			{
				// A ThreadAbortException reaching here ends the stop quietly without logging.
				if (e is ThreadAbortException)
				{
					return;
				}

				LogManager.LogDebug(e, false, true);
			}
		}

		#endregion Public methods
	}
}
