using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
    /// <summary>
    /// Provide helper function for working with json tokens/objects
    /// </summary>
    public static class JObjectExtensions
    {
        public static void Populate<T>(this JObject value, T target) where T : class
        {
            using (var reader = value.CreateReader())
            {
                // Copies matching properties into an existing object using default serializer
                // settings instead of creating a new instance.
                JsonSerializer.CreateDefault().Populate(reader, target);
            }
        }
    }
}
