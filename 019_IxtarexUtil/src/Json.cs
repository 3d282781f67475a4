using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
    /// <summary>
    /// Provide helper function for working with json tokens/objects
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Attempts to convert the given string to the normalized form, which includes sorting of keys and a stable string form. Useful when comparing two identical json objects.
        /// </summary>
        /// <param name="json">The string to deserialize into json</param>
        /// <returns>The normalized version of the given string, or null if the string was empty or null</returns>
        public static string NormalizeJsonString(string json)
        {
            // Empty or null input returns null instead of normalized text.
            if (string.IsNullOrEmpty(json))
                return null;

            return NormalizeToken(Load(json)).ToCompactString();
        }

        private static JToken NormalizeToken(JToken token)
        {
            if (token is JObject obj)
            {
                // Order the keys alphabetically
                var props = new List<JProperty>(obj.Properties());
                // string.CompareTo is culture-sensitive, so key order can depend on the current
                // culture.
                props.Sort((x, y) => x.Name.CompareTo(y.Name));
                var newObject = new JObject();

                foreach (var prop in props)
                {
                    newObject.Add(prop.Name, NormalizeToken(prop.Value));
                }

                return newObject;
            }

            // Array element order is kept, since it carries meaning. Elements are replaced in
            // place, so the loaded token is modified.
            if (token is JArray arr)
            {
                for (int index = 0; index < arr.Count; index++)
                {
                    arr[index] = NormalizeToken(arr[index]);
                }

                return arr;
            }

            return token;
        }

        /// <summary>
        /// Parse the given string as a JToken
        /// </summary>
        /// <param name="jsonStr">String to parse</param>
        /// <returns>JToken</returns>
        public static JToken Load(string jsonStr)
        {
            using (TextReader tr = new StringReader(jsonStr))
            using (var reader = new JsonTextReader(tr))
            {
                return JToken.Load(reader);
            }
        }

        /// <summary>
        /// Parse the given string as a JObject
        /// </summary>
        /// <param name="jsonStr">String to parse</param>
        /// <returns>JObject</returns>
        public static JObject LoadObject(string jsonStr)
        {
            using (TextReader tr = new StringReader(jsonStr))
            using (var reader = new JsonTextReader(tr))
            {
                return JObject.Load(reader);
            }
        }

        /// <summary>
        /// Parse the given string as a JArray
        /// </summary>
        /// <param name="jsonStr">String to parse</param>
        /// <returns>JArray</returns>
        public static JArray LoadArray(string jsonStr)
        {
            using (TextReader tr = new StringReader(jsonStr))
            using (var reader = new JsonTextReader(tr))
            {
                return JArray.Load(reader);
            }
        }

        public static string ToCompactString(this JToken json)
        {
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string ToCompactString(this JObject json)
        {
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string ToLogFriendlyString(this JObject json)
        {
            // Braces are doubled so the text can be embedded in a format string without being read
            // as placeholders.
            return json.ToString(Newtonsoft.Json.Formatting.None).Replace("{", "{{").Replace("}", "}}");
        }

        public static string ToCompactString(this JArray json)
        {
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string ToLogFriendlyString(this JArray json)
        {
            return json.ToString(Newtonsoft.Json.Formatting.None).Replace("{", "{{").Replace("}", "}}");
        }
    }
}
