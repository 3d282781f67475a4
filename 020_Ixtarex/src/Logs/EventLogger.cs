/*
 * Turns each log entry into C# events: the event matching the entry's level fires first, then Any
 * fires for every entry. Subscribers reach it through LogSettings.Events, whose instance is added
 * in the LogSettings constructor and is skipped by RemoveLogger.
 */
using System;

namespace Ixtarex.Logs {

    /// <summary>
    /// Basic logger for C# events
    /// </summary>
    public class EventLogger : ILogger {

        public event Action<LogEntry> Fatal;

        public event Action<LogEntry> Error;

        public event Action<LogEntry> Warning;

        public event Action<LogEntry> Info;

        public event Action<LogEntry> Debug;

        public event Action<LogEntry> Any;

        public void EntryAdded(LogEntry entry) {
            // Levels without their own event, such as Server, match no case and reach only Any.
            switch (entry.Level) {
                case LogLevel.Fatal:
                    if (Fatal != null) Fatal(entry);
                    break;

                case LogLevel.Error:
                    if (Error != null) Error(entry);
                    break;

                case LogLevel.Warning:
                    if (Warning != null) Warning(entry);
                    break;

                case LogLevel.Info:
                    if (Info != null) Info(entry);
                    break;

                case LogLevel.Debug:
                    if (Debug != null) Debug(entry);
                    break;
            }

            if (Any != null) Any(entry);
        }
    }
}
