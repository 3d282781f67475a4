/*
 * Builds the list of credit lines shown by a UI component from two optional sources: a
 * localization table and a line-based HTML file. GetCredits creates one set of format parameters
 * (client id, version, revision, game name) and passes it to both readers, which append to a
 * shared list in order, table entries first. HTML lines are split into tags, which are copied
 * unchanged, and text between them, which is localized and font-encoded.
 */
using System;
using System.Collections.Generic;
using System.Text; 
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Create component to read the credits table and credits html file
	/// </summary>
	[Component("UI/Credits", false)]
	[GenerateAspectInformation]
	public class CreditsComponent : Component
	{
		[GenerateFastAccess]
		public string CreditsTableId { get; set; } = "credits";

		[GenerateFastAccess]
		public string CreditsHtmlFile { get; set; } = "Localization/Credits.html";

		[GenerateFastAccess]
		public bool ReadCreditsHtmlFile { get; set; } = true;

		[GenerateFastAccess]
		public bool ReadCreditsTableId { get; set; }

		public override void OnStart()
		{
			base.OnStart();
		}

		/// <summary>
		/// If either reader throws, the exception is logged and the lines already appended are
		/// still returned, so the result can be partial.
		/// </summary>
		public List<string> GetCredits()
		{
			var lines = new List<string>();
			try
			{
				var formatParams = GetFormatParams();
				ReadLocalizationTable(lines, formatParams);
				ReadHtmlFile(lines, formatParams);
			}
			catch (Exception e)
			{
				LogGeneric(e);
			}

			return lines;
		}

		/// <summary>
		/// Keys are the lowercased parameter names, such as "gamename", and the values are read
		/// fresh on each GetCredits call.
		/// </summary>
		private Dictionary<string, object> GetFormatParams()
		{
			var defParams = new Dictionary<string, object>
			{
				{ "ClientId".ToLowerInvariant(), GameApplication.Instance.ClientId },
				{ "Version".ToLowerInvariant(), GameApplication.Instance.Version },
				{ "Revision".ToLowerInvariant(), GameApplication.Instance.Revision },
				{ "GameName".ToLowerInvariant(), World.GetApplicationSystem<GameDefinitionSystem>().GameName }
			};
			return defParams;
		}

		/// <summary>
		/// This source is off unless ReadCreditsTableId is set. With the default table id, a key
		/// "intro" becomes the LocId "credits.intro", and lines follow the enumeration order of
		/// StringMap.Keys.
		/// </summary>
		private void ReadLocalizationTable(List<string> lines, Dictionary<string, object> formatParams)
		{
			if (!ReadCreditsTableId)
			{
				return;
			}

			var stringTable = World.GetLocalization().GetTable(CreditsTableId);
			if (stringTable != null)
			{
				foreach (var key in stringTable.StringMap.Keys)
				{
					var locId = (LocId)(CreditsTableId + "." + key);
					lines.Add(World.GetLocalization().FormatString(locId, null, formatParams));
				}
			}
		}

		private void ReadHtmlFile(List<string> lines, Dictionary<string, object> formatParams)
		{
			if (!ReadCreditsHtmlFile)
			{
				return;
			}

			if (!TalrolinStream.Exists(CreditsHtmlFile))
			{
				return;
			}

			// One builder serves every line of the file, and FormatLine clears it before each use.
			var builder = new StringBuilder(8192);
			var htmlLines = AssetStream.ReadAllLines(CreditsHtmlFile, false);

			foreach (var line in htmlLines)
			{
				lines.Add(FormatLine(line, formatParams, builder));
			}
		}

		/// <summary>
		/// The i-th '&lt;' is paired with the i-th '&gt;'. For "Hi &lt;b&gt;x&lt;/b&gt;", the
		/// fragments "Hi " and "x" are formatted, while "&lt;b&gt;" and "&lt;/b&gt;" are appended
		/// verbatim. Empty lines still yield an entry.
		/// </summary>
		private string FormatLine(string line, Dictionary<string, object> formatParams, StringBuilder builder)
		{
			if (string.IsNullOrEmpty(line))
			{
				return "";
			}

			builder.Clear();

			var smallerThanIndexes = line.AllIndexesOf("<");
			var greaterThanIndexes = line.AllIndexesOf(">");

			if (smallerThanIndexes.Count != greaterThanIndexes.Count)
			{
				throw new HtmlException("Not the same number of < and > on a credit line.");
			}

			var currentLinePosition = 0;
			for (var i = 0; i < smallerThanIndexes.Count; i++)
			{
				var start = smallerThanIndexes[i];
				var stop = greaterThanIndexes[i];
				var tagLength = stop - start + 1;

				if (currentLinePosition < start)
				{
					var fragment = line.Substring(currentLinePosition, start - currentLinePosition);
					fragment = World.GetLocalization().FormatString((LocId)fragment, null, formatParams);
					fragment = World.GetLocalization().ApplyFontAsLengthEncode(fragment);
					builder.Append(fragment);
					currentLinePosition = start;
				}

				// add the html
				builder.Append(line.Substring(start, tagLength));

				// This skips past the closing '>' so the next fragment starts after the tag.
				currentLinePosition = stop + 1;
			}

			// any remaining content
			if (currentLinePosition < line.Length)
			{
				var fragment = line.Substring(currentLinePosition);
				fragment = World.GetLocalization().FormatString((LocId)fragment, null, formatParams);
				fragment = World.GetLocalization().ApplyFontAsLengthEncode(fragment);
				builder.Append(fragment);
			}

			return builder.ToString();
		}
	}
}
