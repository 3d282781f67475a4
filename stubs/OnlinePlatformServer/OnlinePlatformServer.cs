// Stand-in for the game's online servers, which are not here: the environment switcher ("eve",
// datacenters and service urls), the discovery service ("pandora", locate), authentication
// (authorize, account info), storage (profiles and raw data), assets and the social service's clans
// (create, show, members, join: an open clan takes the player at once, another one queues a request). A plain HttpListener on
// 127.0.0.1, one free port per service, keeping accounts, tokens and stored values in memory for
// as long as it runs. The client finds it through its own setting: the environment switcher url
// given to Federation.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed class OnlinePlatformServer : IDisposable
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
		private readonly Dictionary<string, ClanRecord> clans = new Dictionary<string, ClanRecord>();

		private class ClanRecord
		{
			public string Id;
			public string Name;
			public string Category;
			public string Description;
			public string Avatar;
			public string Membership;
			public int MemberLimit;
			public Account Owner;
			public List<Account> Members = new List<Account>();
			public List<Account> Requests = new List<Account>();
		}
		private readonly HttpListener listener = new HttpListener();

		public string ClientId { get; }
		public string Datacenter { get; }

		public OnlinePlatformServer(string clientId, string datacenter = "local")
		{
			ClientId = clientId;
			Datacenter = datacenter;
			foreach (var service in new[] { "eve", "pandora", "auth", "storage", "asset", "social" })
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

		private void Serve(HttpListenerContext context)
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
					switch (services[request.LocalEndPoint.Port])
					{
						case "eve": status = Eve(path, out result); break;
						case "pandora": status = Pandora(path, parameters, out result); break;
						case "auth": status = Auth(path, parameters, out result); break;
						case "storage": status = Storage(request.HttpMethod, path, parameters, request.Headers["If-Match"], response, out result); break;
						case "social": status = Social(request.HttpMethod, path, parameters, out result); break;
						default: status = Asset(path, out result); break;
					}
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

		private static object Error(string message) => new JObject { ["error"] = message };

		// config/{clientId}/datacenters and config/{clientId}/datacenters/{dc}/urls
		private int Eve(string[] path, out object result)
		{
			result = Error("not found");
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
				result = new JObject { ["pandora"] = UrlOf("pandora") };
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
			if (path.Length == 2 && path[0] == "locate" && services.ContainsValue(path[1]) && path[1] != "eve" && path[1] != "pandora")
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

		// authorize, users/{credential}
		private int Auth(string[] path, NameValueCollection parameters, out object result)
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

		// profiles/{credential}/myprofile[/{selector}][/delete], data/{credential}/{key}[/delete]
		private int Storage(string method, string[] path, NameValueCollection parameters, string ifMatch, HttpListenerResponse response, out object result)
		{
			var token = FindToken(parameters);
			if (token == null || !(token.Scopes.Contains("storage") || token.Scopes.Contains("storage_ro")))
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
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
				var rest = path.Skip(3).ToList();
				bool delete = write && rest.Count > 0 && rest[rest.Count - 1] == "delete";
				if (delete)
					rest.RemoveAt(rest.Count - 1);
				var selector = string.Join("/", rest);
				int status = write ? WriteProfile(account, selector, delete ? "delete" : parameters["operation"] ?? "set", parameters["object"], ifMatch, out result)
					: ReadProfile(account, selector, parameters["include_fields"], out result);
				response.AddHeader("ETag", Etag(account, selector));
				return status;
			}
			if (path[0] == "data" && path.Length >= 3)
			{
				var key = path[2];
				if (write && path.Length == 4 && path[3] == "delete")
				{
					if (!account.Data.Remove(key))
						return 404;
					result = new JObject();
					return 200;
				}
				if (write)
				{
					account.Data[key] = Encoding.UTF8.GetBytes(parameters["data"] ?? "");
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
					if (selector == "")
						account.Profile = parsed as JObject ?? new JObject();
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

		/// <summary>
		/// The members of a clan as the client reads them: credential and fed id.
		/// </summary>
		private static JArray MembersOf(ClanRecord clan) => new JArray(clan.Members.Select(m => new JObject
		{
			["credential"] = m.Credentials[0],
			["fed_id"] = "fed_id:" + m.FedId,
			["name"] = m.Credentials[0],
		}));

		private static JObject ClanJson(ClanRecord clan) => new JObject
		{
			["id"] = clan.Id,
			["name"] = clan.Name,
			["category"] = clan.Category,
			["description"] = clan.Description,
			["avatar"] = clan.Avatar,
			["membership"] = clan.Membership,
			["member_count"] = clan.Members.Count,
			["member_limit"] = clan.MemberLimit,
			["owner"] = new JObject { ["credential"] = clan.Owner.Credentials[0], ["fed_id"] = "fed_id:" + clan.Owner.FedId },
		};

		// groups (create), groups/{id} (show), groups/{id}/members (list, add: "me" joins)
		private int Social(string method, string[] path, NameValueCollection parameters, out object result)
		{
			var token = FindToken(parameters);
			if (token == null)
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length == 0 || path[0] != "groups")
				return 404;
			if (path.Length == 1 && method == "POST")
			{
				var clan = new ClanRecord
				{
					Id = Guid.NewGuid().ToString("N"),
					Name = parameters["name"],
					Category = parameters["category"],
					Description = parameters["description"],
					Avatar = parameters["avatar"],
					Membership = parameters["membership"] ?? "owner_approved",
					MemberLimit = int.TryParse(parameters["member_limit"], out var limit) ? limit : 50,
					Owner = token.Account,
				};
				if (clans.Values.Any(c => c.Members.Contains(token.Account)))
				{
					result = Error("already in a clan");
					return 409;
				}
				clan.Members.Add(token.Account);
				clans[clan.Id] = clan;
				result = ClanJson(clan);
				return 200;
			}
			if (path.Length < 2 || !clans.TryGetValue(path[1], out var found))
				return 404;
			if (path.Length == 2 && method == "GET")
			{
				result = ClanJson(found);
				return 200;
			}
			if (path.Length == 3 && path[2] == "members")
			{
				if (method == "GET")
				{
					result = MembersOf(found);
					return 200;
				}
				var credential = parameters["credential"];
				var account = credential == null || credential == "me" ? token.Account : FindAccount(credential);
				if (account == null)
				{
					result = Error("no such user");
					return 404;
				}
				if (found.Members.Contains(account) || clans.Values.Any(c => c.Members.Contains(account)))
				{
					result = Error("already in a clan");
					return 409;
				}
				if (found.Members.Count >= found.MemberLimit)
				{
					result = Error("clan is full");
					return 409;
				}
				// A player joins an open clan at once; any other join, and every invitation, waits
				// for an answer.
				if (account == token.Account && found.Membership == "open")
				{
					found.Members.Add(account);
					result = new JObject { ["group"] = ClanJson(found) };
					return 200;
				}
				if (!found.Requests.Contains(account))
					found.Requests.Add(account);
				result = new JObject { ["group"] = ClanJson(found) };
				return 202;
			}
			return 404;
		}

		// assets/{clientId}/{name}
		private int Asset(string[] path, out object result)
		{
			result = Error("not found");
			if (path.Length == 3 && path[0] == "assets" && path[1] == ClientId && assets.TryGetValue(path[2], out var bytes))
			{
				result = bytes;
				return 200;
			}
			return 404;
		}
	}
}
