/*
 * Turns each log entry into one compact JSON line and writes it either to a file or to syslog,
 * prefixed with "@cee: " unless DontUsePrefix is set. All switches are read from
 * GameApplication.Instance.Args on every call, so nothing is written while ELK logging is off.
 * Fields are added in this order: entry data, automatic fields, OnElkLogEntry handlers, then
 * LogContext pairs. A later stage overwrites a key of the same name.
 */
using System;
using System.IO;
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Debug = Ixtarex.Log;

namespace Ixtarex.Engine
{
	public class EngineElkLogger : ILogger
	{
		public delegate void AddUserFieldsEvent(JObject entry);

		public event AddUserFieldsEvent OnElkLogEntry;

		public bool Enabled => GameApplication.Instance.Args.LogElkEnabled;

		public string Filename { get; protected set; } = "logorama.log";

		public string OutputDirectory { get; protected set; } = ".";

		public bool WriteToFile => GameApplication.Instance.Args.LogElkToFile;

		public bool DontUsePrefix => GameApplication.Instance.Args.LogElkDontUsePrefix;

		public string OutputPath => Path.Combine(OutputDirectory, Filename);

		private int sequence;
		/// <summary>
		/// Captured once per logger instance and added to every entry.
		/// </summary>
		private readonly int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
		private readonly string prefix = "@cee: ";
		private SyslogLogger syslogLogger;

		public EngineElkLogger(SyslogLogger logger)
		{
			syslogLogger = logger;
		}

		public void EntryAdded(LogEntry logEntry)
		{
			if (!Enabled)
			{
				return;
			}

			var parsedEntry = new JObject
			{
				["level"] = logEntry.Level.ToString(),
				["message"] = logEntry.Message,
				["category"] = logEntry.Category,
				["exception"] = logEntry.Exception?.ToString(),
				["stacktrace"] = logEntry.StackTrace,
				["time"] = logEntry.Time,
				["file"] = logEntry.File,
				["member"] = logEntry.Member,
				["line"] = logEntry.Line
			};

			// Add the common fields
			AddAutomaticFields(parsedEntry);
			AddUserFields(parsedEntry);
			if (logEntry.LogContext != null)
			{
				foreach (var pair in logEntry.LogContext)
				{
					// A null context value is written as an explicit JSON null instead of being
					// left out.
					parsedEntry[pair.Key] = pair.Value != null ? JToken.FromObject(pair.Value) : JValue.CreateNull();
				}
			}

			if (WriteToFile)
			{
				LogToFile(logEntry.Level, FormatEntry(parsedEntry));
			}
			else
			{
				Syslog(logEntry.Level, FormatEntry(parsedEntry));
			}
			// Incremented after writing, so the first entry carries sequence 0.
			sequence++;
		}

		private void AddUserFields(JObject entry)
		{
			OnElkLogEntry?.Invoke(entry);
		}

		protected virtual void AddAutomaticFields(JObject entry)
		{
			Debug.Assert(Enabled);

			entry["processId"] = processId;
			entry["slot"] = GameApplication.Instance.Args.Slot;
			entry["revision"] = GameApplication.Instance.Args.Revision;
			entry["server_type"] = GameApplication.Instance.Args.ServerType;
			// Version and client id are added only once a GameDefinitionSystem exists.
			if (GameApplication.Instance.GetSystem<GameDefinitionSystem>() != null) {
				entry["version"] = GameApplication.Instance.Version;
				entry["clientid"] = GameApplication.Instance.ClientId;
			}
			entry["sequence"] = sequence;
		}

		protected virtual void Syslog(LogLevel level, string message)
		{
			Debug.Assert(Enabled);

			syslogLogger?.Syslog(SyslogLogger.ConvertLogLevel(level), message);
		}

		protected virtual void LogToFile(LogLevel level, string message)
		{
			Debug.Assert(Enabled);
			Debug.Assert(WriteToFile, null);

			// Serializes appends; the file is opened and closed again for every entry.
			lock (this)
			{
				using (StreamWriter sw = new StreamWriter(OutputPath, true))
				{
					sw.WriteLine(message);
				}
			}
		}

		private string FormatEntry(JObject entry)
		{
			if (DontUsePrefix)
			{
				return entry.ToString(Newtonsoft.Json.Formatting.None) ?? "";
			}
			else
			{
				return prefix + entry.ToString(Newtonsoft.Json.Formatting.None);
			}
		}
	}
}
