/*
 * A selector token table whose entries carry car stats. The generic form accepts any entry type
 * derived from CarStatsTokenTableEntry, and the plain form fixes the base entry type.
 */
namespace Game.Data.Cars
{
    public class CarStatsTokenTable<EntryType> : SelectorTokenTable<EntryType> where EntryType : CarStatsTokenTableEntry
    {
        #region Constructors

        public CarStatsTokenTable() { }
        public CarStatsTokenTable(string tableName) : base(tableName) { }

        #endregion
    }

    public class CarStatsTokenTable : CarStatsTokenTable<CarStatsTokenTableEntry>
    {
        #region Constructors

        public CarStatsTokenTable() { }
        public CarStatsTokenTable(string tableName) : base(tableName) { }

        #endregion
    }
}
