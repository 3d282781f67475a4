/*
 * Holds one log message for the loggers, with its level, category, context, payload, exception and
 * call site, all set by the constructor. Message is the only property that can be changed
 * afterwards. The stack trace is taken only when stackTraceEnabled is true, and it is read from
 * Log.StackTraceProvider while the constructor runs.
 */
using System;

namespace Ixtarex.Logs {
    /// <summary>
    /// One message handed to the loggers, stamped with the time it was made (UTC).
    /// </summary>
    public class LogEntry {
        public LogEntry(LogLevel level, string message, string category, LogContext logContext, bool stackTraceEnabled,
            object data, Exception exception, string file, string member, int line) {
            Time = DateTime.UtcNow;
            Level = level;
            Message = message;
            Category = category;
            LogContext = logContext;
            Data = data;
            Exception = exception;
            File = file;
            Member = member;
            Line = line;
            // When tracing is off, StackTrace stays null, so loggers must allow a missing trace.
            if (stackTraceEnabled)
                StackTrace = Log.StackTraceProvider.StackTrace;
        }

        public DateTime Time { get; private set; }
        public LogLevel Level { get; private set; }
        public string Message { get; set; }
        public string Category { get; private set; }
        public LogContext LogContext { get; private set; }
        public object Data { get; private set; }
        public Exception Exception { get; private set; }
        public string StackTrace { get; private set; }
        public string File { get; private set; }
        public string Member { get; private set; }
        public int Line { get; private set; }
    }
}
