/*
 * Json.NET data shapes: each JsonProperty maps a property to the JSON key it reads and writes, so
 * DisplayName reads "EmpireName" and CrewLogoData reads "EmpireLogo". FedId has no attribute, so
 * it uses its own name.
 */
using Newtonsoft.Json;

namespace Game.Social
{
    public class PlayerInfo
    {
        public string FedId { get; set; }

        [JsonProperty(PropertyName = "EmpireName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "PlayerLevel")]
        public int Level { get; set; }
		
		[JsonProperty(PropertyName = "PlayerThrophies")]
        public int PlayerThrophies { get; set; }

        [JsonProperty(PropertyName = "PlayerAvatar")]
        public string Avatar { get; set; }

        [JsonProperty(PropertyName = "CrewName")]
        public string CrewName { get; set; }

        [JsonProperty(PropertyName = "EmpireLogo")]
        public string CrewLogoData { get; set; }

        /// <summary>
        /// FriendsData compares this with its UserProfileVersion to decide which friends count as
        /// valid.
        /// </summary>
        [JsonProperty(PropertyName = "CurrentProfileVersion")]
        public int CurrentProfileVersion { get; set; }
    }

    public class SocialAccoutData
    {
        [JsonProperty(PropertyName = "PlayerName")]
        public string PlayerName { get; set; }

        /// <summary>
        /// Read from the same "PlayerLevel" key as PlayerInfo.Level, but held here as a double
        /// rather than an int.
        /// </summary>
        [JsonProperty(PropertyName = "PlayerLevel")]
        public double Level { get; set; }

        [JsonProperty(PropertyName = "HardCurrency")]
        public int HardCurrency { get; set; }

        [JsonProperty(PropertyName = "SoftCurrency")]
        public int SoftCurrency { get; set; }

        [JsonProperty(PropertyName = "BPCToken")]
        public int BPCToken { get; set; }

        [JsonProperty(PropertyName = "Key")]
        public int Key { get; set; }

        [JsonProperty(PropertyName = "CredType")]
        public string CredType { get; set; }
    }
}
