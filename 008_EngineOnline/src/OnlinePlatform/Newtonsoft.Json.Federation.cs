/*
 * Extends Newtonsoft.Json with the converter and settings that the federation installs as the
 * process-wide default serializer settings. Objects that carry a custom-properties bag are written
 * as their normal JSON object plus one extra member per bag entry. When read back, any member
 * whose name starts with an underscore is copied into the bag. Two small extension helpers test
 * tokens for emptiness and unwrap nullable types.
 */
namespace EngineOnline.OnlinePlatform
{
    using System;
    using Ixtarex.Util;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ICustomPropertiesConverter : JsonConverter
    {
        /// <summary>
        /// The flag is per thread, so turning the converter off for one serialization leaves other
        /// threads still using it.
        /// </summary>
        [ThreadStatic]
        private static bool disabled;
        private bool Disabled
        {
            get { return ICustomPropertiesConverter.disabled; }
            set { ICustomPropertiesConverter.disabled = value; }
        }

        public override bool CanWrite
        {
            get { return !Disabled; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ICustomProperties).IsAssignableFrom(objectType);
        }

        

        /// <summary>
        /// Builds the target when none is given, fills it from the JSON object, then copies
        /// underscore-prefixed members into the bag, so {"a":1,"_x":2} puts the key _x with value 2
        /// into CustomProperties.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null reads as null. The true argument allows non-public parameterless
            // constructors.
            if (existingValue == null)
                existingValue = Activator.CreateInstance(objectType, true);

            if (reader.TokenType == JsonToken.Null)
                return null;

            ICustomProperties prop = existingValue as ICustomProperties;

            if (prop.CustomProperties == null)
                throw new NullReferenceException("prop.CustomProperties is null");

			JToken jtoken = JToken.Load(reader);
			((JObject)jtoken).Populate<ICustomProperties>((ICustomProperties)prop);
			JObject jobj = jtoken as JObject;

			if (jobj != null)
			{
				foreach (var _property in jobj.Properties())
				{
					// Members without a leading underscore are not copied into the bag.
					if (_property.Name.StartsWith("_"))
						prop.CustomProperties.AddOrReplace(_property.Name, _property.Value.ToObject<object>());
				}
			}

			return prop;
		}

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Disabled = true;// Prevents an infinite recursion
            // JToken.FromObject serializes with the default settings, which include this
            // converter; CanWrite is false here, so the object is serialized by its members
            // instead of re-entering WriteJson.
            JToken jtoken = JToken.FromObject(value);
            Disabled = false;

            JObject jobj = jtoken as JObject;
            if (jtoken == null)
            {
                writer.WriteNull();
                return;
            }

            // A value that serializes to a non-object token, such as a string or array, is written
            // unchanged and gets no custom properties.
            if (jobj == null)
            {
                writer.WriteRaw(jtoken.ToCompactString());
                return;
            }

            ICustomProperties prop = (ICustomProperties)value;

            if (prop.CustomProperties == null)
                throw new NullReferenceException("prop.CustomProperties is null");

			// JObject.Add throws if a bag key equals a member name already present; null bag
			// values are written as JSON null.
			foreach (var _property in prop.CustomProperties)
				jobj.Add(_property.Key, _property.Value != null ? JToken.FromObject(_property.Value) : null);

			writer.WriteRawValue(jobj.ToCompactString());
		}
	}

    /// <summary>
    /// Custom serialisation settings for Sessions
    /// </summary>
    public class FederationJsonSerializerSettings : JsonSerializerSettings
    {
        public FederationJsonSerializerSettings() : base()
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace; //Override the target with whole new instance or it will Append or Merge
            Converters.Add(new CredentialConverter());
            Converters.Add(new ICustomPropertiesConverter());
        }
    }

    public static class JsonExtensionFederation
    {
        /// <summary>
        /// Checks whether the JToken is an empty container or a JProperty
        /// with an empty or null value, or any JSON null representation.
        /// </summary>
        /// <param name="token">The JSON to be checked.</param>
        /// <returns>True if the criteria are met, otherwise false.</returns>
        public static bool IsNullOrEmpty(this JToken token)
        {
            // For example, [] and "" give true, and so does a property whose value is null, but a
            // property whose value is "" gives false because only its value's Null type is
            // checked.
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (
                       token.Type == JTokenType.Property &&
                       ((JProperty)token).Value.Type == JTokenType.Null
                   ) ||
                   token.Type == JTokenType.Null;
        }

        /// <summary>
        /// For example, int? gives int, and int or string come back unchanged.
        /// </summary>
        public static Type GetUnderlyingNullableTypeOrType(this Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            return underlyingType ?? type;
        }
    }
}
