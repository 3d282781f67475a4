// Stand-in for the online servers' group chat service (part of OnlinePlatformServer): rooms and
// channels a player subscribes to, getting the addresses to listen on (a stream of JSON lines: the
// room's info, the last messages, then each new one) and to send to; a message sent is stamped
// with its sender's credential (the one the sender signed in with) and time and goes to every
// listener of the room. And the chat's word
// filter: the words kept as bad (for a language, or "all" for every one) are found in a text and
// masked (the game adds none, so a text comes back as it was).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer
	{
		private const int ChatHistory = 100;
		private readonly Dictionary<string, ChatRoom> rooms = new Dictionary<string, ChatRoom>();
		private readonly Dictionary<string, (ChatRoom room, Account account)> chatKeys = new Dictionary<string, (ChatRoom, Account)>();
		private readonly Dictionary<string, HashSet<string>> badWords = new Dictionary<string, HashSet<string>>();
		private DateTimeOffset lastChatStamp;

		private class ChatRoom
		{
			public string Name;
			public List<JObject> Messages = new List<JObject>();
			public Dictionary<Feed, Account> Listeners = new Dictionary<Feed, Account>();
			public HashSet<Account> Members = new HashSet<Account>();
		}

		private HashSet<string> WordsOf(string language)
		{
			if (!badWords.TryGetValue(language, out var words))
				badWords[language] = words = new HashSet<string>();
			return words;
		}

		private JObject RoomInfo(ChatRoom room) => new JObject
		{
			["type"] = "room_info",
			["num_members"] = room.Members.Count,
			["send_quota"] = 10,
			["quota_period"] = 10,
			["motd"] = "",
		};

		// chat/{rooms|channels}/{name}/subscribe, chat/{rooms|channels}/{name}/{listen|cmd}/{key},
		// chat/words[/{language}]/filter
		private int Chat(string method, string[] path, NameValueCollection parameters, out object result)
		{
			var token = FindToken(parameters);
			if (token == null)
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length < 2 || path[0] != "chat")
				return 404;
			if (path[1] == "words")
				return Words(method, token, path.Skip(2).ToArray(), parameters, out result);
			if (path[1] != "rooms" && path[1] != "channels")
				return 404;
			if (path.Length == 4 && path[3] == "subscribe" && method == "POST")
			{
				var name = path[1] + "/" + path[2];
				if (!rooms.TryGetValue(name, out var room))
					rooms[name] = room = new ChatRoom { Name = name };
				room.Members.Add(token.Account);
				var key = parameters["reconnect_key"];
				if (key == null || !chatKeys.TryGetValue(key, out var known) || known.account != token.Account || known.room != room)
				{
					key = Guid.NewGuid().ToString("N");
					chatKeys[key] = (room, token.Account);
				}
				var json = RoomInfo(room);
				json.Remove("type");
				json["reconnect_key"] = key;
				json["cmd_url"] = $"{UrlOf("groupchat")}/chat/{path[1]}/{Uri.EscapeDataString(path[2])}/cmd/{key}";
				json["listen_url"] = $"{UrlOf("groupchat")}/chat/{path[1]}/{Uri.EscapeDataString(path[2])}/listen/{key}";
				result = json;
				return 200;
			}
			if (path.Length == 5 && (path[3] == "listen" || path[3] == "cmd"))
			{
				if (!chatKeys.TryGetValue(path[4], out var subscription) || subscription.account != token.Account || subscription.room.Name != path[1] + "/" + path[2])
				{
					result = Error("not subscribed");
					return 403;
				}
				var room = subscription.room;
				if (path[3] == "listen" && method == "GET")
				{
					var feed = new Feed { ContentType = "application/json" };
					feed.Closed = () => room.Listeners.Remove(feed);
					room.Listeners[feed] = token.Account;
					feed.Send(RoomInfo(room).ToString(Formatting.None));
					foreach (var message in room.Messages)
						feed.Send(message.ToString(Formatting.None));
					result = feed;
					return 200;
				}
				if (path[3] == "cmd" && method == "POST")
				{
					JObject sender;
					try
					{
						sender = JObject.Parse(parameters["user"] ?? "{}");
					}
					catch (JsonException)
					{
						result = Error("user is not an object");
						return 400;
					}
					sender["credential"] = token.Account.Credential;
					// Each message its own time: two messages are never stamped alike.
					var sent = DateTimeOffset.UtcNow;
					if (sent <= lastChatStamp)
						sent = lastChatStamp.AddTicks(1);
					lastChatStamp = sent;
					var message = new JObject
					{
						["type"] = "message",
						["id"] = Guid.NewGuid().ToString("N"),
						["msg"] = parameters["msg"] ?? "",
						["sent"] = sent.ToString("o"),
						["sender"] = sender,
						["moderator"] = false,
					};
					MergeCustomFields(message, parameters);
					room.Messages.Add(message);
					if (room.Messages.Count > ChatHistory)
						room.Messages.RemoveAt(0);
					var line = message.ToString(Formatting.None);
					foreach (var listener in room.Listeners.Keys)
						listener.Send(line);
					result = new JObject { ["id"] = message["id"] };
					return 200;
				}
			}
			return 404;
		}

		private int Words(string method, Token token, string[] rest, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			if (method == "POST" && (rest.Length == 1 || rest.Length == 2) && rest[rest.Length - 1] == "filter")
			{
				var language = rest.Length == 2 ? rest[0] : null;
				var words = WordsOf("all").AsEnumerable();
				words = language == null ? badWords.Values.SelectMany(w => w) : words.Concat(WordsOf(language));
				var text = parameters["message"] ?? "";
				bool matches = false;
				foreach (var word in words.Distinct())
				{
					var masked = Regex.Replace(text, @"\b" + Regex.Escape(word) + @"\b", m => new string('*', m.Length), RegexOptions.IgnoreCase);
					matches |= masked != text;
					text = masked;
				}
				result = new JObject { ["matches"] = matches, ["result"] = text };
				return 200;
			}
			return 404;
		}
	}
}
