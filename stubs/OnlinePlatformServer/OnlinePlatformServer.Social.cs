// Stand-in for the online servers' social service (part of OnlinePlatformServer): social profiles
// (accounts/{credential}: its clan), connections between accounts (friends) and the requests
// that make them, and clans (groups): create, list, keyword search, show, update, fields, members,
// join (an open clan takes the player at once, another one queues a request its owners answer),
// leave. Kept in memory with the accounts; an answered or new request alerts the accounts it
// concerns. The game portal's stand-in creates and changes clans here too (PortalClans).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer
	{
		private readonly Dictionary<string, ClanRecord> clans = new Dictionary<string, ClanRecord>();
		private readonly List<SocialRequest> requests = new List<SocialRequest>();
		private int requestIds;

		private class ClanRecord
		{
			public string Id;
			public string Name;
			public string Category;
			public string Description;
			public string Avatar;
			public string Membership;
			public string Visibility;
			public string Type;
			public int MemberLimit;
			public long Score;
			public List<Account> Owners = new List<Account>();
			public List<Account> Members = new List<Account>();
			/// <summary>The clan's own fields (names starting with '_'), and each field's tag.</summary>
			public JObject Fields = new JObject();
			public Dictionary<string, int> FieldVersions = new Dictionary<string, int>();
		}

		/// <summary>
		/// A request one account makes of another (a connection), of a clan (membership) or a clan of
		/// an account (invitation); pending until it is answered or cancelled.
		/// </summary>
		private class SocialRequest
		{
			public string Id;
			public string Type;
			public DateTime Created = DateTime.UtcNow;
			public Account Requester;
			public Account Recipient;
			public ClanRecord Clan;
			public string ConnectionType;
			public string Status = "pending";
		}

		private bool IsOnline(Account account) => DateTime.UtcNow - account.LastSeen < TimeSpan.FromMinutes(5);

		private JObject ConnectionJson(Account account) => new JObject
		{
			["credential"] = account.Credential,
			["fed_id"] = account.FedId,
			["online"] = IsOnline(account),
			["credentials"] = new JArray(account.Credentials),
			["seconds_since_last_status_change"] = (int)(DateTime.UtcNow - account.LastSeen).TotalSeconds,
		};

		private JObject MemberJson(ClanRecord clan, Account member)
		{
			var json = ConnectionJson(member);
			json.Remove("credentials");
			return json;
		}

		private JObject ClanJson(ClanRecord clan)
		{
			var json = new JObject
			{
				["id"] = clan.Id,
				["name"] = clan.Name,
				["category"] = clan.Category,
				["description"] = clan.Description,
				["avatar"] = clan.Avatar,
				["membership"] = clan.Membership,
				["visibility"] = clan.Visibility,
				["type"] = clan.Type,
				["score"] = clan.Score,
				["member_count"] = clan.Members.Count,
				["member_limit"] = clan.MemberLimit,
				["owner"] = clan.Owners.Count > 0 ? MemberJson(clan, clan.Owners[0]) : null,
				["owners"] = new JArray(clan.Owners.Select(o => MemberJson(clan, o))),
			};
			json.Merge(clan.Fields);
			return json;
		}

		private JObject RequestJson(SocialRequest request)
		{
			var json = new JObject
			{
				["id"] = request.Id,
				["creation"] = request.Created,
				["type"] = request.Type,
				["status"] = request.Status,
				["game"] = "mygame",
				["requester"] = ConnectionJson(request.Requester),
			};
			if (request.Recipient != null)
				json["recipient"] = ConnectionJson(request.Recipient);
			if (request.ConnectionType != null)
			{
				// The account the requester is to be connected to.
				json["connection_type"] = request.ConnectionType;
				json["connector"] = ConnectionJson(request.Recipient);
			}
			if (request.Clan != null)
				json["group"] = ClanJson(request.Clan);
			return json;
		}

		/// <summary>
		/// A custom field's value as sent: "_json_:" marks JSON, anything else is text.
		/// </summary>
		private static JToken FieldValue(string sent)
		{
			const string prefix = "_json_:";
			if (sent != null && sent.StartsWith(prefix))
				return JToken.Parse(sent.Substring(prefix.Length));
			return sent;
		}

		private static void MergeCustomFields(JObject target, NameValueCollection parameters)
		{
			foreach (var key in parameters.AllKeys.Where(k => k != null && k.StartsWith("_")))
				target[key] = FieldValue(parameters[key]);
		}

		private ClanRecord ClanOf(Account account) => clans.Values.FirstOrDefault(c => c.Members.Contains(account));

		private List<Account> ConnectionsOf(Account account, string type)
		{
			if (!account.Connections.TryGetValue(type, out var list))
				account.Connections[type] = list = new List<Account>();
			return list;
		}

		private void Connect(Account one, Account other, string type)
		{
			if (!ConnectionsOf(one, type).Contains(other))
				ConnectionsOf(one, type).Add(other);
			if (!ConnectionsOf(other, type).Contains(one))
				ConnectionsOf(other, type).Add(one);
		}

		private SocialRequest NewRequest(string type, Account requester, Account recipient, ClanRecord clan, string connectionType)
		{
			var request = new SocialRequest
			{
				Id = (++requestIds).ToString(),
				Type = type,
				Requester = requester,
				Recipient = recipient,
				Clan = clan,
				ConnectionType = connectionType,
			};
			requests.Add(request);
			return request;
		}

		/// <summary>
		/// Whether the account is the one a pending request waits on: a connection's or an
		/// invitation's recipient, or an owner of the clan asked to take a member.
		/// </summary>
		private static bool Answers(SocialRequest request, Account account)
			=> request.Type == "membership_approval" ? request.Clan.Owners.Contains(account) : request.Recipient == account;

		private int AddMember(ClanRecord clan, Account account, out object result)
		{
			if (ClanOf(account) != null)
			{
				result = Error("already in a clan");
				return 409;
			}
			if (clan.Members.Count >= clan.MemberLimit)
			{
				result = Error("clan is full");
				return 409;
			}
			clan.Members.Add(account);
			// The requests and invitations the player had out for clans are done with.
			foreach (var request in requests.Where(r => r.Status == "pending" && r.Clan != null && (r.Requester == account || r.Recipient == account)))
				request.Status = "cancelled";
			result = null;
			return 200;
		}

		private void RemoveMember(ClanRecord clan, Account account)
		{
			clan.Members.Remove(account);
			clan.Owners.Remove(account);
			// The last one out leaves the clan empty, not gone: the game lists its members after leaving.
			if (clan.Members.Count > 0 && clan.Owners.Count == 0)
				clan.Owners.Add(clan.Members[0]);
		}

		private ClanRecord CreateClan(Account owner, string name, string category, string description, string avatar, string membership, int limit)
		{
			var clan = new ClanRecord
			{
				Id = Guid.NewGuid().ToString("N"),
				Name = name,
				Category = category ?? "Clan",
				Description = description,
				Avatar = avatar,
				Membership = membership ?? "owner_approved",
				Visibility = "member",
				Type = "clan",
				MemberLimit = limit,
			};
			clan.Members.Add(owner);
			clan.Owners.Add(owner);
			clans[clan.Id] = clan;
			return clan;
		}

		/// <summary>
		/// The clans of the category (all when none is given) whose name or description holds every
		/// one of the words, in the order they were made.
		/// </summary>
		private IEnumerable<ClanRecord> FindClans(string category, string keywords)
		{
			var words = (keywords ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			return clans.Values.Where(c => (string.IsNullOrEmpty(category) || c.Category == category)
				&& words.All(w => (c.Name ?? "").Contains(w, StringComparison.OrdinalIgnoreCase) || (c.Description ?? "").Contains(w, StringComparison.OrdinalIgnoreCase)));
		}

		private static IEnumerable<T> Page<T>(IEnumerable<T> items, NameValueCollection parameters)
		{
			int offset = int.TryParse(parameters["offset"], out var o) ? Math.Max(0, o) : 0;
			int limit = int.TryParse(parameters["limit"], out var l) ? Math.Max(0, l) : 100;
			return items.Skip(offset).Take(limit);
		}

		// accounts/..., groups/...
		private int Social(string method, string[] path, NameValueCollection parameters, out object result)
		{
			var token = FindToken(parameters);
			if (token == null)
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length >= 2 && path[0] == "accounts")
				return Accounts(method, token.Account, path, parameters, out result);
			if (path.Length >= 1 && path[0] == "groups")
				return Groups(method, token.Account, path, parameters, out result);
			if (path.Length >= 1 && path[0] == "events")
				return Events(method, path, parameters, out result);
			return 404;
		}

		// accounts/{credential} (social profile),
		// accounts/me/connections/{type}[/{credential}/delete], accounts/me/requests[/sent],
		// accounts/me/requests/sent/{id}/cancel, accounts/me/requests/{id}/{accept|reject|ignore}
		private int Accounts(string method, Account me, string[] path, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			var account = path[1] == "me" ? me : FindAccount(path[1]);
			if (account == null)
			{
				result = Error("no such user");
				return 404;
			}
			if (path.Length == 2)
			{
				var clan = ClanOf(account);
				result = new JObject
				{
					["credential"] = account.Credential,
					["fed_id"] = account.FedId,
					["groups"] = clan == null ? new JArray() : new JArray(clan.Id),
				};
				return 200;
			}
			if (account != me)
			{
				result = Error("not allowed");
				return 403;
			}
			if (path.Length >= 4 && path[2] == "connections")
				return Connections(method, me, path[3], path.Skip(4).ToArray(), parameters, out result);
			if (path.Length >= 3 && path[2] == "requests")
				return Requests(method, me, path.Skip(3).ToArray(), parameters, out result);
			return 404;
		}

		private int Connections(string method, Account me, string type, string[] rest, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			if (rest.Length == 0 && method == "GET")
			{
				IEnumerable<Account> list = ConnectionsOf(me, type);
				if (bool.TryParse(parameters["online"], out var online))
					list = list.Where(a => IsOnline(a) == online);
				if (int.TryParse(parameters["seconds_since_last_login"], out var seconds))
					list = list.Where(a => (DateTime.UtcNow - a.LastSeen).TotalSeconds <= seconds);
				if (int.TryParse(parameters["limit"], out var limit))
					list = list.Take(limit);
				result = new JArray(list.Select(ConnectionJson));
				return 200;
			}
			if (rest.Length == 0 && method == "POST")
			{
				var target = FindAccount(parameters["target_credential"] ?? "");
				if (target == null)
				{
					result = Error("no such user");
					return 404;
				}
				if (target == me)
				{
					result = Error("cannot connect to oneself");
					return 400;
				}
				if (ConnectionsOf(me, type).Contains(target))
				{
					result = Error("already connected");
					return 409;
				}
				// A request the target already sent is answered by this one.
				var crossing = requests.FirstOrDefault(r => r.Status == "pending" && r.Type == "connection_approval" && r.ConnectionType == type && r.Requester == target && r.Recipient == me);
				if (crossing != null || parameters["required_approval"] == "False")
				{
					if (crossing != null)
						crossing.Status = "accepted";
					Connect(me, target, type);
					SendAlert(target, new JObject { ["type"] = "connection", ["connection_type"] = type, ["credential"] = me.FedCredential });
					result = crossing != null ? RequestJson(crossing) : new JObject { ["connection_type"] = type, ["connector"] = ConnectionJson(target), ["recipient"] = ConnectionJson(target) };
					return 200;
				}
				var request = requests.FirstOrDefault(r => r.Status == "pending" && r.Type == "connection_approval" && r.ConnectionType == type && r.Requester == me && r.Recipient == target)
					?? NewRequest("connection_approval", me, target, null, type);
				SendAlert(target, new JObject { ["type"] = "connection_request", ["connection_type"] = type, ["credential"] = me.FedCredential });
				result = RequestJson(request);
				return 200;
			}
			if (rest.Length == 2 && rest[1] == "delete" && method == "POST")
			{
				var other = FindAccount(rest[0]);
				if (other == null || !ConnectionsOf(me, type).Contains(other))
				{
					result = Error("not connected");
					return 404;
				}
				ConnectionsOf(me, type).Remove(other);
				ConnectionsOf(other, type).Remove(me);
				result = new JObject();
				return 200;
			}
			return 404;
		}

		private int Requests(string method, Account me, string[] rest, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			string type = parameters["request_type"];
			if (rest.Length <= 1 && method == "GET")
			{
				bool sent = rest.Length == 1 && rest[0] == "sent";
				if (rest.Length == 1 && !sent)
					return 404;
				string status = parameters["status"] ?? "pending";
				// The clan invitations a member's clan sent count as the member's own.
				var list = requests.Where(r => (type == null || r.Type == type) && r.Status == status
					&& (sent ? r.Requester == me || (r.Type == "group_invitation" && r.Clan.Members.Contains(me)) : Answers(r, me)));
				result = new JArray(Page(list, parameters).Select(RequestJson));
				return 200;
			}
			if (rest.Length == 3 && rest[0] == "sent" && rest[2] == "cancel" && method == "POST")
			{
				var request = requests.FirstOrDefault(r => r.Id == rest[1] && r.Status == "pending" && r.Requester == me);
				if (request == null)
					return 404;
				request.Status = "cancelled";
				result = RequestJson(request);
				return 200;
			}
			if (rest.Length == 2 && method == "POST")
			{
				var request = requests.FirstOrDefault(r => r.Id == rest[0] && r.Status == "pending" && Answers(r, me));
				if (request == null)
					return 404;
				switch (rest[1])
				{
					case "accept":
						if (request.Type == "connection_approval")
						{
							Connect(request.Requester, me, request.ConnectionType);
							SendAlert(request.Requester, new JObject { ["type"] = "connection_request_accepted", ["connection_type"] = request.ConnectionType, ["credential"] = me.FedCredential });
						}
						else
						{
							// A membership request brings in its requester, an invitation the invited.
							var joining = request.Type == "membership_approval" ? request.Requester : me;
							int status = AddMember(request.Clan, joining, out result);
							if (status != 200)
								return status;
							SendAlert(request.Requester, new JObject { ["type"] = "group_request", ["group"] = request.Clan.Id, ["status"] = "accepted" });
						}
						request.Status = "accepted";
						break;
					case "reject":
						request.Status = "rejected";
						break;
					case "ignore":
						request.Status = "ignored";
						break;
					default:
						return 404;
				}
				result = RequestJson(request);
				return 200;
			}
			return 404;
		}

		// groups (create, list), groups/categories/{category}/find/keyword, groups/{id} (show, update),
		// groups/{id}/fields/{field}, groups/{id}/members (list, add: "me" joins),
		// groups/{id}/members/{credential}/delete
		private int Groups(string method, Account me, string[] path, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			if (path.Length == 1 && method == "POST")
			{
				if (ClanOf(me) != null)
				{
					result = Error("already in a clan");
					return 409;
				}
				var clan = CreateClan(me, parameters["name"], parameters["category"], parameters["description"], parameters["avatar"],
					parameters["membership"], int.TryParse(parameters["member_limit"], out var limit) ? limit : 50);
				MergeCustomFields(clan.Fields, parameters);
				result = ClanJson(clan);
				return 200;
			}
			if (path.Length == 1 && method == "GET")
			{
				var found = FindClans(parameters["category"], null);
				if (bool.TryParse(parameters["random"], out var random) && random)
					found = found.OrderBy(_ => Random.Shared.Next());
				result = new JArray(Page(found, parameters).Select(ClanJson));
				return 200;
			}
			if (path.Length == 5 && path[1] == "categories" && path[3] == "find" && path[4] == "keyword" && method == "GET")
			{
				result = new JArray(Page(FindClans(path[2], parameters["keywords"]), parameters).Select(ClanJson));
				return 200;
			}
			if (path.Length < 2 || !clans.TryGetValue(path[1], out var group))
				return 404;
			bool owner = group.Owners.Contains(me);
			if (path.Length == 2)
			{
				if (method == "POST")
				{
					if (!owner)
					{
						result = Error("only an owner changes the clan");
						return 403;
					}
					group.Name = parameters["name"] ?? group.Name;
					group.Category = parameters["category"] ?? group.Category;
					group.Description = parameters["description"] ?? group.Description;
					group.Avatar = parameters["avatar"] ?? group.Avatar;
					group.Membership = parameters["membership"] ?? group.Membership;
					group.MemberLimit = int.TryParse(parameters["member_limit"], out var newLimit) ? newLimit : group.MemberLimit;
					group.Score = long.TryParse(parameters["score"], out var score) ? score : group.Score;
					MergeCustomFields(group.Fields, parameters);
				}
				result = ClanJson(group);
				return 200;
			}
			if (path.Length == 4 && path[2] == "fields")
			{
				var field = path[3];
				if (method == "POST")
				{
					if (!group.Members.Contains(me))
					{
						result = Error("not a member");
						return 403;
					}
					group.Fields[field] = FieldValue(parameters["object"]);
					group.FieldVersions[field] = group.FieldVersions.TryGetValue(field, out var version) ? version + 1 : 1;
					result = ClanJson(group);
					return 200;
				}
				if (group.Fields[field] == null)
					return 404;
				result = new JObject { [field] = group.Fields[field] };
				return 200;
			}
			if (path.Length == 3 && path[2] == "members")
			{
				if (method == "GET")
				{
					var members = bool.TryParse(parameters["owners"], out var owners) && owners ? group.Owners : group.Members;
					result = new JArray(Page(members, parameters).Select(m => MemberJson(group, m)));
					return 200;
				}
				var credential = parameters["credential"];
				var account = credential == null || credential == "me" ? me : FindAccount(credential);
				if (account == null)
				{
					result = Error("no such user");
					return 404;
				}
				if (group.Members.Contains(account) || ClanOf(account) != null)
				{
					result = Error("already in a clan");
					return 409;
				}
				if (group.Members.Count >= group.MemberLimit)
				{
					result = Error("clan is full");
					return 409;
				}
				// A player joins an open clan at once; any other join waits for an owner's answer, and
				// an invitation for the invited player's.
				if (account == me && group.Membership == "open")
				{
					AddMember(group, account, out _);
					result = new JObject { ["group"] = ClanJson(group) };
					return 200;
				}
				if (account == me)
				{
					if (!requests.Any(r => r.Status == "pending" && r.Type == "membership_approval" && r.Clan == group && r.Requester == me))
					{
						NewRequest("membership_approval", me, null, group, null);
						foreach (var o in group.Owners)
							SendAlert(o, new JObject { ["type"] = "group_request", ["group"] = group.Id, ["credential"] = me.FedCredential });
					}
				}
				else
				{
					if (!group.Members.Contains(me))
					{
						result = Error("not a member");
						return 403;
					}
					if (!requests.Any(r => r.Status == "pending" && r.Type == "group_invitation" && r.Clan == group && r.Recipient == account))
					{
						NewRequest("group_invitation", me, account, group, null);
						SendAlert(account, new JObject { ["type"] = "group_request", ["group"] = group.Id, ["credential"] = me.FedCredential });
					}
				}
				result = new JObject { ["group"] = ClanJson(group) };
				return 202;
			}
			if (path.Length >= 4 && path[2] == "members")
			{
				var account = path[3] == "me" ? me : FindAccount(path[3]);
				if (account == null || !group.Members.Contains(account))
				{
					result = Error("not a member");
					return 404;
				}
				if (path.Length == 5 && path[4] == "delete" && method == "POST")
				{
					if (account != me && !owner)
					{
						result = Error("only an owner removes a member");
						return 403;
					}
					RemoveMember(group, account);
					result = ClanJson(group);
					return 200;
				}
			}
			return 404;
		}

		/// <summary>
		/// The account behind a token the server gave, as the game portal asks it of the platform.
		/// </summary>
		private Account AccountOfToken(string accessToken)
			=> accessToken != null && tokens.TryGetValue(accessToken, out var token) ? token.Account : null;

		/// <summary>
		/// The fed id credential of the account the token was given to (null for a token not given
		/// here), by which the game portal knows its player.
		/// </summary>
		internal string FedCredentialOf(string accessToken)
		{
			lock (sync)
			{
				return AccountOfToken(accessToken)?.FedCredential;
			}
		}

		/// <summary>
		/// The player's matchers the game portal keeps in the player's storage profile (_matchers).
		/// </summary>
		internal void PortalKeepMatchers(string fedCredential, JObject matchers)
		{
			lock (sync)
			{
				var account = FindAccount(fedCredential);
				if (account == null)
					return;
				account.Profile["_matchers"] = matchers;
				account.ProfileCreated = true;
			}
		}

		/// <summary>
		/// The player's market the game portal keeps in the player's shared storage profile (_shared.market),
		/// changed under the server's lock (made empty the first time); nothing when the account is unknown.
		/// </summary>
		internal void PortalChangeMarket(string fedCredential, Action<JObject> change)
		{
			lock (sync)
			{
				var account = FindAccount(fedCredential);
				if (account == null)
					return;
				if (!(account.Profile["_shared"] is JObject shared))
					account.Profile["_shared"] = shared = new JObject();
				if (!(shared["market"] is JObject market))
					shared["market"] = market = new JObject();
				change(market);
				account.ProfileCreated = true;
			}
		}

		/// <summary>
		/// The portal's clan calls, made on the player's behalf (the player known by the access token
		/// the portal was given): a new clan owned by the player, a clan's name, description,
		/// openness and fields changed by one of its owners, and one field read or written with its
		/// tag. Each answers whether it was done; a field's answer is its value as kept (null when
		/// there is none) and its tag.
		/// </summary>
		internal bool PortalCreateClan(string accessToken, string name, string icon, string category, int memberLimit)
		{
			lock (sync)
			{
				var account = AccountOfToken(accessToken);
				if (account == null || ClanOf(account) != null || string.IsNullOrWhiteSpace(name))
					return false;
				CreateClan(account, name, category, null, icon, null, memberLimit > 0 ? memberLimit : 50);
				return true;
			}
		}

		internal bool PortalUpdateClan(string accessToken, string clanId, bool? open, string name, string description, IEnumerable<KeyValuePair<string, string>> properties)
		{
			lock (sync)
			{
				var account = AccountOfToken(accessToken);
				if (account == null || !clans.TryGetValue(clanId ?? "", out var clan) || !clan.Owners.Contains(account))
					return false;
				if (open.HasValue)
					clan.Membership = open.Value ? "open" : "owner_approved";
				clan.Name = name ?? clan.Name;
				clan.Description = description ?? clan.Description;
				foreach (var property in properties)
					clan.Fields[property.Key.StartsWith("_") ? property.Key : "_" + property.Key] = property.Value;
				return true;
			}
		}

		internal (string value, string etag)? PortalClanField(string accessToken, string clanId, string key, string newValue = null, string etag = null)
		{
			lock (sync)
			{
				var account = AccountOfToken(accessToken);
				// Any player reads a clan's field (the game reads the clan's data before it asks to join); a member writes it.
				if (account == null || !clans.TryGetValue(clanId ?? "", out var clan) || (newValue != null && !clan.Members.Contains(account)))
					return null;
				string Tag() => clan.FieldVersions.TryGetValue(key, out var version) ? $"\"{version}\"" : "";
				// A write is kept only over the version it was read at; a stale one gets the kept value.
				if (newValue != null && (string.IsNullOrEmpty(etag) ? clan.Fields[key] == null : etag == Tag()))
				{
					clan.Fields[key] = newValue;
					clan.FieldVersions[key] = clan.FieldVersions.TryGetValue(key, out var version) ? version + 1 : 1;
				}
				var kept = clan.Fields[key];
				return (kept == null ? null : kept.Type == JTokenType.String ? (string)kept : kept.ToString(Newtonsoft.Json.Formatting.None), Tag());
			}
		}
	}
}
