/*
 * Pairs a raw wall post with the typed notification payload that Clan.SendNotification serializes
 * into the post's message and Clan.GetLastAlerts parses back; ExtraFields is null when that
 * message did not deserialize.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;

using Ixtarex.Collections;
using Ixtarex.Logs;

using Ixtarex.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;


namespace EngineOnline.OnlinePlatform
{
    public class ClanWallPostExtraFields
    {
        [JsonProperty("Type")]
        public ClanNotifictionType Type { get; internal set; }

        [JsonProperty("Receiver")]
        public ClanMember Receiver { get; internal set; }

        [JsonProperty("TriggeredBy")]
        public ClanMember TriggeredBy { get; internal set; }
    }

    public class ClanWallPost
    {
        public Wall OriginalPost { get; internal set; }
        public ClanWallPostExtraFields ExtraFields { get; internal set; }
    }
}
