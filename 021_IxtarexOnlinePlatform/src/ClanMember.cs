/*
 * Holds one clan member as deserialized from JSON, with the fed_id value normalised to a prefixed
 * form, and Score and Rank kept in CustomProperties under the "_score" and "_rank" keys.
 * MergeClanMember overwrites this member's fields from another member and merges in its custom
 * properties.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	public class ClanMember : ICustomProperties
	{
		[JsonProperty(PropertyName = "credential")]
		public Credential Credential { get; private set; }
		public Credential FedId { get; private set; }
		[JsonProperty(PropertyName = "fed_id")]
		string fedID
		{
			get => FedId;
			// Adds the prefix unless the value already starts with it: "abc" becomes "fed_id:abc",
			// "fed_id:abc" is kept, and null becomes "fed_id:".
			set => FedId = value?.StartsWith("fed_id") == true ? value : $"fed_id:{value}";
		}

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "seconds_since_last_status_change", NullValueHandling = NullValueHandling.Ignore)]
		public int SecondsSinceLastStatusChange { get; private set; } = -1;

		[JsonProperty(PropertyName = "status_line")]
		public string StatusLine { get; private set; }

		[JsonProperty(PropertyName = "game")]
		public string GameProductId { get; private set; }

		[JsonProperty(PropertyName = "avatar")]
		public string AvatarUrl { get; private set; }

		[JsonProperty(PropertyName = "online")]
		public bool Online { get; set; }

		public int Score
		{
			get => CustomProperties.Get("_score", 0);
			set => CustomProperties.AddOrReplace("_score", value);
		}

		public string Rank
		{
			get => CustomProperties.Get("_rank", "");
			set => CustomProperties.AddOrReplace("_rank", value);
		}

		public CustomProperties CustomProperties { get; internal set; }

		internal ClanMember()
		{
			CustomProperties = new CustomProperties();
		}

		public void MergeClanMember(ClanMember other)
		{
			Credential = other.Credential;
			FedId = other.FedId;
			Name = other.Name;
			SecondsSinceLastStatusChange = other.SecondsSinceLastStatusChange;
			StatusLine = other.StatusLine;
			GameProductId = other.GameProductId;
			AvatarUrl = other.AvatarUrl;
			Online = other.Online;

			// Keys from the other member replace or add to these; keys only this member has are
			// kept.
			foreach (var property in other.CustomProperties)
			{
				CustomProperties.AddOrReplace(property.Key, property.Value);
			}
		}
	}
}
