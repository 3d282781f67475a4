// Stand-in for the game's online servers, which are not here: the environment switcher ("eve",
// its root answering that it runs, datacenters and service urls, with the outside stores' addresses the store locates), the discovery
// service ("pandora", locate), authentication (authorize, account info, the game's friend-code
// aliases), storage (profiles, a batch of profiles' fields, raw data), assets (an asset, its url),
// and, in the files beside this one, the social service (social profiles, friend connections and
// their requests, clans: OnlinePlatformServer.Social.cs), messages and alerts
// (OnlinePlatformServer.Messages.cs), leaderboards (OnlinePlatformServer.Leaderboards.cs) and group
// chat with its word filter (OnlinePlatformServer.Chat.cs), and the storage's search of the data put
// under a category (OnlinePlatformServer.Search.cs). A plain HttpListener on 127.0.0.1, one
// free port per service, keeping accounts, tokens and stored values in memory for as long as it
// runs; an alert or chat listener is answered with a stream of lines kept open until the client
// goes. The client finds it through its own setting: the environment switcher url given to
// Federation.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer : IDisposable
	{
		private class Account
		{
			public string FedId;
			public string Password;
			public List<string> Credentials = new List<string>();
			public JObject Profile = new JObject();
			public bool ProfileCreated;
			public Dictionary<string, byte[]> Data = new Dictionary<string, byte[]>();
			public JObject Ban;
			/// <summary>The game's friend code, made on the account's first ask.</summary>
			public string Alias;
			public DateTime LastSeen = DateTime.UtcNow;
			/// <summary>The accounts connected to this one, by connection type ("friend"...).</summary>
			public Dictionary<string, List<Account>> Connections = new Dictionary<string, List<Account>>();
			/// <summary>The messages waiting for the account, by transport ("inbox"...).</summary>
			public Dictionary<string, List<JObject>> Messages = new Dictionary<string, List<JObject>>();
			/// <summary>The alert streams the account listens on, with the alert types each asked for.</summary>
			public Dictionary<Feed, HashSet<string>> Alerts = new Dictionary<Feed, HashSet<string>>();
			public string Credential => Credentials[0];
			public string FedCredential => "fed_id:" + FedId;
		}

		/// <summary>
		/// The lines of an open streaming answer (alerts, a chat room): each line written is sent at
		/// once; Closed runs (under the lock) once the client has gone or the server ends.
		/// </summary>
		private sealed class Feed
		{
			public readonly Channel<string> Lines = Channel.CreateUnbounded<string>();
			public string ContentType;
			public Action Closed;
			public void Send(string line) => Lines.Writer.TryWrite(line);
		}

		private class Token
		{
			public Account Account;
			public HashSet<string> Scopes;
		}

		private readonly object sync = new object();
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		private readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
		private readonly Dictionary<string, byte[]> assets = new Dictionary<string, byte[]>();
		private readonly Dictionary<int, string> services = new Dictionary<int, string>();
		private readonly HashSet<Feed> feeds = new HashSet<Feed>();
		private readonly HttpListener listener = new HttpListener();

		public string ClientId { get; }
		public string Datacenter { get; }

		public OnlinePlatformServer(string clientId, string datacenter = "local")
		{
			ClientId = clientId;
			Datacenter = datacenter;
			foreach (var service in new[] { "eve", "pandora", "auth", "storage", "asset", "social", "alert", "message", "leaderboard", "groupchat", "ecomm" })
			{
				// Each service its own port: a port the system hands out again is drawn anew.
				int port;
				do port = FreePort(); while (services.ContainsKey(port));
				services[port] = service;
				listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			}
			listener.Start();
			Task.Run(Listen);
		}

		/// <summary>
		/// The url the client is given as its environment switcher; every other address it learns
		/// from the answers.
		/// </summary>
		public string EnvironmentSwitcherUrl => UrlOf("eve");

		/// <summary>
		/// Bans the account behind the credential: its next authorize is refused with the ban's
		/// asset and text ids.
		/// </summary>
		public void Ban(string credential, string assetName, string textId)
		{
			lock (sync)
			{
				var account = FindAccount(credential) ?? throw new ArgumentException("No account for " + credential);
				account.Ban = new JObject { ["error"] = "banned", ["asset_name"] = assetName, ["text_id"] = textId };
			}
		}

		/// <summary>
		/// Forgets every access token given so far, as when they expire.
		/// </summary>
		public void RevokeTokens()
		{
			lock (sync)
			{
				tokens.Clear();
			}
		}

		public void PutAsset(string name, string content)
		{
			lock (sync)
			{
				assets[name] = Encoding.UTF8.GetBytes(content);
			}
		}

		public void Dispose()
		{
			lock (sync)
			{
				foreach (var feed in feeds)
					feed.Lines.Writer.TryComplete();
			}
			listener.Close();
		}

		private string UrlOf(string service) => $"http://127.0.0.1:{services.First(x => x.Value == service).Key}";

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(context));
			}
		}

		private async Task Serve(HttpListenerContext context)
		{
			int status;
			string contentType = "application/json";
			byte[] body;
			var response = context.Response;
			try
			{
				var request = context.Request;
				var path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
				var parameters = HttpUtility.ParseQueryString(request.Url.Query);
				if (request.HasEntityBody)
				{
					using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
					{
						parameters.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
					}
				}
				object result;
				lock (sync)
				{
					var token = FindToken(parameters);
					if (token != null)
						token.Account.LastSeen = DateTime.UtcNow;
					switch (services[request.LocalEndPoint.Port])
					{
						case "eve": status = Eve(path, out result); break;
						case "pandora": status = Pandora(path, parameters, out result); break;
						case "auth": status = Auth(request.HttpMethod, path, parameters, out result); break;
						case "storage": status = Storage(request.HttpMethod, path, parameters, request.Headers["If-Match"], response, out result); break;
						case "social": status = Social(request.HttpMethod, path, parameters, out result); break;
						case "alert": status = Alert(request.HttpMethod, path, parameters, out result); break;
						case "message": status = Message(request.HttpMethod, path, parameters, out result); break;
						case "leaderboard": status = Leaderboards(request.HttpMethod, path, parameters, out result); break;
						case "groupchat": status = Chat(request.HttpMethod, path, parameters, out result); break;
						case "asset": status = Asset(path, out result); break;
						default: status = 404; result = Error("not found"); break;
					}
					if (result is Feed opened)
						feeds.Add(opened);
				}
				if (result is Feed feed)
				{
					await Stream(response, feed);
					return;
				}
				if (result is byte[] bytes)
				{
					body = bytes;
					contentType = "application/octet-stream";
				}
				else if (result is string text)
				{
					body = Encoding.UTF8.GetBytes(text);
					contentType = "text/plain";
				}
				else
				{
					body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result ?? new JObject()));
				}
			}
			catch (Exception e)
			{
				status = 500;
				body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error = e.Message }));
			}
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		/// <summary>
		/// Sends the feed's lines as they come, and an empty line (which the readers skip) every few
		/// seconds, until the client has gone or the server ends.
		/// </summary>
		private async Task Stream(HttpListenerResponse response, Feed feed)
		{
			try
			{
				response.StatusCode = 200;
				response.ContentType = feed.ContentType;
				response.SendChunked = true;
				while (true)
				{
					string line;
					using (var wait = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
					{
						try
						{
							line = await feed.Lines.Reader.ReadAsync(wait.Token);
						}
						catch (OperationCanceledException)
						{
							line = "";
						}
						catch (ChannelClosedException)
						{
							break;
						}
					}
					var bytes = Encoding.UTF8.GetBytes(line + "\n");
					await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
					await response.OutputStream.FlushAsync();
				}
			}
			catch (Exception)
			{
				// The client went away.
			}
			finally
			{
				lock (sync)
				{
					feeds.Remove(feed);
					feed.Closed?.Invoke();
				}
				try
				{
					response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		private static object Error(string message) => new JObject { ["error"] = message };

		// config/{clientId}/datacenters and config/{clientId}/datacenters/{dc}/urls; its root answers
		// that it runs (the game's connectivity probe GETs it and reads only that it answers)
		private int Eve(string[] path, out object result)
		{
			result = Error("not found");
			if (path.Length == 1 && path[0] == "")
			{
				result = new JObject { ["status"] = "running" };
				return 200;
			}
			if (path.Length < 3 || path[0] != "config" || path[2] != "datacenters")
				return 404;
			if (path[1] != ClientId)
			{
				result = Error("unknown client id " + path[1]);
				return 403;
			}
			if (path.Length == 3)
			{
				result = new JArray(new JObject { ["name"] = Datacenter, ["status"] = "active", ["preferred"] = true, ["country_code"] = "ZZ" });
				return 200;
			}
			if (path.Length == 5 && path[4] == "urls" && path[3] == Datacenter)
			{
				// The stores' services (the store's and its CRM's) are outside ones the client locates
				// by these names; nothing of theirs is answered here.
				result = new JObject { ["pandora"] = UrlOf("pandora"), ["ecomm_api_root"] = UrlOf("ecomm"), ["crm_iap"] = UrlOf("ecomm") };
				return 200;
			}
			return 404;
		}

		// locate/{service}: the address of a federation service, as text
		private int Pandora(string[] path, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			if (parameters["client_id"] != ClientId)
			{
				result = Error("unknown client id");
				return 403;
			}
			if (path.Length == 2 && path[0] == "locate" && services.ContainsValue(path[1]) && path[1] != "eve" && path[1] != "pandora" && path[1] != "ecomm")
			{
				result = UrlOf(path[1]);
				return 200;
			}
			return 404;
		}

		private Account FindAccount(string credential)
		{
			if (credential.StartsWith("fed_id:"))
				return accounts.Values.FirstOrDefault(x => x.FedId == credential.Substring("fed_id:".Length));
			return accounts.TryGetValue(credential, out var account) ? account : null;
		}

		private Token FindToken(NameValueCollection parameters)
		{
			var value = parameters["access_token"];
			return value != null && tokens.TryGetValue(value, out var token) ? token : null;
		}

		private Account Resolve(Token token, string credential) => credential == "me" ? token.Account : FindAccount(credential);

		// authorize, users/{credential}, games/{game}/alias (the caller's friend code, made once),
		// games/{game}/alias/{alias} (whose code it is)
		private int Auth(string method, string[] path, NameValueCollection parameters, out object result)
		{
			if (path.Length == 1 && path[0] == "authorize")
			{
				return Authorize(parameters, out result);
			}
			var token = FindToken(parameters);
			if (token == null || !token.Scopes.Contains("auth"))
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			if (path.Length == 2 && path[0] == "users")
			{
				var account = Resolve(token, path[1]);
				if (account == null)
				{
					result = Error("no such user");
					return 404;
				}
				result = new JObject { ["account"] = account.FedId, ["credentials"] = new JArray(account.Credentials) };
				return 200;
			}
			if (path.Length == 3 && path[0] == "games" && path[2] == "alias" && method == "POST")
			{
				var account = token.Account;
				if (account.Alias == null)
				{
					const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
					do account.Alias = new string(Enumerable.Range(0, 6).Select(_ => letters[Random.Shared.Next(letters.Length)]).ToArray());
					while (accounts.Values.Count(x => x.Alias == account.Alias) > 1);
				}
				result = new JObject { ["alias"] = account.Alias };
				return 200;
			}
			if (path.Length == 4 && path[0] == "games" && path[2] == "alias")
			{
				var account = accounts.Values.FirstOrDefault(x => x.Alias != null && string.Equals(x.Alias, path[3], StringComparison.OrdinalIgnoreCase));
				if (account == null)
				{
					result = Error("no such alias");
					return 404;
				}
				result = new JObject { ["credential"] = account.FedCredential };
				return 200;
			}
			result = Error("not found");
			return 404;
		}

		private int Authorize(NameValueCollection parameters, out object result)
		{
			if (parameters["client_id"] != ClientId)
			{
				result = Error("unknown client id");
				return 403;
			}
			string credential = parameters["credential_type"] + ":" + parameters["username"];
			var account = FindAccount(credential);
			if (account == null && parameters["credential_type"] == "anonymous")
			{
				// An anonymous login creates its account, keeping the password it was made with.
				account = new Account { FedId = Guid.NewGuid().ToString("N"), Password = parameters["password"] };
				account.Credentials.Add(credential);
				account.Credentials.Add("fed_id:" + account.FedId);
				accounts[credential] = account;
			}
			if (account == null || account.Password != parameters["password"])
			{
				result = Error("invalid credentials");
				return 401;
			}
			if (account.Ban != null)
			{
				result = account.Ban;
				return 403;
			}
			if (parameters["for_username"] != null)
			{
				account = FindAccount(parameters["for_credential_type"] + ":" + parameters["for_username"]);
				if (account == null)
				{
					result = Error("no such user");
					return 404;
				}
			}
			var value = Guid.NewGuid().ToString("N");
			var scopes = (parameters["scope"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
			tokens[value] = new Token { Account = account, Scopes = new HashSet<string>(scopes) };
			result = new JObject { ["access_token"] = value, ["scope"] = string.Join(" ", scopes) };
			return 200;
		}

		// profiles/{credential}/myprofile[/{selector}], data/{credential}/{key}, data (a search)
		private int Storage(string method, string[] path, NameValueCollection parameters, string ifMatch, HttpListenerResponse response, out object result)
		{
			var token = FindToken(parameters);
			if (token == null || !(token.Scopes.Contains("storage") || token.Scopes.Contains("storage_ro")))
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length == 1 && path[0] == "profiles" && method == "GET")
				return BatchProfiles(parameters["credentials"], parameters["include_fields"], out result);
			if (path.Length == 1 && path[0] == "data" && method == "GET")
				return SearchData(parameters, out result);
			if (path.Length < 2)
				return 404;
			var account = Resolve(token, path[1]);
			if (account == null)
				return 404;
			bool write = method == "POST";
			if (write && (account != token.Account || !token.Scopes.Contains("storage")))
			{
				result = Error("not allowed to write there");
				return 403;
			}
			if (path[0] == "profiles" && path.Length >= 3 && path[2] == "myprofile")
			{
				var selector = string.Join("/", path.Skip(3));
				int status = write ? WriteProfile(account, selector, parameters["operation"] ?? "set", parameters["object"], ifMatch, out result)
					: ReadProfile(account, selector, parameters["include_fields"], out result);
				response.AddHeader("ETag", Etag(account, selector));
				return status;
			}
			if (path[0] == "data" && path.Length >= 3)
			{
				var key = path[2];
				if (write)
				{
					account.Data[key] = Encoding.UTF8.GetBytes(parameters["data"] ?? "");
					KeepDataFields(account, key, parameters);
					result = new JObject();
					return 200;
				}
				if (!account.Data.TryGetValue(key, out var bytes))
					return 404;
				result = bytes;
				return 200;
			}
			return 404;
		}

		private static string[] Steps(string selector) => selector.Split(new[] { '.', '/' }, StringSplitOptions.RemoveEmptyEntries);

		private static JToken Find(JObject profile, string selector)
		{
			JToken token = profile;
			foreach (var step in Steps(selector))
			{
				token = (token as JObject)?[step];
				if (token == null)
					return null;
			}
			return token;
		}

		/// <summary>
		/// The tag of what is stored under the selector, taken from its content.
		/// </summary>
		private static string Etag(Account account, string selector)
		{
			var content = Find(account.Profile, selector)?.ToString(Formatting.None) ?? "null";
			using (var sha = System.Security.Cryptography.SHA1.Create())
			{
				return "\"" + Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(content))).ToLowerInvariant() + "\"";
			}
		}

		private int ReadProfile(Account account, string selector, string includeFields, out object result)
		{
			var found = Find(account.Profile, selector);
			if (found == null || !account.ProfileCreated)
			{
				result = Error("no such profile field");
				return 404;
			}
			if (!string.IsNullOrEmpty(includeFields) && found is JObject section)
			{
				var picked = new JObject();
				foreach (var field in includeFields.Split(',', StringSplitOptions.RemoveEmptyEntries))
				{
					var value = Find(section, field);
					if (value != null)
						Put(picked, field, value.DeepClone());
				}
				found = picked;
			}
			result = found;
			return 200;
		}

		/// <summary>
		/// The asked fields of the profiles of the accounts named (comma-separated credentials), each
		/// with the account's fed id; an account with no profile, or not known, is left out.
		/// </summary>
		private int BatchProfiles(string credentials, string includeFields, out object result)
		{
			var found = new JArray();
			foreach (var credential in (credentials ?? "").Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				var account = FindAccount(credential.Trim('"'));
				if (account == null || !account.ProfileCreated)
					continue;
				ReadProfile(account, "", includeFields, out var picked);
				var entry = (JObject)((JToken)picked).DeepClone();
				entry["fed_id"] = account.FedId;
				found.Add(entry);
			}
			result = found;
			return 200;
		}

		private static void Put(JObject target, string selector, JToken value)
		{
			var steps = Steps(selector);
			for (int i = 0; i < steps.Length - 1; i++)
			{
				if (!(target[steps[i]] is JObject next))
				{
					next = new JObject();
					target[steps[i]] = next;
				}
				target = next;
			}
			if (value == null)
				target.Remove(steps[steps.Length - 1]);
			else
				target[steps[steps.Length - 1]] = value;
		}

		private int WriteProfile(Account account, string selector, string operation, string value, string ifMatch, out object result)
		{
			if (ifMatch != null && ifMatch != "*" && ifMatch != Etag(account, selector))
			{
				result = Error("profile changed since it was read");
				return 412;
			}
			JToken parsed = string.IsNullOrEmpty(value) ? null : JToken.Parse(value);
			switch (operation)
			{
				case "set":
				case "delete":
					if (operation == "delete")
						parsed = null;
					// A set at the profile's root sets the fields it carries and keeps the others (the
					// portal's matchers...); a delete there empties it.
					if (selector == "" && operation == "delete")
						account.Profile = new JObject();
					else if (selector == "")
						foreach (var field in (parsed as JObject ?? new JObject()).Properties())
							account.Profile[field.Name] = field.Value;
					else
						Put(account.Profile, selector, parsed);
					break;
				case "merge":
					var target = selector == "" ? account.Profile : Find(account.Profile, selector) as JObject;
					if (target == null)
					{
						target = new JObject();
						Put(account.Profile, selector, target);
					}
					if (parsed is JObject changes)
						target.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
					break;
				default:
					result = Error("operation not supported: " + operation);
					return 400;
			}
			account.ProfileCreated = true;
			result = new JObject();
			return 200;
		}

		// assets/{clientId}/{name}, assets/{clientId}/{name}/url (where the asset is fetched, as text)
		private int Asset(string[] path, out object result)
		{
			result = Error("not found");
			if (path.Length >= 3 && path[0] == "assets" && path[1] == ClientId && assets.TryGetValue(path[2], out var bytes))
			{
				if (path.Length == 3)
				{
					result = bytes;
					return 200;
				}
				if (path.Length == 4 && path[3] == "url")
				{
					result = $"{UrlOf("asset")}/assets/{ClientId}/{Uri.EscapeDataString(path[2])}";
					return 200;
				}
			}
			return 404;
		}
	}
}
