/*
 * Reads the standard configuration section and exposes it as a parsed Data snapshot. GetReader
 * builds a new Data from the raw ConfigString whenever the section is loaded. Data parses that
 * string once in its constructor by running a fixed series of section readers over the JSON.
 * Sections absent from the JSON stay at their previous values, except the pointcut action list and
 * the fatigue group map, which are always reset to new collections.
 */
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
	public class StandardCrm : CrmSection
	{
		public StandardCrm() : base(null, "") { }
		public StandardCrm(Crm conf) : base(conf, "") { }

		public class Data : IEquatable<Data>
		{
			private string jsonConfigStr;

			public string JsonConfigStr
			{
				get { return jsonConfigStr; }

				// The setter is private and called only by the constructor, so parsing happens at
				// most once per Data. A null string skips parsing and leaves every property at its
				// default.
				private set
				{
					if (jsonConfigStr != value)
					{
						jsonConfigStr = value;
						if (jsonConfigStr != null)
						{
							this.Deserialize(Json.LoadObject(jsonConfigStr));
						}
					}
				}
			}

			private void DeserializeExpiry(JObject jsonConfig)
			{
				// Expiry stays at default(DateTime) when the key is missing or JSON null.
				var token = jsonConfig["expiry"];
				if (token != null && token.Type != JTokenType.Null)
				{
					Expiry = jsonConfig.SafeGetDateTime("expiry");
				}
			}

			private void DeserializeAdsParameters(JObject jsonConfig)
            {
				var ads = jsonConfig["ads"] as JObject;
				if (ads != null)
				{
					// Both maps are kept as JSON text rather than parsed here.
					this.PriorityOrderMap = ads["priority_map"]?.ToString();
					this.PlacementIdsMap = ads["placement_ids"]?.ToString();
				}
			}
			private void DeserializeGameParameters(JObject jsonConfig)
			{
				var gameNode = jsonConfig["game"] as JObject;
				if (gameNode != null)
				{
					// HasLimitationPopup is set only when this node exists, while the whole game
					// node is kept in RawGameParameters.
					var hasLimitPopup = gameNode["13yolimitationpopup"];
					if (hasLimitPopup != null)
					{
						this.HasLimitationPopup = hasLimitPopup.SafeGetBool("enabled");
					}

					this.RawGameParameters = gameNode;
				}
			}
			private void DeserializePointcutActions(JObject jsonConfig)
			{
				PointCutActions = new List<PointCutAction>();
				if (jsonConfig["pointcut_actions"] != null)
				{
					foreach (var
						jsonPointCutAction in jsonConfig["pointcut_actions"].OfType<JObject>())
					{
						PointCutActions.Add(new PointCutAction(jsonPointCutAction));
					}
				}
			}

			private void DeserializeOfflineStore(JObject jsonConfig)
			{
				if (jsonConfig["offline_store"] != null)
				{
					OfflineStore = new OfflineStoreData(jsonConfig["offline_store"]);
				}
			}

			private void DeserializeTLEs(JObject jsonConfig)
			{
				// Needs both groupware and groupware.events. A missing advertisement or
				// participation list becomes an empty list, and each entry contributes its "id"
				// value.
				if (jsonConfig["groupware"] != null && jsonConfig["groupware"]["events"] != null)
				{
					var events = jsonConfig["groupware"]["events"];
					var advertisement = events["advertisement"];
					var participation = events["participation"];
					TimeLimitedEvents = new TimeLimitedEventsInfo {
						Advertisement = advertisement?.Select(x => x.Value<string>("id")).ToList() ?? new List<string>(),
						Participation = participation?.Select(x => x.Value<string>("id")).ToList() ?? new List<string>()
					};
				}
			}

			private void DeserializeTags(JObject jsonConfig)
			{
				// Tags is null, not empty, when the key is missing.
				Tags = jsonConfig["tags"]?.Select(x => x.ToString()).ToArray();
			}
			private void DeserializeIap(JObject jsonConfig)
			{
				if (jsonConfig["iap"] != null)
				{
					IapStore = new IapStoreData(jsonConfig["iap"]);
				}
			}

			private void DeserializeNewsFeed(JObject jsonConfig)
			{
				if (jsonConfig["newsfeeds"] != null)
				{
					NewsFeed = new NewsFeedData(jsonConfig["newsfeeds"]);
				}
			}
			private void DeserializeFatigueGroups(JObject jsonConfig)
			{
				FatigueGroups = new Dictionary<string, IEnumerable<PointCutLimit>>();

				if (jsonConfig["fatigue_groups"] != null)
				{
					var fatigueGroups = jsonConfig["fatigue_groups"];

					foreach (var fatigueGroupToken in fatigueGroups)
					{
						var fatigueGroup = new List<PointCutLimit>();

						// Every group needs "name" and "limit". A group that shares a name with an
						// earlier one replaces it, so the last one wins.
						foreach (var limit in fatigueGroupToken["limit"])
						{
							fatigueGroup.Add(new PointCutLimit(limit as JObject));
						}

						FatigueGroups[fatigueGroupToken["name"].ToString()] = fatigueGroup;
					}
				}
			}
			private void Deserialize(JObject jsonConfig)
			{
				this.DeserializeExpiry(jsonConfig);
				this.DeserializePointcutActions(jsonConfig);
				this.DeserializeOfflineStore(jsonConfig);
				this.DeserializeTLEs(jsonConfig);
				this.DeserializeTags(jsonConfig);
				this.DeserializeIap(jsonConfig);
				this.DeserializeNewsFeed(jsonConfig);
				this.DeserializeAdsParameters(jsonConfig);
				this.DeserializeGameParameters(jsonConfig);
				this.DeserializeFatigueGroups(jsonConfig);
			}

			public bool Equals(Data other)
			{
				// Equality compares the raw JSON text, so the same settings written with different
				// spacing or key order are unequal. A null other is unequal unless this string is
				// also null.
				return string.Equals(JsonConfigStr, other?.JsonConfigStr);
			}

			public Data() { }
			public Data(string config)
			{
				this.JsonConfigStr = config;
			}
			public DateTime Expiry { get; private set; }
			public List<PointCutAction> PointCutActions { get; private set; }
			public OfflineStoreData OfflineStore { get; private set; }
			public TimeLimitedEventsInfo TimeLimitedEvents { get; private set; }
			public IapStoreData IapStore { get; private set; }
			public NewsFeedData NewsFeed { get; private set; }
			public IDictionary<string, IEnumerable<PointCutLimit>> FatigueGroups { get; set; }
			public string PlacementIdsMap { get; private set; }
			public string PriorityOrderMap { get; private set; }
			public bool HasLimitationPopup { get; private set; }
			public JObject RawGameParameters { get; private set; }

			public string[] Tags { get; private set; }
		}
		public class TimeLimitedEventsInfo
		{
			public List<string> Participation { get; set; }
			public List<string> Advertisement { get; set; }
		}

		public Data GetReader()
		{
			// A new Data is built and parsed on every call, so callers that keep the result avoid
			// parsing again.
			return IsLoaded ? new Data(ConfigString) : null;
		}
	}
}
