using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
	/// <summary>
	/// Reads a named value of a JSON object without throwing: a null object, a missing key, a
	/// null value or a value of another type gives the default.
	/// </summary>
	public static partial class JTokenExtentions
	{
		public enum DateTimeFormat
		{
			ISO8601,
			EpochSecondsLong,
		}

		private static JToken GetChild(JToken token, string key)
		{
			var value = (token as JObject)?[key];
			return value == null || value.Type == JTokenType.Null || value.Type == JTokenType.Undefined ? null : value;
		}

		public static T SafeGet<T>(this JToken token, string key, T defaultValue = default(T))
		{
			var value = GetChild(token, key);
			if (value == null)
			{
				return defaultValue;
			}
			try
			{
				return value.ToObject<T>();
			}
			catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
			{
				return defaultValue;
			}
		}

		public static string SafeGetString(this JToken token, string key, string defaultValue = null)
		{
			var value = GetChild(token, key) as JValue;
			if (value == null)
			{
				return defaultValue;
			}
			return value.Type == JTokenType.Date ? ((DateTime)value).ToISO8601() : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
		}

		public static int SafeGetInt(this JToken token, string key, int defaultValue = 0)
			=> token.SafeGet(key, defaultValue);

		public static bool SafeGetBool(this JToken token, string key, bool defaultValue = false)
			=> token.SafeGet(key, defaultValue);

		public static T[] SafeGetArray<T>(this JToken token, string key, T[] defaultValue = null)
			=> GetChild(token, key) is JArray ? token.SafeGet(key, defaultValue) : defaultValue;

		/// <summary>
		/// A JSON date is taken as it is; text is read in the given format, a number as seconds
		/// since 1970. Anything else gives default(DateTime).
		/// </summary>
		public static DateTime SafeGetDateTime(this JToken token, string key, DateTimeFormat format = DateTimeFormat.ISO8601)
		{
			var value = GetChild(token, key);
			try
			{
				switch (value?.Type)
				{
					case JTokenType.Date:
						return (DateTime)value;
					case JTokenType.Integer:
					case JTokenType.Float:
						return DateTimeUtil.FromEpoch((long)value);
					case JTokenType.String:
						var text = (string)value;
						if (format == DateTimeFormat.EpochSecondsLong)
						{
							return DateTimeUtil.FromEpoch(long.Parse(text, CultureInfo.InvariantCulture));
						}
						return text.FromISO8601();
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
			{
			}
			return default(DateTime);
		}

		/// <summary>
		/// The plain value (number, text, bool, date) under the key, or null.
		/// </summary>
		public static IComparable SafeGetComparable(this JToken token, string key)
			=> (GetChild(token, key) as JValue)?.Value as IComparable;
	}
}
