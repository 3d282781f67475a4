/*
 * Models one chat message that the Newtonsoft JSON serializer fills through the JsonProperty
 * names, and renders its text as HTML-escaped markup with links. The two formatted properties each
 * run FormatStringToHtml once, on first read, and cache the result. Messages sort by send time
 * through CompareTo, but equality, hashing and the == and != operators all compare only Id. The
 * URL helpers decide whether a string is already percent-encoded by checking whether decoding it
 * changes it.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Converters;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	public class ChatMessage : IComparable<ChatMessage>, IComparable, ICustomProperties
	{
		/// <summary>
		/// The property name under which the unformatted message text is looked up in
		/// CustomProperties.
		/// </summary>
		public static string OriginalMessageJsonPropertyName => "_original_message";
		public static string Type => "message";

		[JsonProperty(PropertyName="sender")]
		public ChatUser Sender { get; set; }

		[JsonProperty(PropertyName="moderator")]
		public bool IsModerator { get; set; }

        [JsonProperty(PropertyName = "msg")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

		[JsonProperty(PropertyName="sent")]
		public DateTimeOffset DateSent { get; set; }

		public string OriginalMessage => CustomProperties.Get(OriginalMessageJsonPropertyName, Message);

		public bool IsHistorical { get; set; }

		/// <summary>
		/// Null until FormattedMessage is first read, and then it holds that result, so it reflects
		/// Message as it was at that moment.
		/// </summary>
		string formattedMessage;
		public string FormattedMessage
		{
			get
			{
				if (formattedMessage == null)
				{
					formattedMessage = FormatStringToHtml(Message);
				}

				return formattedMessage;
			}
		}

		string formattedOriginalMessage;
		public string FormattedOriginalMessage
		{
			get
			{
				if (formattedOriginalMessage == null)
				{
					formattedOriginalMessage = FormatStringToHtml(OriginalMessage);
				}

				return formattedOriginalMessage;
			}
		}

		public CustomProperties CustomProperties { get; protected set; } = new CustomProperties();

		internal ChatMessage()
		{

		}

		public static string FormatStringToHtml(string raw)
		{
			if (raw == null)
				return null;

			RegexOptions options = RegexOptions.IgnoreCase;
			options |= RegexOptions.Compiled;

			// The link pattern has an optional scheme, a dotted host, a 2 to 6 letter suffix, and
			// path characters that include spaces.
			var reg = new Regex(@"(https?://)?([\da-z\.-]+)\.([a-z\.]{2,6})([/\w \.-]*)*/?", options);
			var res = new StringBuilder();
			int last = 0;
			foreach (Match m in reg.Matches(raw))
			{
				// The text between the previous match and this one is HTML-encoded before it is
				// appended, so only the generated anchor tags stay as markup.
				res.Append(WebUtility.HtmlEncode(raw.Substring(last, m.Index - last)));

				string href = m.Value.Contains(@"://") ? m.Value : "http://" + m.Value;
				res.Append("<a href=\"")
					.Append(WebUtility.HtmlEncode(href))
					.Append("\">")
					.Append(WebUtility.HtmlEncode(m.Value))
					.Append("</a>");

				last = m.Index + m.Length;
			}
			// Appends the text after the last match, or the whole string HTML-encoded if nothing
			// matched.
			res.Append(WebUtility.HtmlEncode(raw.Substring(last)));

			return res.ToString();
		}

		public static string GetEncodedUrl(string href)
		{
			if (IsUrlEncoded(href))
				return href;
			else
				return WebUtility.UrlEncode(href);
		}

		public static string GetDecodedUrl(string href)
		{
			if (IsUrlEncoded(href))
				return WebUtility.UrlDecode(href);
			else
				return href;
		}

		/// <summary>
		/// Decoding "a%20b" gives "a b", so that string counts as encoded; "a b" decodes to itself,
		/// so it does not.
		/// </summary>
		public static bool IsUrlEncoded(string href)
		{
			return WebUtility.UrlDecode(href) != href;
		}

		/// <summary>
		/// Orders by DateSent alone, so two messages sent at the same instant compare as 0 even
		/// when their Ids differ.
		/// </summary>
		public int CompareTo(ChatMessage other)
		{
			return this.DateSent.CompareTo(other.DateSent);
		}

		public int CompareTo(object obj)
		{
			return CompareTo((ChatMessage)obj);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			ChatMessage chat = obj as ChatMessage;
			if ((object)chat == null)
			{
				return false;
			}
			else
			{
				return Id == chat.Id;
			}
		}

		public bool Equals(ChatMessage p)
		{
			if ((object)p == null)
			{
				return false;
			}
			else
			{
				return Id == p.Id;
			}
		}

		/// <summary>
		/// Uses Id only, which keeps it consistent with Equals, and Id must be non-null before the
		/// message is hashed.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		public static bool operator ==(ChatMessage a, ChatMessage b)
		{
			// The reference check comes first, so two null operands compare as equal.
			if ((object)a == (object)b)
			{
				return true;
			}
			if ((object)a == null || (object)b == null)
			{
				return false;
			}
			return a.Id == b.Id;
		}

		public static bool operator !=(ChatMessage a, ChatMessage b)
		{
			return !(a == b);
		}
	}
}
