// Stand-in for the online servers' message and alert services (part of OnlinePlatformServer):
// messages posted to an account's transport ("inbox", "secured"...), kept until their reader deletes
// them (a delayed one shows once its delay has passed, a labelled one may replace the sender's earlier
// one of that label); and alerts, sent to the streams an
// account listens on ("data:" lines of an event stream) for the alert types each asked for: a new
// message, a connection or clan request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer
	{
		private int messageIds;

		/// <summary>
		/// Sends the alert to each of the account's streams that listens for its type.
		/// </summary>
		private static void SendAlert(Account account, JObject alert)
		{
			foreach (var listener in account.Alerts.Where(l => l.Value.Count == 0 || l.Value.Contains((string)alert["type"])))
				listener.Key.Send("data:" + alert.ToString(Formatting.None));
		}

		// alerts/me and alerts/targets (listen: an event stream)
		private int Alert(string method, string[] path, NameValueCollection parameters, out object result)
		{
			var token = FindToken(parameters);
			if (token == null)
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length != 2 || path[0] != "alerts")
				return 404;
			if (method == "GET" && (path[1] == "me" || path[1] == "targets"))
			{
				var account = token.Account;
				var types = new HashSet<string>((parameters["alert_types"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
				var feed = new Feed { ContentType = "text/event-stream" };
				feed.Closed = () => account.Alerts.Remove(feed);
				account.Alerts[feed] = types;
				// A comment line, which readers skip, opens the stream.
				feed.Send(":listening");
				result = feed;
				return 200;
			}
			return 404;
		}

		private List<JObject> MessagesOf(Account account, string transport)
		{
			if (!account.Messages.TryGetValue(transport, out var list))
				account.Messages[transport] = list = new List<JObject>();
			return list;
		}

		private void Deliver(Account sender, Account receiver, string transport, NameValueCollection parameters)
		{
			var list = MessagesOf(receiver, transport);
			string label = parameters["message_label"];
			if (label != null && parameters["replace_matching_label"] == "True")
				list.RemoveAll(m => (string)m["message_label"] == label && (string)m["from"] == sender.FedCredential);
			var now = DateTime.UtcNow;
			var message = new JObject
			{
				["id"] = (++messageIds).ToString(),
				["from"] = sender.FedCredential,
				["body"] = parameters["body"],
				["created"] = now.ToString("o"),
				["available"] = now.AddSeconds(int.TryParse(parameters["delay"], out var delay) ? Math.Max(0, delay) : 0).ToString("o"),
			};
			foreach (var field in new[] { "attachment", "message_label", "type", "gift_type" })
			{
				if (parameters[field] != null)
					message[field] = parameters[field];
			}
			MergeCustomFields(message, parameters);
			list.Add(message);
			SendAlert(receiver, new JObject { ["type"] = "message", ["transport"] = transport, ["credential"] = sender.FedCredential });
		}

		// messages/{transport}/me (read [and delete], delete by ids), messages/{transport}/{credential}
		// (post), transports/{transport}/endpoints/{endpoint|delete}
		private int Message(string method, string[] path, NameValueCollection parameters, out object result)
		{
			var token = FindToken(parameters);
			if (token == null)
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length == 4 && path[0] == "transports" && path[2] == "endpoints" && method == "POST")
			{
				// A device's push endpoint: there is no push here, so it is only acknowledged.
				result = new JObject();
				return 200;
			}
			if (path.Length != 3 || path[0] != "messages")
				return 404;
			var transport = path[1];
			if (path[2] == "me" && method == "GET")
			{
				var list = MessagesOf(token.Account, transport);
				var now = DateTime.UtcNow.ToString("o");
				var ready = list.Where(m => string.CompareOrdinal((string)m["available"], now) <= 0).ToList();
				if (parameters["delete"] != null)
					list.RemoveAll(ready.Contains);
				result = new JArray(ready.Select(m => m.DeepClone()));
				return 200;
			}
			if (path[2] == "me" && method == "DELETE")
			{
				var ids = (parameters["msgids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
				MessagesOf(token.Account, transport).RemoveAll(m => ids.Length == 0 || ids.Contains((string)m["id"]));
				result = new JObject();
				return 200;
			}
			if (method != "POST")
				return 404;
			var receiver = Resolve(token, path[2]);
			if (receiver == null)
			{
				result = Error("no such user");
				return 404;
			}
			Deliver(token.Account, receiver, transport, parameters);
			result = new JObject();
			return 200;
		}
	}
}
