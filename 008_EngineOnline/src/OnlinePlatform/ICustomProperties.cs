/*
 * Marks a type as exposing CustomProperties, kept out of Json.NET serialization by JsonIgnore.
 */
using Newtonsoft.Json;

namespace EngineOnline.OnlinePlatform
{
    interface ICustomProperties
    {
        [JsonIgnore]
        CustomProperties CustomProperties { get; }
    }
}
