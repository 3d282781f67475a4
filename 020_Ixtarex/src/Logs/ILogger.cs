namespace Ixtarex.Logs {
    /// <summary>
    /// Receives every entry that passes Log's filters, once registered in Log.Settings.
    /// </summary>
    public interface ILogger {
        void EntryAdded(LogEntry entry);
    }
}
