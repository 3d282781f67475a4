using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Ixtarex {
    /// <summary>
    /// Exception type meant for Assert&lt;T&gt;, which creates it by reflection with four arguments
    /// (text, file, member, line); none of the constructors here takes that signature, so passing
    /// this type to Assert&lt;T&gt; fails at the Activator call.
    /// </summary>
    [Serializable]
    public class AssertException : Exception {
        public AssertException() {
        }

        public AssertException(string message) :
            base(message) {
        }

        public AssertException(string message, Exception inner) :
            base(message, inner) {
        }

        protected AssertException(SerializationInfo info, StreamingContext context) :
            base(info, context) {
        }
    }

    /// <summary>
    /// Static entry point for all logging: entries pass the level, file and member filters, get an
    /// origin prefix and are then handed to every logger in Settings.
    /// </summary>
    public static class Log {
        /// <summary>
        /// Whether a Log message should be sent or not.
        /// </summary>
        private static List<Ixtarex.Logs.LogLevel> enabledLogLevel;

        /// <summary>
        /// Removed at compile time, including evaluation of its arguments, unless ENABLE_LOGGER is
        /// defined in the calling assembly. A failure logs at Error level, so it is dropped if
        /// Error is not enabled.
        /// </summary>
        [Conditional("ENABLE_LOGGER")]
        public static void Assert(bool test, string text = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            if (!test) {
                if (!string.IsNullOrWhiteSpace(text))
                    Error("Assert failed : " + text, data: StackTraceProvider.StackTrace, file: file, member: member, line: line);
                else
                    Error("Assert failed", data: StackTraceProvider.StackTrace, file: file, member: member, line: line);
            }
        }

        /// <summary>
        /// Requires T to have a public constructor taking (string, string, string, int); otherwise
        /// Activator throws MissingMethodException instead of T.
        /// </summary>
        [Conditional("ENABLE_LOGGER")]
        public static void Assert<T>(bool test, string text = "",
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) where T : Exception {
            if (!test)
                throw (T)Activator.CreateInstance(typeof(T), text, file, member, line);
        }

        /// <summary>
        /// The log files filter.
        /// </summary>
        public static List<string> LogFilesFilter {
            get;
            set;
        }

        /// <summary>
        /// The log members filter.
        /// </summary>
        public static List<string> LogMembersFilter {
            get;
            set;
        }

        public static Ixtarex.Logs.IStackTraceProvider StackTraceProvider {
            get;
            set;
        } = new Ixtarex.Logs.DefaultStackTraceProvider();

        public static bool DisableLogFileMemberLine {
            get;
            set;
        } = false;

        /// <summary>
        /// Order matters: Settings must exist before StackTraceEnabled is set, and the level list
        /// must exist before Fatal is added or all levels are enabled.
        /// </summary>
        static Log() {
            Settings = new Ixtarex.Logs.LogSettings();
            Log.Settings.StackTraceEnabled = false; //disable by default in release build for performance issue, need to be enabled manually

            enabledLogLevel = new List<Ixtarex.Logs.LogLevel>();
            LogFilesFilter = new List<string>();
            LogMembersFilter = new List<string>();
            
            //by default, enable error on consoles to ensure the console logger to display
            enabledLogLevel.Add(Ixtarex.Logs.LogLevel.Fatal);
            
            // On Windows every level is enabled at startup; elsewhere only Fatal is, until callers
            // enable more. When ENABLE_LOGGER is not defined here the call below is removed and
            // only Fatal stays enabled.
            if (Environment.OSVersion.Platform == PlatformID.Win32Windows ||
                Environment.OSVersion.Platform == PlatformID.Win32NT) {
                //desktop environment needs all filter active for debugging
                EnableAllLogCategoryFilter();
            }
        }

        /// <summary>
        /// True only for levels in the enabled list; Fatal entries bypass this list in AddEntry
        /// regardless of the result here.
        /// </summary>
        public static bool TestLogCategory(Ixtarex.Logs.LogLevel level) {
            return enabledLogLevel.Contains(level);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void EnableAllLogCategoryFilter() {
            enabledLogLevel.Clear();
            // Clears first so repeated calls leave exactly one copy of each enum value, None
            // included.
            foreach (Ixtarex.Logs.LogLevel level in Enum.GetValues(typeof(Ixtarex.Logs.LogLevel))) {
                enabledLogLevel.Add(level);
            }
        }

        [Conditional("ENABLE_LOGGER")]
        public static void DisableAllLogCategoryFilter() {
            enabledLogLevel.Clear();
        }

        [Conditional("ENABLE_LOGGER")]
        public static void EnableLogCategory(Ixtarex.Logs.LogLevel level) {
            if (!enabledLogLevel.Contains(level)) {
                enabledLogLevel.Add(level);
            }
        }

        [Conditional("ENABLE_LOGGER")]
        public static void DisableLogCategory(Ixtarex.Logs.LogLevel level) {
            // Remove only drops the first match; the Contains checks on adding keep each level in
            // the list at most once.
            if (enabledLogLevel.Contains(level)) {
                enabledLogLevel.Remove(level);
            }
        }

        /// <summary>
        /// Adds levels from a space-separated list, optionally wrapped in double quotes, e.g.
        /// "\"error warning\"" enables Error and Warning. It never removes already enabled levels.
        /// A null argument throws.
        /// </summary>
        [Conditional("ENABLE_LOGGER")]
        public static void SetLogCategoryFilter(string categories) {
            string[] level_strings = categories.Trim('"').Split(' ');
            
            foreach (string level_string in level_strings) {
                // Unknown names map to None, so a typo enables None rather than failing; doubled
                // spaces yield empty tokens with the same effect.
                Ixtarex.Logs.LogLevel level = GetLogLevelFromString(level_string);
                
                if (!enabledLogLevel.Contains(level)) {
                    enabledLogLevel.Add(level);
                }
            }
        }

        /// <summary>
        /// Case-insensitive match against the enum names, e.g. "WARNING" gives Warning; any
        /// unmatched text, including the empty string, gives None. A null argument throws.
        /// </summary>
        public static Ixtarex.Logs.LogLevel GetLogLevelFromString(string level) {
            string level_string = level.ToLower();
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (Ixtarex.Logs.LogLevel testLevel in Enum.GetValues(typeof(Ixtarex.Logs.LogLevel))) {
                if (testLevel.ToString().ToLower() == level_string) {
                    return testLevel;
                }
            }
            return Ixtarex.Logs.LogLevel.None;
        }
        /// <summary>
        /// Add a Fatal level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        public static void Fatal<T>(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            // The generic parameter T is unused by this and the other generic overloads; Fatal
            // overloads are not conditional, so they compile in without ENABLE_LOGGER.
            AddEntry(Ixtarex.Logs.LogLevel.Fatal, message, null, null, exception, file, member, line);
        }

        /// <summary>
        /// Add a Fatal level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
/// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        public static void Fatal<T>(string message, LogContext context, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Fatal, message, context, null, null, exception, file, member, line);
        }

         public static void Fatal(string message, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Fatal, message, category, data, exception, file, member, line);
        }

        public static void Fatal(string message, LogContext context, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Fatal, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add an Error level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Error<T>(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Error, message, null, null, exception, file, member, line);
        }

        /// <summary>
        /// Add an Error level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Error<T>(string message, LogContext context, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Error, message, context, null, null, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Error(string message, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Error, message, category, data, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Error(string message, LogContext context, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Error, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add a Warning level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Warning<T>(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Warning, message, null, null, exception, file, member, line);
        }

        /// <summary>
        /// Add a Warning level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Warning<T>(string message, LogContext context, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Warning, message, context, null, null, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Warning(string message, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
             AddEntry(Ixtarex.Logs.LogLevel.Warning, message, category, data, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Warning(string message, LogContext context, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Warning, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add an Info level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Info<T>(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Info, message, null, null, exception, file, member, line);
        }

        /// <summary>
        /// Add an Info level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Info<T>(string message, LogContext context, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Info, message, context, null, null, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Info(string message, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
             AddEntry(Ixtarex.Logs.LogLevel.Info, message, category, data, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Info(string message, LogContext context, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Info, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add a Debug level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Debug<T>(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Debug, message, null, null, exception, file, member, line);
        }

        /// <summary>
        /// Add a Debug level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Debug<T>(string message, LogContext context, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Debug, message, context, null, null, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Debug(string message, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
             AddEntry(Ixtarex.Logs.LogLevel.Debug, message, category, data, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Debug(string message, LogContext context, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Debug, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add a Server level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Server<T>(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Server, message, null, null, exception, file, member, line);
        }

        /// <summary>
        /// Add a Server level log entry
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="exception">Optional exception to attach to the log message.</param>
        [Conditional("ENABLE_LOGGER")]
        public static void Server<T>(string message, LogContext context, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Server, message, context, null, null, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Server(string message, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
             AddEntry(Ixtarex.Logs.LogLevel.Server, message, category, data, exception, file, member, line);
        }

        [Conditional("ENABLE_LOGGER")]
        public static void Server(string message, LogContext context, string category = null, object data = null, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) {
            AddEntry(Ixtarex.Logs.LogLevel.Server, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Adds a log entry conditionally
        /// </summary>
        /// <returns><c>true</c>, if condition is true and a log entry added, <c>false</c> otherwise.</returns>
        /// <param name="condition">The condition determining wether or not to log.</param>
        /// <param name="level">The log level.</param>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="category">The category of the log message.</param>
        /// <param name="data">The data to attach to the log message.</param>
        /// <param name="exception">The exception to attach to the log message.</param>
        private static bool LogWhen(bool condition,
            Ixtarex.Logs.LogLevel level, string message, LogContext context = null,
            string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            // Returns the condition, so true when an entry was logged.
            if (condition) {
                AddEntry(level, message, context, category, data, exception, file, member, line);
            }

            return condition;
        }

        public static bool InfoWhen(bool condition, string message, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Info, message, null, category, data, exception, file, member, line);
        }

        public static bool InfoWhen(bool condition, string message, LogContext context, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Info, message, context, category, data, exception, file, member, line);
        }

        public static bool DebugWhen(bool condition, string message, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Debug, message, null, category, data, exception, file, member, line);
        }

        public static bool DebugWhen(bool condition, string message, LogContext context, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Debug, message, context, category, data, exception, file, member, line);
        }

        public static bool WarningWhen(bool condition, string message, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Warning, message, null, category, data, exception, file, member, line);
        }

        public static bool WarningWhen(bool condition, string message, LogContext context, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Warning, message, context, category, data, exception, file, member, line);
        }

        public static bool ErrorWhen(bool condition, string message, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Error, message, null, category, data, exception, file, member, line);
        }

        public static bool ErrorWhen(bool condition, string message, LogContext context, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            return LogWhen(condition, Ixtarex.Logs.LogLevel.Error, message, context, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add a log entry to all registered loggers.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="message">The log message.</param>
        /// <param name="category">The category of the log message.</param>
        /// <param name="data">The data to attach to the log message.</param>
        /// <param name="exception">The exception to attach to the log message.</param>
        /// <param name="file">The file emitting the log message.</param>
        /// <param name="member">The function emitting the log message.</param>
        /// <param name="line">The file line emitting the log message.</param>
        public static void AddEntry(Ixtarex.Logs.LogLevel level, string message, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            AddEntry(level, message, null, category, data, exception, file, member, line);
        }

        /// <summary>
        /// Add a log entry.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="message">The log message.</param>
        /// <param name="context">A context to attach to the log message (which will be serialized).</param>
        /// <param name="category">The category of the log message.</param>
        /// <param name="data">The data to attach to the log message.</param>
        /// <param name="exception">The exception to attach to the log message.</param>
        /// <param name="file">The file emitting the log message.</param>
        /// <param name="member">The function emitting the log message.</param>
        /// <param name="line">The file line emitting the log message.</param>
        public static void AddEntry(Ixtarex.Logs.LogLevel level, string message, LogContext context, string category = null, object data = null, Exception exception = null,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            // Fatal skips the level check so it is never silenced by the level list, though the
            // file and member filters still apply.
            if (level != Ixtarex.Logs.LogLevel.Fatal)
            {
                if (!enabledLogLevel.Contains(level))
                {
                    return;
                }
            }

            // An empty filter list means no filtering; when non-empty, only exact, case-sensitive
            // filename-with-extension matches pass, e.g. "Player.cs" and not "Player".
            if (!string.IsNullOrEmpty(file)) {
                if (LogFilesFilter.Count > 0) {
                    string filename = file.GetFilenameWithExtension();
                    if (!LogFilesFilter.Contains(filename)) {
                        return;
                    }
                }
            }

            // Member names are compared exactly, as produced by CallerMemberName, e.g. ".ctor" for
            // constructors.
            if (!string.IsNullOrEmpty(member)) {
                if (LogMembersFilter.Count > 0) {
                    if (!LogMembersFilter.Contains(member)) {
                        return;
                    }
                }
            }

            // The stack trace flag is read per entry, so changing Settings.StackTraceEnabled takes
            // effect on the next message.
            AddEntry(new Ixtarex.Logs.LogEntry(level, message, category, context, Settings.StackTraceEnabled, data, exception, file, member, line), file, member, line);
        }

        private static void AddEntry(Ixtarex.Logs.LogEntry entry,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0) {
            // Rewrites the entry message in place before any logger sees it, so every logger
            // receives the same prefixed text.
            if (!DisableLogFileMemberLine) {
                file = file.GetFilenameWithExtension();
                var prefix_separator = " | ";
                if (string.IsNullOrEmpty(entry.Message)) {
                    // With no message, the exception message is used instead; with neither, the
                    // prefix stands alone without a separator.
                    if (string.IsNullOrEmpty(entry.Exception?.Message)) {
                        prefix_separator = ""; // no message, no exception message, just no separator
                    }
                    else {
                        entry.Message = entry.Exception.Message;
                    }
                }

                // Triple braces emit literal braces around the file, e.g. "{Player.cs}.Update:42 |
                // hit" for message "hit".
                entry.Message = $"{{{file}}}.{member}:{line}{prefix_separator}{entry.Message}";
            }

            // Loggers run in registration order on the calling thread; an exception from one stops
            // the rest and propagates to the caller.
            foreach (var logger in Settings.Loggers) {
                logger.EntryAdded(entry);
            }
        }

        public static Ixtarex.Logs.LogSettings Settings {
            get;
            private set;
        }
    }
}
