/*
 * Collects request parameters as a dictionary of named values and serializes them into request
 * bodies. RequestParametersSerializationFormat picks the body encoding and content type.
 * RequestValue keeps each parameter's original object next to the string used for the form
 * encodings. The TryAdd overloads skip null or empty input, and the Add-based members throw on a
 * duplicate key, whereas AddRequestParameters overwrites. The JSON format serializes the original
 * objects, while the form formats use the precomputed strings.
 */
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Reflection;

namespace EngineOnline.OnlinePlatform
{
    public class RequestParametersSerializationFormat
    {
        /// <summary>
        /// Instances are compared by reference, so the three form variants stay distinct even
        /// though they share one content type.
        /// </summary>
        public static RequestParametersSerializationFormat FormUrlEncoded = new RequestParametersSerializationFormat("application/x-www-form-urlencoded");
        public static RequestParametersSerializationFormat FormUrlEncodedCustom = new RequestParametersSerializationFormat("application/x-www-form-urlencoded");
        public static RequestParametersSerializationFormat FormUrlUnencoded = new RequestParametersSerializationFormat("application/x-www-form-urlencoded");
        public static RequestParametersSerializationFormat Json = new RequestParametersSerializationFormat("application/json");

        public int Id { get; private set; }

        public string Format { get; private set; }

        private RequestParametersSerializationFormat()
        {
            // Shouldnt be callable from outside
        }

        private RequestParametersSerializationFormat(string format)
        {
            Format = format;
        }

        /// <summary>
        /// Order matters for the string conversion below, which takes the first entry whose content
        /// type matches.
        /// </summary>
        public static List<RequestParametersSerializationFormat> Formats { get; private set; } = new List<RequestParametersSerializationFormat>
        {
            FormUrlEncoded,
            FormUrlEncodedCustom,
            FormUrlUnencoded,
            Json
        };

        public static implicit operator string(RequestParametersSerializationFormat requestParametersSerializationFormat)
        {
            return requestParametersSerializationFormat.Format;
        }

        public static implicit operator RequestParametersSerializationFormat(string format)
        {
            // For example, "application/x-www-form-urlencoded" yields FormUrlEncoded, never the
            // other two form variants. An unlisted string makes First throw
            // InvalidOperationException.
            return Formats.First(x => x.Format == format);
        }

        public override string ToString()
        {
            return Format;
        }
    }

    public class RequestValue
    {
        public object Value { get; private set; }
        public string StringValue { get; private set; }
        public string Prefix { get; private set; }

        public RequestValue(object value)
        {
            Value = value;
            // A null value gives an empty StringValue, so the form encodings emit key= while JSON
            // emits null.
            StringValue = value?.ToString() ?? "";
            Prefix = null;
        }

        /// <summary>
        /// Lets callers supply a StringValue that differs from Value, such as a formatted date or
        /// JSON text. The form encodings use StringValue, while JSON uses Value.
        /// </summary>
        public RequestValue(object value, string stringValue, string prefix = null)
        {
            Value = value;
            StringValue = stringValue;
            Prefix = prefix;
        }

        /// <summary>
        /// These conversions let plain values be assigned wherever a RequestValue is expected. All
        /// of them use the ToString-based constructor, so float and double follow the current
        /// culture's number format.
        /// </summary>
        public static implicit operator RequestValue(bool value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(float value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(double value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(long value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(short value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(char value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(byte value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(int value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(string value)
        {
            return new RequestValue(value);
        }
        public static implicit operator RequestValue(Credential value)
        {
            return new RequestValue(value);
        }

        public override string ToString()
        {
            // Prefix is prepended unescaped; only StringValue passes through
            // MoreUri.EscapeLongDataString.
            return Prefix + MoreUri.EscapeLongDataString(StringValue);
        }
    }

    public class RequestParameters : Dictionary<string, RequestValue>
    {
        // Cheat by using the "HttpContent" baseclass instead of the HttpStringContent used in UWP
        public HttpContent Content => new StringContent(ToString(), Encoding.UTF8, FormatType);

        /// <summary>
        /// Defaults to the url-encoded form. It also serves as the media type of Content, which is
        /// rebuilt from ToString on every read.
        /// </summary>
        public RequestParametersSerializationFormat FormatType { get; set; } = RequestParametersSerializationFormat.FormUrlEncoded;

        public bool TryAdd(string key, object value)
        {
            // Null and empty strings are refused. Any other value is stored with a string from
            // FormatObject, so a list becomes JSON array text.
            var toReturn = CanAdd(value);
            if (toReturn)
            {
                value = GetValue(value);
                Add(key, new RequestValue(value, DefaultCustomPropertiesValueConverter.FormatObject(value)));
            }

            return toReturn;
        }

        public bool TryAdd(string key, JToken value)
        {
            if (value != null && !value.IsNullOrEmpty())
            {
                // A JToken is enumerable, so FormatObject serializes it to JSON text, and a string
                // token keeps its quotes.
                Add(key, new RequestValue(value, DefaultCustomPropertiesValueConverter.FormatObject(value)));
                return true;
            }

            return false;
        }

        public bool TryAdd(string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Only null or empty strings are skipped; whitespace-only values are added.
                Add(key, new RequestValue(value));
                return true;
            }

            return false;
        }

        public bool TryAdd(string key, int? value)
        {
            if (value != null)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }

            return false;
        }

        public bool TryAdd(string key, uint? value)
        {
            if (value != null)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }

            return false;
        }

        public bool TryAdd(string key, long? value)
        {
            if (value != null)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }

            return false;
        }

        public bool TryAdd(string key, bool? value)
        {
            if (value != null)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }

            return false;
        }

        public bool TryAdd(string key, DateTime? value, string format)
        {
            if (value != null)
            {
                // StringValue uses the given format, but the JSON encoding serializes the DateTime
                // itself and ignores that string.
                Add(key, new RequestValue(value.Value, value.Value.ToString(format)));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other overloads this returns nothing, and null or empty sequences are skipped
        /// without notice.
        /// </summary>
        public void TryAdd<T>(string key, IEnumerable<T> list)
        {
            if (list != null && list.Any())
            {
                // Stored as JSON array text for the form encodings, e.g. ["a","b"].
                Add(key, new RequestValue(list, JsonConvert.SerializeObject(list)));
            }
        }

        public void TryAdd<T>(string key, Dictionary<string, T> dict)
        {
            if (dict != null && dict.Any())
            {
                Add(key, new RequestValue(dict, JsonConvert.SerializeObject(dict)));
            }
        }

        /// <summary>
        /// Will add all the key,pair values in the provided dictionary to the current RequestParameters.
        /// In the case of duplicate entries, it will take the later values and discard the previous ones.
        /// </summary>
        public void AddRequestParameters(RequestParameters other)
        {
            if (other == null)
                return;

            foreach (var kvp in other)
            {
                // The indexer replaces existing keys instead of throwing, and both dictionaries
                // then reference the same RequestValue objects.
                this[kvp.Key] = kvp.Value;
            }
        }

        public void AddCustomFields<T>(IEnumerable<KeyValuePair<string, T>> customParams, bool enforceUnderscorePrefix = true, ICustomPropertiesValueConverter converter = null)
        {
            if (customParams == null)
                return;

            converter = converter ?? new DefaultCustomPropertiesValueConverter();

            // Keys that already start with an underscore are kept as they are, so level becomes
            // _level and _score stays _score. When the flag is false, no key changes.
            var prefix = enforceUnderscorePrefix ? "_" : "";

            foreach (var customParam in customParams)
            {
                var value = new RequestValue(customParam.Value, converter.Convert(customParam.Value));

                // Add throws ArgumentException if the resulting key already exists, including a
                // key added earlier in this same loop.
                if (customParam.Key.StartsWith("_"))
                    Add(customParam.Key, value);
                else
                    Add(prefix + customParam.Key, value);
            }
        }

        public string ToUnencodedString()
        {
            // Keys and StringValues are joined exactly as they are, e.g. a=1&b=x y.
            return string.Join("&", this.Select(param => $"{param.Key}={param.Value.StringValue}"));
        }

        public string ToUrlEncodedString()
        {
            // Escapes both the key and the value, and a null StringValue becomes empty.
            return string.Join("&", this.Select(param => $"{MoreUri.EscapeLongDataString(param.Key)}={MoreUri.EscapeLongDataString(param.Value.StringValue ?? "")}"));
        }

        // Uses RequestValue.ToString() for the value, i.e. its Prefix followed by the escaped StringValue.
        // A quick solution to the custom parameters that need a _json_ prefix, but yet use standard http headers
        public string ToUrlEncodedCustomString()
        {
            return string.Join("&", this.Select(param => $"{MoreUri.EscapeLongDataString(param.Key)}={param.Value.ToString()}"));
        }

        public string ToJsonString()
        {
            // Built from Value rather than StringValue, so numbers, booleans and collections keep
            // their JSON types.
            var dict = new Dictionary<string, object>();
            foreach (var parameter in this)
            {
                dict.Add(parameter.Key, parameter.Value.Value);
            }

            return JsonConvert.SerializeObject(dict);
        }

        public override string ToString()
        {
            // Compared by reference against the static instances, and an unrecognised format falls
            // back to url-encoding.
            if (FormatType == RequestParametersSerializationFormat.FormUrlEncoded)
                return ToUrlEncodedString();
            else if (FormatType == RequestParametersSerializationFormat.FormUrlEncodedCustom)
                return ToUrlEncodedCustomString();
            else if (FormatType == RequestParametersSerializationFormat.FormUrlUnencoded)
                return ToUnencodedString();
            else if (FormatType == RequestParametersSerializationFormat.Json)
                return ToJsonString();
            else
                return ToUrlEncodedString();
        }

        // These are not strictly json-related, but we only currently require the extra stuff when
        // we're creating a JSON content.  Needs to be moved out into a more JsonContent-specific
        // version if we need it for e.g. form or query string encoded versions
        private bool CanAdd(object value)
        {
            // Only null and empty strings are refused outright; other objects pass unless the
            // Nullable branch reports no value.
            if (value == null)
                return false;

            var type = value.GetType();
            // The two types differ only when the value's type is a Nullable<T>. Reflection is used because the T
            // is not known at compile time.
            var underlyingType = JsonExtensionFederation.GetUnderlyingNullableTypeOrType(type);

            if (type != underlyingType)
            {
                var hasValue = MoreReflection.GetFieldOrProperty(type, "HasValue",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
                return (bool)hasValue.GetValue(value);
            }
            else if (value is string)
            {
                return !string.IsNullOrEmpty((string)value);
            }
            else
                return true;
        }

        private object GetValue(object value)
        {
            var type = value.GetType();
            var underlyingType = JsonExtensionFederation.GetUnderlyingNullableTypeOrType(type);

            if (type != underlyingType)
            {
                var valueMember = MoreReflection.GetFieldOrProperty(type, "Value",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
                // Returns the wrapped value for a Nullable type, and the object unchanged
                // otherwise.
                return valueMember?.GetValue(value);
            }
            else
                return value;
        }
    }
}
