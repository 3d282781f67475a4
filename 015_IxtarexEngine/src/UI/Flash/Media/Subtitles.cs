using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixtarex.Engine.UI.Flash.Media {
	/// <summary>
	/// One subtitle entry: its lines and the time span, in milliseconds, it is shown for.
	/// </summary>
	public class SubtitleEvent {
		public long StartMS { get; private set; }
		public long EndMS { get; private set; }
		public List<string> Lines { get; private set; }

		public SubtitleEvent(long startMS, long endMS, List<string> lines) {
			StartMS = startMS;
			EndMS = endMS;
			Lines = lines;
		}
	}

	/// <summary>
	/// Receives the subtitles active at each video frame: BeginUpdate, one Update per source, then
	/// EndUpdate.
	/// </summary>
	public abstract class SubtitleHandler {
		public abstract void BeginUpdate(long timestampMS);
		public abstract void Update(IEnumerable<SubtitleEvent> currentSubtitles, string sourceID);
		public abstract void EndUpdate();
		public abstract bool Enabled { get; set; }
	}

	/// <summary>
	/// Subtitles read from a SubRip (.srt) file or a SubViewer (.sub) file.
	/// </summary>
	public class SubtitleSource {
		private static readonly Regex SrtTime = new Regex(@"^(\d+):(\d+):(\d+)[,.](\d+)\s*-->\s*(\d+):(\d+):(\d+)[,.](\d+)");
		private static readonly Regex SubTime = new Regex(@"^(\d+):(\d+):(\d+)\.(\d+),(\d+):(\d+):(\d+)\.(\d+)\s*$");

		private List<SubtitleEvent> events = new List<SubtitleEvent>();

		public string Filename { get; private set; }

		public void Init(string filePath) {
			Filename = filePath;
			events.Clear();
			if (!TalrolinStream.Exists(filePath)) {
				return;
			}
			string[] lines;
			using (var reader = new StreamReader(AssetStream.OpenRead(filePath))) {
				lines = reader.ReadToEnd().Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			}
			Parse(lines);
		}

		public bool IsValid() {
			return events.Count > 0;
		}

		public IEnumerable<SubtitleEvent> FindSubtitlesAt(long timestampMS) {
			return events.Where(e => e.StartMS <= timestampMS && timestampMS < e.EndMS).ToList();
		}

		private void Parse(string[] lines) {
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i].Trim();
				Match srt = SrtTime.Match(line);
				if (srt.Success) {
					// SubRip: the text runs up to the next empty line.
					var text = new List<string>();
					while (i + 1 < lines.Length && lines[i + 1].Trim().Length > 0) {
						text.Add(lines[++i].Trim());
					}
					events.Add(new SubtitleEvent(ToMS(srt, 1), ToMS(srt, 5), text));
					continue;
				}
				Match sub = SubTime.Match(line);
				if (sub.Success && i + 1 < lines.Length) {
					// SubViewer: one text line follows, with [br] between the shown lines.
					var text = lines[++i].Trim().Split(new[] { "[br]", "[BR]" }, StringSplitOptions.None).ToList();
					events.Add(new SubtitleEvent(ToMS(sub, 1), ToMS(sub, 5), text));
				}
			}
		}

		/// <summary>
		/// Reads hours, minutes, seconds and the fraction from four groups; the fraction is scaled
		/// by its digit count, so ",5" is 500 ms and ".05" is 50 ms.
		/// </summary>
		private static long ToMS(Match m, int group) {
			long h = long.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture);
			long min = long.Parse(m.Groups[group + 1].Value, CultureInfo.InvariantCulture);
			long s = long.Parse(m.Groups[group + 2].Value, CultureInfo.InvariantCulture);
			string fraction = m.Groups[group + 3].Value;
			long ms = (long)(double.Parse("0." + fraction, CultureInfo.InvariantCulture) * 1000 + 0.5);
			return ((h * 60 + min) * 60 + s) * 1000 + ms;
		}
	}
}
