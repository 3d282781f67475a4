/*
 * Extends the token table with an integer selector on each entry. It can hand out the sub-table
 * for one selector value and report the largest selector present. Both results are cached, and
 * Unload clears those caches so they are rebuilt after a reload.
 */
using System.Linq;
using System.Collections.Generic;

using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Utils.TokenTables;

namespace Game.Data
{
    public class SelectorTokenTableEntry : DataTokenTableEntry
    {
        public int Selector { get; set; }
    }

    public class SelectorTokenTable<EntryType> : DataTokenTable<EntryType>
        where EntryType : SelectorTokenTableEntry
    {
        int? _maxSelector = null;
        /// <summary>
        /// Uses the cached maximum when there is one, and otherwise computes it.
        /// </summary>
        public int SelectorMax => _maxSelector ?? _GetSelectorMax();

        Dictionary<int, UnresolvedTokenTable<EntryType>> _cachedTables = new Dictionary<int, UnresolvedTokenTable<EntryType>>();

        public SelectorTokenTable() { }
        public SelectorTokenTable(string tableName) : base(tableName) { }

        int _GetSelectorMax()
        {
            // An empty table returns 0 and caches nothing, so the maximum is worked out again on
            // the next read. With selectors 1, 1 and 3, the result is 3.
            if (Count > 0)
            {
                _maxSelector = Entries.Max(e => e.Selector);
            }

            return _maxSelector ?? 0;
        }

        /// <summary>
        /// Builds the sub-table for a selector once and returns the same instance after that. A
        /// selector with no entries still gets a cached, empty sub-table.
        /// </summary>
        public UnresolvedTokenTable<EntryType> GetSubTable(int selector)
        {
            UnresolvedTokenTable<EntryType> subtable = null;

            if (!_cachedTables.TryGetValue(selector, out subtable))
            {
                subtable = new UnresolvedTokenTable<EntryType>(this.Where(e => e.Selector == selector));
                _cachedTables.Add(selector, subtable);
            }

            return subtable;
        }

        protected override void Unload()
        {
            // The caches are cleared before the base unload so that values from the old data are
            // not served after a reload.
            _cachedTables.Clear();
            _maxSelector = null;
            base.Unload();
        }
    }

    public class SelectorTokenTable : SelectorTokenTable<SelectorTokenTableEntry>
    {
        public SelectorTokenTable() { }
        public SelectorTokenTable(string tableName) : base(tableName) { }
    }
}
