/*
 * Carries the settings of one scheduled notification as a mutable struct, with obsolete aliases
 * mapping older names onto Offset, Key and Data.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	public struct NotificationArgs
	{
		public TimeSpan Offset;
		public String Key;
		public String Message;
		public String Action;
		public int IconBadgeNumber;
		public String SoundName;
		public JObject Data;

#pragma warning disable RECS0017 // Possible compare of value type with 'null'

		[Obsolete("Use 'Offset' instead.")]
		public TimeSpan Delay { get => Offset; set => Offset = value; }

		[Obsolete("Use 'Key' instead.")]
		public string Type { get => Key; set => Key = value; }

		[Obsolete("Use 'Data' instead.")]
		public string UserData {
			get => DataAsString;
			// Null clears Data; any other text must parse as a JSON object, or JObject.Parse
			// throws.
			set {
				if (value == null)
					Data = null;
				else
					Data = JObject.Parse(value);
			}
		}
#pragma warning restore RECS0017 // Possible compare of value type with 'null'

		/// <summary>
		/// Compact single-line JSON, or null when Data is null.
		/// </summary>
		public String DataAsString => Data?.ToString(Newtonsoft.Json.Formatting.None);
	}
}
