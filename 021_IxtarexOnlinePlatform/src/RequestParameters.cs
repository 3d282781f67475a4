/*
 * Holds request parameters as named values that keep both the original object and its text form,
 * and serializes them into a query string or request body. The TryAdd overloads add a parameter
 * only when it has something to send, and AddCustomFields adds prefixed custom properties through
 * a converter. FormatType picks the serialization: URL-encoded, URL-encoded with value prefixes,
 * raw text, or JSON built from the original objects. Content wraps that text in StringContent
 * whose media type comes from the chosen format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A fixed set of format instances; converting a string back picks the first listed format with
    /// that media type, so "application/x-www-form-urlencoded" yields FormUrlEncoded and an unknown
    /// type throws.
    /// </summary>
    public class RequestParametersSerializationFormat
    {
        public static RequestParametersSerializationFormat FormUrlEncoded = new RequestParametersSerializationFormat("application/x-www-form-urlencoded");
        public static RequestParametersSerializationFormat FormUrlEncodedCustom = new RequestParametersSerializationFormat("application/x-www-form-urlencoded");
        public static RequestParametersSerializationFormat FormUrlUnencoded = new RequestParametersSerializationFormat("application/x-www-form-urlencoded");
        public static RequestParametersSerializationFormat Json = new RequestParametersSerializationFormat("application/json");
        public static List<RequestParametersSerializationFormat> Formats { get; private set; } = new List<RequestParametersSerializationFormat>() { FormUrlEncoded, FormUrlEncodedCustom, FormUrlUnencoded, Json };

        public int Id { get; private set; }
        public string Format { get; private set; }

        private RequestParametersSerializationFormat()
        {
        }

        private RequestParametersSerializationFormat(string format)
        {
            Format = format;
        }

        /// <summary>
        /// Gives the media type, which is how Content hands FormatType to StringContent.
        /// </summary>
        public static implicit operator string(RequestParametersSerializationFormat requestParametersSerializationFormat)
        {
            return requestParametersSerializationFormat.Format;
        }

        public static implicit operator RequestParametersSerializationFormat(string format)
        {
            return Formats.First(x => x.Format == format);
        }

        public override string ToString()
        {
            return Format;
        }
    }

    /// <summary>
    /// Keeps the original value, used for JSON output and logging, beside its text form, used by
    /// the form encodings; Prefix is put in front only by ToString.
    /// </summary>
    public class RequestValue
    {
        public object Value { get; private set; }
        public string StringValue { get; private set; }
        public string Prefix { get; private set; }

        public RequestValue(object value)
        {
            Value = value;
            // Null becomes an empty string here, unlike the three-argument constructor, which
            // keeps whatever text it is given.
            StringValue = value?.ToString() ?? "";
            Prefix = null;
        }

        public RequestValue(object value, string stringValue, string prefix = null)
        {
            Value = value;
            StringValue = stringValue;
            Prefix = prefix;
        }

        /// <summary>
        /// These conversions let callers assign plain values, e.g. parameters["page"] = 2.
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
            // A null Prefix adds nothing; the prefix itself is not escaped, only the text after
            // it.
            return Prefix + StringValue.EscapeLongDataString();
        }
    }

    ///
    /// <summary>
    /// Wrappers used requests, where content is a FormUrlEncodedContent
    /// Used for POST parameters, and GET query parameters.
    /// </summary>
    ///
    public class RequestParameters : Dictionary<string, RequestValue>
    {
        public RequestParametersSerializationFormat FormatType { get; set; } = RequestParametersSerializationFormat.FormUrlEncoded;

        public HttpContent Content
        {
            get
            {
                // Built anew on each access from the current entries, so later changes show up in
                // the next read.
                return new StringContent(ToString(), Encoding.UTF8, FormatType);
            }
        }

        /// <summary>
        /// Null, a nullable without a value and an empty string are rejected with false; every
        /// overload uses Add, so a key already present throws ArgumentException instead of
        /// returning false.
        /// </summary>
        public bool TryAdd(string key, object value)
        {
            bool canAdd = CanAdd(value);
            if (canAdd)
            {
                value = GetValue(value);
                Add(key, new RequestValue(value, DefaultCustomPropertiesValueConverter.FormatObject(value)));
            }
            return canAdd;
        }

        public bool TryAdd(string key, JToken value)
        {
            if ((value != null) && (!value.IsNullOrEmpty()))
            {
                // JToken is enumerable, so FormatObject writes it as JSON text while the token
                // itself stays the original value.
                Add(key, new RequestValue(value, DefaultCustomPropertiesValueConverter.FormatObject(value)));
                return true;
            }
            return false;
        }

        public bool TryAdd(string key, string value)
        {
            // Null and empty strings are skipped.
            if (!string.IsNullOrEmpty(value))
            {
                Add(key, new RequestValue(value));
                return true;
            }
            return false;
        }

        public bool TryAdd(string key, int? value)
        {
            if (value.HasValue)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }
            return false;
        }

        public bool TryAdd(string key, uint? value)
        {
            if (value.HasValue)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }
            return false;
        }

        public bool TryAdd(string key, long? value)
        {
            if (value.HasValue)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }
            return false;
        }

        public bool TryAdd(string key, bool? value)
        {
            if (value.HasValue)
            {
                Add(key, new RequestValue(value.Value));
                return true;
            }
            return false;
        }

        public bool TryAdd(string key, DateTime? value, string format)
        {
            if (value.HasValue)
            {
                // The text follows the given format string under the current culture, while JSON
                // output uses the DateTime itself.
                Add(key, new RequestValue(value.Value, value.Value.ToString(format)));
                return true;
            }
            return false;
        }

        public void TryAdd<T>(string key, IEnumerable<T> list)
        {
            // Null or empty sequences are skipped silently; otherwise the text is a JSON array
            // such as ["a","b"].
            if ((list != null) && (list.Any()))
            {
                Add(key, new RequestValue(list, JsonConvert.SerializeObject(list)));
            }
        }

        public void TryAdd<T>(string key, Dictionary<string, T> dict)
        {
            // Same as for lists, but the text is a JSON object such as {"a":1}.
            if ((dict != null) && (dict.Any()))
            {
                Add(key, new RequestValue(dict, JsonConvert.SerializeObject(dict)));
            }
        }

        public void AddRequestParameters(RequestParameters other)
        {
            // Entries from other overwrite equal keys instead of throwing; other's FormatType is
            // not taken over.
            if (other == null) return;

            foreach (var kvp in other)
            {
                this[kvp.Key] = kvp.Value;
            }
        }

        public void AddCustomFields<T>(IEnumerable<KeyValuePair<string, T>> customParams, bool enforceUnderscorePrefix = true,  ICustomPropertiesValueConverter converter = null)
        {
            if (customParams == null)
                return;
            if (converter == null)
            {
                converter = new DefaultCustomPropertiesValueConverter();
            }
            // Keys already starting with "_" are kept; others get "_" only when
            // enforceUnderscorePrefix is true. So "color" becomes "_color" and "_size" stays,
            // while "x" and "_x" both map to "_x" and the second Add throws.
            string prefix = enforceUnderscorePrefix ? "_" : "";
            foreach (var customParam in customParams)
            {
                // The converter makes the text: by default "red" is sent as red, while
                // JsonInterpretedConverter sends _json_:"red".
                var requestValue = new RequestValue(customParam.Value, converter.Convert(customParam.Value));
                if (customParam.Key.StartsWith("_"))
                {
                    Add(customParam.Key, requestValue);
                }
                else
                {
                    Add(prefix + customParam.Key, requestValue);
                }
            }
        }

        public string ToUnencodedString()
        {
            // No escaping at all; UnencodedRequestUri uses this for readable output.
            return string.Join("&", this.Select(param => param.Key + "=" + param.Value.StringValue));
        }

        public string ToUrlEncodedString()
        {
            // Escapes keys and values and ignores Prefix; a null text is sent as an empty value.
            return string.Join("&", this.Select(param => param.Key.EscapeLongDataString() + "=" + (param.Value.StringValue ?? "").EscapeLongDataString()));
        }

        public string ToUrlEncodedCustomString()
        {
            // Like the encoded form, but the value goes through RequestValue.ToString, so its
            // Prefix is sent unescaped in front.
            return string.Join("&", this.Select(param => param.Key.EscapeLongDataString() + "=" + param.Value.ToString()));
        }

        public string ToJsonString()
        {
            // Uses the original objects, so numbers and booleans stay JSON numbers and booleans
            // and lists stay arrays; text forms and prefixes are ignored.
            Dictionary<string, object> postContent = new Dictionary<string, object>();
            foreach (var content in this)
            {
                postContent.Add(content.Key, content.Value.Value);
            }
            return JsonConvert.SerializeObject(postContent);
        }

        public override string ToString()
        {
            // The text form follows FormatType, with URL-encoding as the fallback.
            if (FormatType == RequestParametersSerializationFormat.FormUrlEncoded)
            {
                return ToUrlEncodedString();
            }
            else if (FormatType == RequestParametersSerializationFormat.FormUrlEncodedCustom)
            {
                return ToUrlEncodedCustomString();
            }
            else if (FormatType == RequestParametersSerializationFormat.FormUrlUnencoded)
            {
                return ToUnencodedString();
            }
            else if (FormatType == RequestParametersSerializationFormat.Json)
            {
                return ToJsonString();
            }
            //Default
            return ToUrlEncodedString();
        }

        ///
        /// Checks whether a value can be added: it must be non-null, a nullable must have a value
        /// and a string must not be empty.
        ///
        private bool CanAdd(object value)
        {
            if (value == null) return false;

            // Need special handling for nullables
            var type = value.GetType();
            var nullableType = type.GetUnderlyingNullableTypeOrType();
            if (type != nullableType)
            {
                // Reads HasValue by reflection so a nullable can be checked without knowing its
                // type argument.
                return (bool)type.GetFieldOrProperty("HasValue").GetValue(value);
            }

            // Need special handling for strings
            if (value is string)
            {
                return !string.IsNullOrEmpty((string)value);
            }

            return true;
        }

        ///
        /// Gets the unboxed value from a nullable type object
        ///
        private object GetValue(object value)
        {
            // Need special handling for nullables
            var type = value.GetType();
            var nullableType = type.GetUnderlyingNullableTypeOrType();
            if (type != nullableType)
            {
                // Reads Value by reflection; a missing member yields null.
                return type.GetFieldOrProperty("Value")?.GetValue(value);
            }
            return value;
        }
    }
}
