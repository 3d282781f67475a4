/*
 * Implements the logger interface, looking at entries only while a debugger is attached to the
 * process.
 */
using System.Diagnostics;

namespace Ixtarex.Logs {
    public class DebugLogger : ILogger {
        public void EntryAdded(Ixtarex.Logs.LogEntry entry) {
            if (Debugger.IsAttached) {
                var exception = entry.Exception;
            }
        }
    }
}
