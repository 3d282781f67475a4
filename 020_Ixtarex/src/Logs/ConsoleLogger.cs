/*
 * Writes each entry to the console as one timestamped line, coloured red for Error and Fatal,
 * yellow for Warning and white otherwise, then the exception's text if one is attached, and
 * finally restores the previous foreground colour.
 */
using System;

namespace Ixtarex.Logs {
    public class ConsoleLogger : ILogger {
        private ConsoleColor GetConsoleColorByLogLevel(LogLevel level, ConsoleColor defaultColor) {
            switch (level) {
            case LogLevel.Error:
            case LogLevel.Fatal:
                return ConsoleColor.Red;
            case LogLevel.Warning:
                return ConsoleColor.Yellow;
            default:
                return defaultColor;
            }
        }

        public void EntryAdded(Ixtarex.Logs.LogEntry entry) {
            // Trailing newlines are trimmed so WriteLine leaves no blank line after the message.
            var message = entry.Message.TrimEnd('\n');
            var originalForegroundColor = Console.ForegroundColor;

            Console.ForegroundColor = GetConsoleColorByLogLevel(entry.Level, ConsoleColor.White);

            // Time is shown in local time to the second, followed by the level name and the
            // message.
            Console.WriteLine(string.Format("[{0}] {1}: {2}",
                entry.Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), entry.Level, message));

            if (entry.Exception != null)
                Console.WriteLine(string.Format("{0}", entry.Exception));

            // Restoring the saved colour keeps later console output from inheriting red or yellow.
            Console.ForegroundColor = originalForegroundColor;
        }
    }
}
