/*
 * Carries a social profile's credential, name and group names, mapped from JSON by Newtonsoft
 * attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
    public class SocialProfile
    {
        [JsonProperty(PropertyName = "credential")] public Credential Credential { get; set; }
        [JsonProperty(PropertyName = "name")] public string Name { get; set; } // Catch, this is not CHANGED in ClanMembersTable without --force.
        /// <summary>
        /// A missing or null "groups" value leaves this list empty rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "groups", NullValueHandling = NullValueHandling.Ignore)] public List<string> Groups { get; set; } = new List<string>();
    }
}
