/*
 * Tracks one per-user database and a named schedule table in it, and copies that table's rows onto
 * the configs of a rule set. Loading or setting a database subscribes to its TablesLoaded event,
 * so the table is fetched again whenever the database finishes loading, and OnRefreshed fires
 * after each fetch. RefreshRuleSet reads only the Table from the last refresh, so it should run
 * after OnRefreshed to apply fresh rows.
 */
using System;
using System.Linq;

namespace Ixtarex.Engine.Notifications
{
    public class ScheduleDataTableController<TNotifTableItem> : IDisposable where TNotifTableItem : ScheduleDataTableItem
    {
        protected string CurrentTableName;

        /// <summary>
        /// Unloads the current event database.
        /// If no database currently loaded, this function has no effect
        /// </summary>
        public void UnloadDatabase()
        {
            if (Database == null)
                return;

            // The table name is kept, so a later SetDatabase refreshes the same table from the new
            // database.
            Table = null;

            // Detaching here keeps a dropped database from refreshing this controller when it
            // loads tables later.
            Database.TablesLoaded -= Database_TablesLoaded;
            Database = null;
        }

        /// <summary>
        /// Load event database at the specified database and table names
        /// </summary>
        /// <param name="databasePath"></param>
        /// <param name="tableName"></param>
        public void LoadDatabase(EngineOnline.OnlinePlatform.Credential credential, string databasePath, string tableName)
        {
            if (!String.IsNullOrEmpty(databasePath) && !String.IsNullOrEmpty(tableName))
            {
                try
                {
                    // SetDatabase runs before the new name is stored, so its own refresh uses the
                    // previous table name, and the RefreshTable call below then uses the new one.
                    // Any exception is discarded, leaving whatever state was reached.
                    SetDatabase(EngineOnline.Engine.PerUserDatabase.GetDatabase(databasePath, credential, true));

                    if (Database != null)
                    {
                        CurrentTableName = tableName;
                    }

                    RefreshTable();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Set a database from which tables and rows will be extracted
        /// </summary>
        /// <param name="db"></param>
        public void SetDatabase(Database db)
        {
            // Unloading first removes the handler from the previous database, so only the current
            // database can trigger refreshes.
            if (Database != null)
                UnloadDatabase();

            Database = db;

            if (Database != null)
                Database.TablesLoaded += Database_TablesLoaded;

            if (!String.IsNullOrEmpty(CurrentTableName))
                RefreshTable();
        }

        private void Database_TablesLoaded(object sender, EventArgs e)
        {
            RefreshTable();
        }

        public delegate void OnRefreshedDelegate(object sender);
        public event OnRefreshedDelegate OnRefreshed;

        protected void RefreshTable()
        {
            // A missing name or database gives a null Table, and OnRefreshed is raised either way.
            Table = String.IsNullOrEmpty(CurrentTableName) ? null : Database?.GetTable<ScheduleDataTable<TNotifTableItem>>(CurrentTableName);

            if (OnRefreshed != null)
            {
                OnRefreshed(this);
            }
        }


        /// <summary>
        /// Reconstructs a rule set associated to this event table
        /// </summary>
        /// <param name="ruleSet"></param>
        public void RefreshRuleSet(RuleSet ruleSet)
        {
            RefreshRuleSet<ScheduleConfig>(ruleSet);
        }

        /// <summary>
        /// Reconstructs a rule set associated to this event table
        /// </summary>
        /// <param name="ruleSet"></param>
        public void RefreshRuleSet<TConfig>(RuleSet<TConfig> ruleSet) where TConfig : ScheduleConfig
        {
            if (ruleSet == null)
                throw new ArgumentNullException("RuleSet cannot be null.");

            if (Table != null)
            {
                foreach (var item in Table)
                {
                    TConfig c = null;
                    // TryGet resolves the row Id through the rule set's key patterns, so a row can
                    // update the config whose regex it matches. Rows without a config are skipped,
                    // and no config is added.
                    if (ruleSet.TryGet(item.Id, out c))
                    {
                        RefreshConfig(c, item);
                    }
                }
            }
        }

        /// <summary>
        /// Only fields the row supplies overwrite the config. For example, a row with Delay 3600
        /// and no Timeout sets Delay to 3600 and keeps the config's Timeout, such as the default
        /// -1. Each assignment raises the config's PropertyChanged.
        /// </summary>
        void RefreshConfig<TConfig>(TConfig cfg, TNotifTableItem item) where TConfig : ScheduleConfig
        {
            if (item.MenuRedirection != null)
                cfg.MenuRedirection = item.MenuRedirection;
            if (item.Delay.HasValue)
                cfg.Delay = item.Delay.Value;
            if (item.Timeout.HasValue)
                cfg.Timeout = item.Timeout.Value;
            if (item.LocalizedMessageId != null)
                cfg.LocalizedMessageId = item.LocalizedMessageId;
            if (item.Enabled.HasValue)
                cfg.Enabled = item.Enabled.Value;
            if (item.IsMessageTimeAbsolute.HasValue)
                cfg.IsMessageTimeAbsolute = item.IsMessageTimeAbsolute.Value;
        }

        public void Dispose()
        {
        }

        public ScheduleDataTable<TNotifTableItem> Table { get; protected set; }
        public Database Database { get; protected set; }
    }

    public class ScheduleDataTableController : ScheduleDataTableController<ScheduleDataTableItem>
    {
    }
}
