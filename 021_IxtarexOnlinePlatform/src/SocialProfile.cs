/*
 * Holds a social profile read from JSON: its credential, its name and the names of the groups it
 * belongs to.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Ixtarex.Collections;
using System.Net.Http;
using Ixtarex.Util;


namespace Ixtarex.OnlinePlatform
{
	public class SocialProfile
    {
		[JsonProperty(PropertyName = "credential")]
        public Credential Credential {get;set;}

		[JsonProperty(PropertyName = "name")]
        public string Name {get;set;}

        /// <summary>
        /// A null "groups" value in the JSON is ignored, which keeps this empty list.
        /// </summary>
        [JsonProperty(PropertyName = "groups", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> Groups { get; set; } = new List<string>();
	}
}
