/*
 * Sends error-level log entries to Crashlytics as messages and, when an entry carries an
 * exception, writes a readable dump of its exception chain before recording the exception itself.
 */
using System;
using Ixtarex.Logs;

namespace Ixtarex.Firebase.Crashlytics
{
	public class CrashlyticsLogger : ILogger
	{
		public void EntryAdded(LogEntry entry)
		{
            // Entries of other levels, or entries that arrive before Crashlytics is ready, are
            // dropped and not queued.
            if(entry.Level == LogLevel.Error && Crashlytics.Instance.IsReady)
            {
                Crashlytics.Instance.LogMessage(entry.Message);

                if (entry.Exception != null)
                    LogException(entry.Exception);
            }
        }

        private void LogException(Exception e)
        {
            LogExceptionMessage(e);
            Crashlytics.Instance.LogException(e);
        }

        /// <summary>
        /// Recurses through InnerException, so an exception with one inner exception produces two
        /// blocks with an "Inner exception : " line between them.
        /// </summary>
        private void LogExceptionMessage(Exception e)
        {
            var message = e.Message;
            var exceptionName = e.GetType().Name;

            Crashlytics.Instance.LogMessage("-> A " + exceptionName + " exception has occured.");

            if (!String.IsNullOrEmpty(message))
            {
                var exceptionMessage = "Message : " + e.Message;
                Crashlytics.Instance.LogMessage(exceptionMessage);
            }

            if (!String.IsNullOrEmpty(e.StackTrace))
            {
                // The type name is put directly before the trace text, with no separator.
                var exceptionStackTrace = "Stacktrace : " + exceptionName + e.StackTrace.ToString();
                Crashlytics.Instance.LogMessage(exceptionStackTrace);
            }

            if (e.InnerException != null)
            {
                Crashlytics.Instance.LogMessage("Inner exception : ");
                LogExceptionMessage(e.InnerException);
            }
        }
    }
}
