/*
 * Serializes any ICustomProperties object as its normal JSON plus one extra property per
 * CustomProperties entry. Deserializing fills the object from the JSON and also copies every
 * top-level property whose name starts with "_" into CustomProperties. Writing briefly disables
 * the converter on the current thread so the inner serialization, which uses the default settings
 * holding this converter, does not call back into WriteJson.
 */
using System;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    public class ICustomPropertiesConverter : JsonConverter
    {
        /// <summary>
        /// Thread-static so that disabling the converter during one thread's WriteJson does not
        /// affect serialization running on other threads.
        /// </summary>
        [ThreadStatic] private static bool disabled;

        private bool Disabled
        {
            get => disabled;
            set => disabled = value;
        }

        public override bool CanWrite => !Disabled;


        public override bool CanConvert(Type objectType)
        {
            return typeof(ICustomProperties).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (existingValue == null)
            {
                // Non-public constructors are allowed here; for a JSON null the new instance is
                // discarded and null is returned.
                existingValue = Activator.CreateInstance(objectType, true);
            }

            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            ICustomProperties prop = existingValue as ICustomProperties;
            if (prop.CustomProperties == null)
            {
                throw new NullReferenceException("prop.CustomProperties is null");
            }
            
            JToken token = JToken.Load(reader);
            
            token.Populate(prop);
            
            if (token is JObject json)
            {
                foreach (JProperty jprop in json.Properties())
                {
                    // Example: {"name":"a","_color":"red"} populates the object and also stores
                    // "red" in CustomProperties under "_color".
                    if (jprop.Name.StartsWith("_"))
                    {
                        prop.CustomProperties.AddOrReplace(jprop.Name, jprop.Value.ToObject<object>());
                    }
                }
            }

            return prop;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // While Disabled is true CanWrite is false, so JToken.FromObject serializes value
            // without this converter and does not recurse; finally re-enables it even if that
            // throws.
            Disabled = true; //!\ Magic! :]
            JToken t;
            try
            {
                t = JToken.FromObject(value);
            }
            finally
            {
                Disabled = false;
            }

            // Values that do not serialize to a JSON object get no custom properties and are
            // written as they are.
            if (!(t is JObject json))
            {
                if (t == null)
                {
                    writer.WriteNull();
                }
                else
                {
                    writer.WriteRaw(t.ToCompactString());
                }

                return;
            }

            ICustomProperties prop = value as ICustomProperties;
            if (prop.CustomProperties == null)
            {
                throw new NullReferenceException("prop.CustomProperties is null");
            }

            foreach (var kvp in prop.CustomProperties)
            {
                // JObject.Add throws if a key matches a property already present in the serialized
                // object, and a null value becomes a JSON null.
                json.Add(kvp.Key, kvp.Value != null ? JToken.FromObject(kvp.Value) : null);
            }

            writer.WriteRawValue(json.ToCompactString());
        }
    }
}
