// Stand-in for the online servers' leaderboard service (part of OnlinePlatformServer): named boards,
// sorted high to low ("desc") or low to high ("asc"), each holding one entry an account (its score,
// display name and own fields); read from the top, around the player, among the player's friends
// or a clan's members, each entry with its rank; a server of the game (an event's tournament) posts
// players' entries too. Kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer
	{
		private readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
		private long scoreStamps;

		private class Board
		{
			public Dictionary<Account, BoardEntry> Entries = new Dictionary<Account, BoardEntry>();
		}

		private class BoardEntry
		{
			public long Score;
			public string DisplayName;
			public JObject Fields = new JObject();
			/// <summary>When the score was set: of equal scores, the one set first ranks first.</summary>
			public long Stamp;
		}

		private Board BoardOf(string sort, string name)
		{
			var key = sort + "/" + name;
			if (!boards.TryGetValue(key, out var board))
				boards[key] = board = new Board();
			return board;
		}

		private static List<KeyValuePair<Account, BoardEntry>> Ranked(Board board, string sort, Func<Account, bool> among = null)
		{
			var entries = board.Entries.Where(e => among == null || among(e.Key));
			var ordered = sort == "asc" ? entries.OrderBy(e => e.Value.Score) : entries.OrderByDescending(e => e.Value.Score);
			return ordered.ThenBy(e => e.Value.Stamp).ToList();
		}

		private static JObject EntryJson(KeyValuePair<Account, BoardEntry> entry, int index)
		{
			var json = new JObject
			{
				["rank"] = index + 1,
				["index"] = index,
				["score"] = entry.Value.Score,
				["display_name"] = entry.Value.DisplayName,
				["credential"] = entry.Key.Credential,
				["id"] = entry.Key.FedId,
				["_fed_id"] = entry.Key.FedId,
			};
			json.Merge(entry.Value.Fields);
			return json;
		}

		private static JObject Slice(List<KeyValuePair<Account, BoardEntry>> ranked, int start, int limit, Account me)
		{
			start = Math.Max(0, start);
			var json = new JObject
			{
				["data"] = new JArray(ranked.Skip(start).Take(Math.Max(0, limit)).Select((e, i) => EntryJson(e, start + i))),
				["total_entries"] = ranked.Count,
			};
			int mine = ranked.FindIndex(e => e.Key == me);
			if (mine >= 0)
				json["my_entry"] = EntryJson(ranked[mine], mine);
			return json;
		}

		/// <summary>
		/// Posts a player's entry as a server of the game does (the tournament of an event, which ranks its
		/// players on the event's board): the score of the account behind the credential, under its display
		/// name, on the board of that sort ("desc" or "asc") and name.
		/// </summary>
		public void PostScore(string sort, string name, string credential, long score, string displayName)
		{
			lock (sync)
			{
				var account = FindAccount(credential) ?? throw new ArgumentException("No account for " + credential);
				var board = BoardOf(sort, name);
				if (!board.Entries.TryGetValue(account, out var entry))
					board.Entries[account] = entry = new BoardEntry();
				entry.Score = score;
				entry.Stamp = ++scoreStamps;
				entry.DisplayName = displayName;
			}
		}

		// leaderboards/{sort}/{name} (top), .../me (post a score, around the player),
		// .../me/location, .../me/friends, .../me/clans/{clan id}
		private int Leaderboards(string method, string[] path, NameValueCollection parameters, out object result)
		{
			var token = FindToken(parameters);
			if (token == null)
			{
				result = Error("invalid or expired access token");
				return 401;
			}
			result = Error("not found");
			if (path.Length < 3 || path[0] != "leaderboards" || (path[1] != "desc" && path[1] != "asc"))
				return 404;
			var me = token.Account;
			var sort = path[1];
			var board = BoardOf(sort, path[2]);
			var rest = path.Skip(3).ToArray();
			int offset = int.TryParse(parameters["offset"], out var o) ? o : 0;
			int limit = int.TryParse(parameters["limit"], out var l) ? l : 100;
			if (rest.Length == 0 && method == "GET")
			{
				result = Slice(Ranked(board, sort), offset, limit, me);
				return 200;
			}
			if (rest.Length == 0 || rest[0] != "me")
				return 404;
			if (rest.Length == 1 && method == "POST")
			{
				if (!long.TryParse(parameters["score"], out var score))
				{
					result = Error("score is not a number");
					return 400;
				}
				board.Entries.TryGetValue(me, out var entry);
				string replaceIf = parameters["replace_score_if"];
				bool replace = entry == null || replaceIf == null
					|| (replaceIf == "higher" && score > entry.Score) || (replaceIf == "lower" && score < entry.Score);
				if (entry == null)
					board.Entries[me] = entry = new BoardEntry();
				if (replace)
				{
					entry.Score = score;
					entry.Stamp = ++scoreStamps;
				}
				entry.DisplayName = parameters["display_name"] ?? entry.DisplayName;
				MergeCustomFields(entry.Fields, parameters);
				result = new JObject();
				return 200;
			}
			if (method != "GET")
				return 404;
			if (rest.Length == 1 || (rest.Length == 2 && rest[1] == "location"))
			{
				// Around the player: the window of limit rows is centred on the player's own row (one
				// row is the player's own), moved by the offset; a player with no entry has none
				// around it. Location is not kept, so the board is the whole world's.
				var ranked = Ranked(board, sort);
				int mine = ranked.FindIndex(e => e.Key == me);
				bool around = rest.Length == 1 || parameters["around_me"] != null;
				if (around && mine < 0)
					result = Slice(ranked, 0, 0, me);
				else
					result = Slice(ranked, around ? mine - limit / 2 + offset : offset, limit, me);
				return 200;
			}
			if (rest.Length == 2 && rest[1] == "friends")
			{
				var friends = ConnectionsOf(me, parameters["connection_type"] ?? "friend");
				result = Slice(Ranked(board, sort, a => a == me || friends.Contains(a)), offset, limit, me);
				return 200;
			}
			if (rest.Length == 3 && rest[1] == "clans")
			{
				if (!clans.TryGetValue(rest[2], out var clan))
					return 404;
				result = Slice(Ranked(board, sort, clan.Members.Contains), offset, limit, me);
				return 200;
			}
			return 404;
		}
	}
}
