/*
 * Holds clan wall post data. A wall post is paired with extra fields that Json.NET fills from keys
 * named exactly like the C# members.
 */
using System;

using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class ClanWallPostExtraFields
    {
        #region Message Extra Fields

        /// <summary>
        /// nameof fixes the JSON key to the literal member name, "Type", and it follows any rename
        /// of the property.
        /// </summary>
        [JsonProperty(nameof(Type))]
        public ClanNotifictionType Type { get; internal set; }

        [JsonProperty(nameof(Receiver))]
        public ClanMember Receiver { get; internal set; }

        [JsonProperty(nameof(TriggeredBy))]
        public ClanMember TriggeredBy { get; internal set; }
        
        public ClanWallPostExtraFields() { }

        #endregion

    }


    public class ClanWallPost
    {
        public Wall OriginalPost { get; internal set; }
        public ClanWallPostExtraFields ExtraFields { get; internal set; }
        public ClanWallPost() { }
    }
}
