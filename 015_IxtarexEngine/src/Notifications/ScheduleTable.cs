/*
 * Row and table types for schedule overrides read by the table loader. Nullable row fields mark
 * values a row leaves unset, and the controller skips these when copying rows onto configs.
 */
namespace Ixtarex.Engine.Notifications
{
    public class ScheduleDataTableItem : TableLoader.GenericElement<string>
    {
        public string Id { get; set; }
        public string MenuRedirection { get; set; }
        public long? Delay { get; set; }
        public long? Timeout { get; set; }
        public string LocalizedMessageId { get; set; }
        public bool? IsMessageTimeAbsolute { get; set; }
        public bool? Enabled { get; set; }
    }

    public class ScheduleDataTable<TConfig> : TableLoader.GenericTable<string, TConfig> where TConfig : ScheduleDataTableItem
    {
        /// <summary>
        /// Checking HasKey before indexing turns a missing key into false with a default result.
        /// </summary>
        public bool TryGet(string key, out TConfig cfg)
        {
            if (HasKey(key))
            {
                cfg = this[key];
                return true;
            }
            else
            {
                cfg = default(TConfig);
                return false;
            }
        }
    }

    /// <summary>
    /// Stores a list of event times.
    /// </summary>
    public class ScheduleDataTable : ScheduleDataTable<ScheduleDataTableItem>
    {
    }
}
