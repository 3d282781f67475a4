// Stand-in for the online platform's storage search (part of OnlinePlatformServer, which is not here):
// a raw data item put with a category keeps the fields its put named beside its data; a search
// (GET data: category, filters, randomize, limit) answers the items of every account put under the
// category asked whose fields pass each filter ("field=low,high" a range of numbers, "field=value"
// one value), each with its account's fed id, its key and its data in base64.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed partial class OnlinePlatformServer
	{
		private readonly Dictionary<(Account, string), NameValueCollection> dataFields = new Dictionary<(Account, string), NameValueCollection>();

		/// <summary>The fields the put of a data item named (its category among them), all but its data and token.</summary>
		private void KeepDataFields(Account account, string key, NameValueCollection parameters)
		{
			var fields = new NameValueCollection();
			foreach (string name in parameters)
				if (name != null && name != "data" && name != "access_token")
					fields[name] = parameters[name];
			dataFields[(account, key)] = fields;
		}

		private int SearchData(NameValueCollection parameters, out object result)
		{
			var filters = string.IsNullOrEmpty(parameters["filters"]) ? new JArray() : JArray.Parse(parameters["filters"]);
			var found = new List<JObject>();
			foreach (var ((account, key), fields) in dataFields)
			{
				if (fields["category"] != parameters["category"] || !account.Data.TryGetValue(key, out var data))
					continue;
				if (filters.All(filter => Passes(fields, filter.Value<string>())))
					found.Add(new JObject { ["fed_id"] = account.FedId, ["key"] = key, ["value"] = Convert.ToBase64String(data) });
			}
			if (bool.TryParse(parameters["randomize"], out bool randomize) && randomize)
				found = found.OrderBy(_ => Guid.NewGuid()).ToList();
			if (int.TryParse(parameters["limit"], out int limit))
				found = found.Take(limit).ToList();
			result = new JArray(found);
			return 200;
		}

		private static bool Passes(NameValueCollection fields, string filter)
		{
			var parts = filter.Split('=', 2);
			var value = fields[parts[0]];
			if (value == null || parts.Length < 2)
				return false;
			var range = parts[1].Split(',');
			if (range.Length == 2 && double.TryParse(range[0], out double low) && double.TryParse(range[1], out double high))
				return double.TryParse(value, out double number) && number >= low && number <= high;
			return value == parts[1];
		}
	}
}
