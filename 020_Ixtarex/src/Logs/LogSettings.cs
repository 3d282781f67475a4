using System.Collections.Generic;

namespace Ixtarex.Logs {
    public class LogSettings {
        private List<ILogger> loggers;
        private EventLogger eventLogger;

        /// <summary>
        /// Internal so only Log creates settings; the event logger is registered first and so
        /// always runs before loggers added later.
        /// </summary>
        internal LogSettings() {
            loggers = new List<ILogger>();
            eventLogger = new EventLogger();
            loggers.Add(eventLogger);
        }

        public bool StackTraceEnabled {
            get;
            set;
        }

        /// <summary>
        /// The same instance is never registered twice.
        /// </summary>
        public void AddLogger(ILogger logger) {
            if (!loggers.Contains(logger)) {
                // A new list replaces the old, never changed in place: other threads may be
                // handing an entry to the loggers of the old one.
                loggers = new List<ILogger>(loggers) { logger };
            }
        }

        public void RemoveLogger(ILogger logger) {
            if (loggers.Contains(logger)) {
                // The event logger cannot be removed, so Events subscribers always keep receiving
                // entries.
                if (logger == eventLogger) {
                    // prevent removing eventLogger
                }
                else {
                    loggers = loggers.FindAll(x => x != logger);
                }
            }
        }

        public EventLogger Events {
            get {
                return eventLogger;
            }
        }

        public IEnumerable<ILogger> Loggers {
            get {
                return loggers;
            }
        }
    }
}
