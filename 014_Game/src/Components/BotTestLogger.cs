/*
 * Receives engine log entries through ILogger and appends each one as a single JSON-like line to
 * Agent.txt in a per-process folder next to the executing assembly. The static constructor creates
 * that folder before any entry is written. EntryAdded takes a file name from the message, keeps
 * the text after the first " | " and tags it with a category based on its prefix. It then hands
 * the fields to Log, which formats each value with FormatValue and appends the line.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixtarex.Logs;

namespace Game.Components
{
    public class BotTestLogger : ILogger
    {
        /// <summary>
        /// The folder is keyed by process id, so game processes running at the same time write to
        /// separate folders.
        /// </summary>
        public static string LogFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs", Process.GetCurrentProcess().Id.ToString());
        static string LogPath { get; } = Path.Combine(LogFolder, "Agent.txt");
        const string TimestampKey = "@timestamp";

        static BotTestLogger()
        {
            // Ensure that the directory is created.
            if (!Directory.Exists(LogFolder))
            {
                Directory.CreateDirectory(LogFolder);
            }
        }

        void ILogger.EntryAdded(LogEntry entry)
        {
            // When the message contains '}', the text from the second character up to that brace
            // replaces entry.File. For example, "{Race.cs} | ATLAS start" has its brace at index
            // 8, giving file "Race.cs", rest "ATLAS start" and category "Atlas".
            var i = entry.Message.IndexOf('}');
            var file = entry.File;
            if (i >= 0) {
                file = entry.Message.Substring(1, i - 1);
            }

            // If " | " is absent, the whole message is kept.
            var ci = entry.Message.IndexOf(" | ");
            var rest = ci >= 0 ? entry.Message.Substring(ci + 3) : entry.Message;

            var category = "Unknown";
            if (rest.StartsWith(BotTestComponent.BOTTEST_LOG))
                category = "BotTest";
            else if (rest.StartsWith("ATLAS") || rest.StartsWith("Atlas"))
                category = "Atlas";
            Log((TimestampKey, entry.Time), ("level", entry.Level), ("category", category), ("file", file), ("member", entry.Member), ("line", entry.Line), ("message", rest));
        }

        static object FormatValue(object value)
        {
            switch (value)
            {
                case null: break;
                case DateTime dateTime: return $"\"{dateTime.ToString("o")}\"";
                // Line breaks become spaces so each entry stays on one line of the file; quotes
                // and backslashes are escaped.
                case string s: return $"\"{s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace('\r',' ').Replace('\n',' ')}\"";
                // Integers are written unquoted; other values fall through to the quoted ToString
                // form below.
                case int i: return $"{i}";
            }
            return $"\"{value.ToString()}\"";
        }

        void Log(IReadOnlyDictionary<string, object> log)
        {
            // Dump to file
            var d = log.ToDictionary(kv => kv.Key, kv => kv.Value);
            // Each entry becomes {"key":value, ...} followed by a newline, with keys written as
            // given and not escaped.
            var logstr = "{" + string.Join(", ", d.Select(x => string.Format("\"{0}\":{1}", x.Key, FormatValue(x.Value)))) + $"}}\n";
            File.AppendAllText(LogPath, logstr);
        }

        void Log(params (string, object)[] log) => Log(log.ToDictionary(kv => kv.Item1, kv => kv.Item2));
        void Log(string msg) => Log(("msg", (object)msg));
    }
}
