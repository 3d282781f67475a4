// Stand-in for the online servers' event schedule (part of OnlinePlatformServer's social service):
// the time-limited events an operator has scheduled, each with its id, name, start and end, who takes
// part (players or clans), its tournament if it ranks its players, and its fields (the SEM template
// the game reads, its priority); the game asks for the events of the ids its CRM configuration
// names. Kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer
	{
		private readonly Dictionary<string, JObject> events = new Dictionary<string, JObject>();

		/// <summary>
		/// Schedules an event (or changes the one of that id): it runs from start to end (UTC); its fields
		/// (the "_template" the game's SEM reads, "_priority"...) are kept as given.
		/// </summary>
		public void ScheduleEvent(string id, string name, DateTime start, DateTime end, JObject fields, bool clans = false, JObject tournament = null)
		{
			var ev = new JObject
			{
				["id"] = id,
				["name"] = name,
				["start_date"] = start.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
				["end_date"] = end.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
				["participation_type"] = clans ? "clan" : "user",
			};
			if (tournament != null)
				ev["tournament"] = tournament;
			foreach (var field in fields.Properties())
				ev[field.Name] = field.Value.Type == JTokenType.String ? field.Value : field.Value.ToString(Newtonsoft.Json.Formatting.None);
			lock (sync)
				events[id] = ev;
		}

		// events?event_ids=a,b&language=xx: the scheduled events among the ids asked for, in the order asked
		private int Events(string method, string[] path, NameValueCollection parameters, out object result)
		{
			result = Error("not found");
			if (path.Length != 1 || method != "GET")
				return 404;
			var ids = (parameters["event_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
			result = new JArray(ids.Distinct().Where(events.ContainsKey).Select(id => events[id].DeepClone()));
			return 200;
		}
	}
}
