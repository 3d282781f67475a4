/*
 * Holds one wall post read from JSON; each property is bound to a JSON key, which lets Json.NET
 * fill the internal setters while other assemblies can only read them.
 */
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json;
using System;

namespace EngineOnline.OnlinePlatform
{
    public class Wall
    {
        #region Public properties
        [JsonProperty("id")]
        public string Id { get; internal set; }

        [JsonProperty("type")]
        public WallActivityType ActivityType { get; internal set; }

        [JsonProperty("text")]
        public string Message { get; internal set; }

        /// <summary>
        /// The actor and target are read as ChatUser objects, so their nested keys use the names
        /// ChatUser declares: credential, nickname and avatar.
        /// </summary>
        [JsonProperty("actor")]
        public ChatUser Sender { get; internal set; }

        [JsonProperty("creation")]
        public DateTimeOffset CreationDate { get; internal set; }

        [JsonProperty("target")]
        public ChatUser Target { get; internal set; }

        [JsonProperty("game")]
        public string ProductId { get; internal set; }

        [JsonProperty("language")]
        public string Language { get; internal set; }

        [JsonProperty("votes")]
        public int Votes { get; internal set; }
        #endregion
    }
}
