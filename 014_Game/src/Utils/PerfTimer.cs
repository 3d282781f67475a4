/*
 * Times a span of work from construction to Dispose, for use in a using block, and prints indented
 * start and end lines to a writer. A static nesting counter shared by all timers indents nested
 * timers. The constructor raises it after printing the start line and Dispose lowers it before
 * printing the end line, so both lines of one timer line up. An optional history collects every
 * reported duration for a later sorted or grouped dump.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Game.Utils
{
	public sealed class PerfTimer : IDisposable
	{
		public enum EWriterOption
		{
			WriterAndFile,
			WriterOnly,
			FileOnly,

			None
		}

		/// <summary>
		/// Null while history is disabled; Write adds to it only when enabled.
		/// </summary>
		static List<(String, TimeSpan)> s_history;

		String _message;
		TextWriter _writer;
		int _level;
		Stopwatch _watch;
		static int s_level = 0;

		public static EWriterOption WriterOption { get; set; } = EWriterOption.WriterAndFile;
		static bool PrintToFile => WriterOption == EWriterOption.WriterAndFile || WriterOption == EWriterOption.FileOnly;
		static bool UseWriter => WriterOption == EWriterOption.WriterAndFile || WriterOption == EWriterOption.WriterOnly;

        public PerfTimer(String message, String preMessage = null, TextWriter writer = null, int level = 0)
		{
			_message = message;
			_writer = writer;
			_level = level;
			_Write(preMessage, _writer, _level);
			s_level++;
			_watch = Stopwatch.StartNew();
		}

		public void Dispose()
		{
			_watch.Stop();
			s_level--;
			Write(_watch, _message, _writer, _level);

			_writer = null;
			_watch = null;
		}

		public static IDisposable CreatePerfTimer(string message)
		{
			return new PerfTimer(message);
		}

		public static IDisposable CreatePerfTimerNoWriters(string message)
		{
			// TextWriter.Null discards the lines, but the duration still goes to the history when
			// that is enabled.
			return new PerfTimer(message, null, TextWriter.Null);
		}


		static void _Write(String message, TextWriter writer, int level)
		{
			if (String.IsNullOrWhiteSpace(message))
				return;

			// Indent is two spaces per active outer timer plus the explicit level; with one
			// enclosing timer and level 0, that is two spaces.
			message = new String(' ', (s_level + level) * 2) + message;
			writer = writer ?? Console.Out;

			// Prints only for WriterAndFile and WriterOnly; console writers get cyan text, and the
			// color is reset afterwards.
			if (UseWriter) {
				if (writer == Console.Out || writer == Console.Error) {
					Console.ForegroundColor = ConsoleColor.Cyan;
					writer.WriteLine(message);
					Console.ResetColor();
				} else {
					writer.WriteLine(message);
				}
			}
		}

		public static void Write(TimeSpan ts, string message, TextWriter writer = null, int level = 0)
		{
			s_history?.Add((message, ts));
			_Write(String.Format("{0} : {1}", message, ts), writer, level);
		}

		public static void Write(Stopwatch sw, string message, TextWriter writer = null, int level = 0)
		{
			Write(sw.Elapsed, message, writer, level);
		}

		public static void EnableHistory() => s_history = s_history ?? new List<(String, TimeSpan)>();
		public static void DisableHistory() => s_history = null;
		public static void ClearHistory() { s_history?.Clear(); }

		public static void DumpHistory(bool list = true, bool grouped = true, TextWriter writer = null)
		{
			if (s_history != null) {
				if (list) {
					_Write("==================================================================", writer, 0);
					foreach (var (message, ts) in s_history.OrderByDescending(e => e.Item2).ThenBy(e => e.Item1)) {
						_Write(String.Format("[History] {0} - {1}", ts, message), writer, 0);
					}
				}

				if (grouped) {
					_Write("==================================================================", writer, 0);
					// Groups by message and orders the groups by total time; for example, entries
					// "Load" at 10 ms and 30 ms print a total of 40 ms, an average of 20 ms and a
					// count of 2.
					foreach (var grp in s_history.GroupBy(e => e.Item1).OrderByDescending(g => g.Sum(e => e.Item2.TotalMilliseconds))) {
						var sum = grp.Sum(e => e.Item2.TotalMilliseconds);
						var count = grp.Count();
						var tot = TimeSpan.FromMilliseconds(sum);
						var avg = TimeSpan.FromMilliseconds(sum / count);
						_Write(String.Format("[Group] {0}/{1} - {2,3} x {3}", tot, avg, count, grp.Key), writer, 0);
					}
				}
			}
		}
	}
}
