/*
 * Holds one clan member's profile, read from JSON through Newtonsoft property mapping, plus a bag
 * of custom properties. MergeClanMember copies a newer instance's values onto an existing object,
 * updating it in place rather than replacing it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class ClanMember : ICustomProperties
    {
        // Filled by populate.
        [JsonProperty(PropertyName = "credential")] public Credential Credential { get; private set; }
        public Credential FedId { get; private set; }
        /// <summary>
        /// Private bridge for the JSON "fed_id" string. Reading returns FedId as a string. Writing
        /// adds the "fed_id:" prefix only when the value does not already start with "fed_id", so
        /// "1234" becomes "fed_id:1234" while "fed_id:1234" is kept as is.
        /// </summary>
        [JsonProperty(PropertyName = "fed_id")] private string fedID { get => FedId; set => FedId = value?.StartsWith("fed_id") == true ? value : "fed_id:" + value; }

        [JsonProperty(PropertyName = "name")] public string Name { get; set; } // Catch, this is not CHANGED in ClanMembersTable without --force.
        [JsonProperty(PropertyName = "status_line")] public string StatusLine { get; private set; }
        [JsonProperty(PropertyName = "game")] public string GameProductId { get; private set; }
        [JsonProperty(PropertyName = "avatar")] public string AvatarUrl { get; private set; }
        [JsonProperty(PropertyName = "online")] public bool Online { get; set; }
        /// <summary>
        /// Stays -1 when the JSON value is missing or null, because null values are ignored during
        /// deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "seconds_since_last_status_change", NullValueHandling = NullValueHandling.Ignore)] public int SecondsSinceLastStatusChange { get; private set; } = -1;

        public CustomProperties CustomProperties { get; internal set; }

        internal ClanMember()
        {
            CustomProperties = new CustomProperties();
        }

        /// <summary>
        /// Personal: Update the current object with all the new properties of the given clanMember object.
        /// </summary>
        /// <param name="other">An newer instance of current object.</param>
        public void MergeClanMember(ClanMember other)
        {
            this.Credential = other.Credential;
            this.FedId = other.FedId;
            this.Name = other.Name;
            this.SecondsSinceLastStatusChange = other.SecondsSinceLastStatusChange;
            this.StatusLine = other.StatusLine;
            this.GameProductId = other.GameProductId;
            this.AvatarUrl = other.AvatarUrl;
            this.Online = other.Online;
            // Custom properties are merged by key: matching keys are overwritten, and keys found
            // only on this object are kept.
            foreach (var property in other.CustomProperties)
            {
                this.CustomProperties.AddOrReplace(property.Key, property.Value);
            }
        }
    }
}
