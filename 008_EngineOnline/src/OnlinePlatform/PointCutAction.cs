/*
 * Builds one action entry from a JSON object: scalar settings, category fields parsed from an
 * array or a delimited string, condition and limit lists, and a reward list taken from one of
 * three layouts. Clear sets the baseline values first, and the SafeGet helpers supply defaults for
 * missing keys. GetCategoryFieldValue reads the parsed category fields back by name.
 */
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
	public class PointCutAction
	{
		public List<PointCutLimit> Limits { get; private set; }
		public List<PointCutActionConditions> Conditions { get; private set; }
		public List<CategoryFieldItem> CategoryFields { get; private set; } = new List<CategoryFieldItem>();
		public string FatigueGroup { get; private set; }
		public string PriorityGroup { get; private set; }
		public double Frequency { get; private set; }
		public string Type { get; private set; }
		public string Id { get; private set; }
		public Reward[] Items { get; private set; }
		/// <summary>
		/// Item and Quantity describe only the first reward, and fall back to "" and 0 when Items
		/// is null.
		/// </summary>
		public string Item => Items?.FirstOrDefault().Item ?? "";
		public int Quantity => Items?.FirstOrDefault().Quantity ?? 0;
		public string PopupId { get; private set; }
		public int Priority { get; private set; }
		public string StatsName { get; private set; }
		public bool Offline { get; private set; }
		public string Description { get; private set; }
		public PointCutAction()
		{
			Clear();
		}
		public PointCutAction(JObject jsonPtCutAction)
		{
			Clear();
			Frequency = jsonPtCutAction.SafeGet("frequency", 0d);
			Type = jsonPtCutAction.SafeGetString("type", "");
			Id = jsonPtCutAction.SafeGetString("id", "");
			FatigueGroup = jsonPtCutAction.SafeGetString("fatigue_group", "");
			PriorityGroup = jsonPtCutAction.SafeGetString("priority_group", "");
			// Priority defaults to -1 here when the key is absent, whereas the parameterless
			// constructor leaves it at 0.
			Priority = jsonPtCutAction.SafeGetInt("priority", -1);

			var fields = jsonPtCutAction.SafeGetArray("category", (string[])null);
			if (fields == null)
			{
				// Without a "category" array, "custom_data" is split on commas and semicolons, so
				// "level=5;vip" gives "level=5" and "vip".
				fields = jsonPtCutAction.SafeGetString("custom_data", "")?.Split(",;".ToCharArray());
			}
			if (fields?.Length > 0)
			{
				foreach (var field in fields)
				{
					// Each field splits on ':' or '=': "level=5" becomes name level with value 5,
					// and "vip" becomes a name with no value. Anything with more parts, such as
					// "a:b:c", is skipped.
					var kvp = field.Split(":=".ToCharArray());
					if (kvp != null)
					{
						if (kvp.Length == 1)
						{
							CategoryFields.Add(new CategoryFieldItem {
								Name = kvp[0]
							});
						}
						else if (kvp.Length == 2)
						{
							CategoryFields.Add(new CategoryFieldItem {
								Name = kvp[0],
								Value = kvp[1]
							});
						}
					}
				}
			}

			// Unlike the other keys, "pointcuts" and "limit" are read through the indexer with no
			// default, so both must be present in the JSON.
			foreach (var condition in jsonPtCutAction["pointcuts"])
			{
				Conditions.Add(new PointCutActionConditions((JObject)(condition)));
			}
			foreach (var limit in jsonPtCutAction["limit"])
			{
				Limits.Add(new PointCutLimit((JObject)limit));
			}
			// Either it's a singe item...
			JToken item = jsonPtCutAction["item"];
			if (item?.Type == JTokenType.String)
			{
				Items = new[] {
					new Reward {
						Item = item.ToString(),
						Quantity = jsonPtCutAction.SafeGetInt("quantity")
					}
				};
			}
			// ...Or it's an array.
			JToken bundle = jsonPtCutAction["bundle"];
			if (bundle?.Type == JTokenType.Array)
			{
				Items = ((JArray)bundle).Select(x => new Reward {
					Item = x.SafeGetString("object", ""),
					Quantity = x.SafeGetInt("quantity")
				}).ToArray();
			}
			// OR it's an array in another field
			JToken @object = jsonPtCutAction["object"];
			if (@object?.Type == JTokenType.Array)
			{
				// One quantity, default 1, applies to every object in the array, whereas the
				// "bundle" layout reads a quantity from each entry.
				int qty = jsonPtCutAction.SafeGetInt("quantity", 1);
				Items = ((JArray)@object).Select(x => new Reward {
					Item = x.ToString(),
					Quantity = qty
				}).ToArray();
			}

			PopupId = jsonPtCutAction.SafeGetString("popup_id", "");
			StatsName = jsonPtCutAction.SafeGetString("stats_name", "");
			Offline = jsonPtCutAction.SafeGetBool("offline", false);
			Description = jsonPtCutAction.SafeGetString("description", "");
		}

		public T GetCategoryFieldValue<T>(string fieldName)
		{
			if (CategoryFields == null)
				return default(T);

			// The first field with an exactly matching name wins, and a missing name gives
			// default(T).
			var field = CategoryFields.FirstOrDefault(x => x.Name == fieldName);
			if (field == null)
				return default(T);

			return field.GetAs<T>();
		}

		private void Clear()
		{
			Limits = new List<PointCutLimit>();
			Conditions = new List<PointCutActionConditions>();
			Frequency = 0d;
			Type = "";
			Id = "";
			Items = null;
			PopupId = "";
			FatigueGroup = null;
			StatsName = "";
			Offline = false;
			Description = "";
		}
	}
}
