/*
 * Severity levels with implicit values from None = 0 up to TEST = 8.
 */
namespace Ixtarex.Logs {
    public enum LogLevel {
        None,
        Fatal,
        Error,
        Warning,
        Info,
        Debug,
        Server,
        Trace,
        TEST
    }
}
