/*
 * Provides one shared Json.NET settings object and serializer that serialize only members
 * explicitly marked for serialization, whatever mode each type declares.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System.Collections.Generic;

namespace Game.Utils
{
    class JsonOptInContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            // Replaces the requested mode with OptIn, so members without a JsonProperty or
            // DataMember attribute are skipped.
            return base.CreateProperties(type, MemberSerialization.OptIn);
        }
    }

    public static class GameJson
    {
        public static readonly JsonSerializerSettings OPT_IN_SETTINGS = new JsonSerializerSettings() { ContractResolver = new JsonOptInContractResolver() };
        public static readonly JsonSerializer OPT_IN_SERIALIZER = JsonSerializer.Create(OPT_IN_SETTINGS);
    }
}
