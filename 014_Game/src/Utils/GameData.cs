/*
 * Wraps loaded table rows in long-lived GameData handles that survive database reloads. A table
 * resolves its Table through a weak reference. When that reference must be resolved again, Clear
 * marks every handle outdated and parks it. The next CacheData call reloads the rows and hands
 * each parked handle its new data: by position in the list table and by Id in the dictionary
 * table. Every public read calls CacheData first, so rows load lazily. The merged dictionary spans
 * several dictionary tables and numbers their rows one after another.
 */
using Game.Components.Scene;
using Game.Data.Generic;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Table = Ixtarex.Engine.Database.Table;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
    /// <summary>
    /// Handle that callers can keep across reloads; the tables swap its Data in place instead of
    /// replacing the handle.
    /// </summary>
    public class GameData<DataType> where DataType : class, IGameDataType
    {
        public delegate void OnReloadedHandler(DataType data);
        public event OnReloadedHandler OnReloaded;


        public DataType Data { get; private set; }
        public bool IsOutdated { get; private set; }
        public bool IsValid => Data != null;
        /// <summary>
        /// Reads -1 while outdated and -2 when there is no data; Index follows the same scheme.
        /// </summary>
        public int TableIndex => IsOutdated ? -1 : Data?.TableIndex ?? -2;
        public int Index => IsOutdated ? -1 : Data?.Index ?? -2;


        internal GameData(DataType data)
        {
            Data = data;
            IsOutdated = false;
        }

        /// <summary>
        /// A different non-null row replaces Data and fires OnReloaded. Null only marks the handle
        /// outdated and keeps the old Data, so IsValid stays true while TableIndex reads -1.
        /// Passing the same row again just clears the flag.
        /// </summary>
        internal void _Update(DataType newData)
        {
            if (Data != newData && newData != null)
            {
                Data = newData;
                IsOutdated = false;
                OnReloaded?.Invoke(Data);
            }
            else
            {
                IsOutdated = newData == null;
            }
        }                

        public override string ToString()
            => IsValid ? $"[{TableIndex}] {Data}" : "<" + typeof(DataType).FullName + ">";
    }

    public abstract class GameDataTable<DataType> : IGameDataTable, IEnumerable<DataType>
        where DataType : class, IGameDataType
    {
        public delegate void OnReloadedHandler(GameDataTable<DataType> table);
        public event OnReloadedHandler OnReloaded;
        public string Name => _tableName;

        GameDatabase _db;
        string _tableName;
        /// <summary>
        /// Weak, so if the Table is collected or the reference is reset, the next Get looks the
        /// table up again by name, and that lookup counts as a reload.
        /// </summary>
        System.WeakReference<Table> _table;

        bool _cached = false;
        internal GameDataTable(GameDatabase db, string tableName)
        {
            _db = db;
            _tableName = tableName;
            _table = new System.WeakReference<Table>(null);
            _cached = false;
        }

        /// <summary>
        /// Returns the live table, or null when the database has no table of this name. A fresh
        /// lookup (first call, after Refresh, or after the weak target is collected) clears cached
        /// rows and fires OnReloaded before returning.
        /// </summary>
        public Table Get() {
            
            var db = _db.Get();

            Table table = null;
            if (_table.TryGetTarget(out table))
            {
                return table;
            }
            else if (db.Tables.TryGetValue(_tableName, out table))
            {
                _table.SetTarget(table);

                Clear();                

                OnReloaded?.Invoke(this);

                return table;
            }
            else
            {
                return null;
            }
        }
                
        protected void CacheData() {

            
            // Double-checked under a lock on the database object, so concurrent readers load rows
            // only once. Get inside may itself call Clear, which is why _cached is set only at the
            // end.
            if (!_cached)
            {
                lock (_db)
                {
                    if (!_cached)
                    {
                        var table = Get();
                        if (table != null)
                        {
                            int count = table.Rows.Length;
                            for (int i = 0, j = 0; i < count; i++)
                            {
                                var dt = SmartTableLoader.LoadObject<DataType>(table, i);

                                // Rows outside the current version are dropped and do not use up
                                // an index. With rows 0 to 3 and row 1 dropped, rows 0, 2 and 3
                                // get table indices 0, 1 and 2.
                                if (GameDataComponent.IsInVersion(dt))
                                {
                                    (dt as BaseData)?.SetTableIndex(j);
                                    AddData(dt);
                                    j++;
                                }
                            }
                        }

                        // Set even when the table was missing, so an absent table reads as empty
                        // until the next Clear.
                        _cached = true;
                    }
                }
            }
        }

        /// <summary>
        /// The base only resets the flag; subclasses also move their entries to the outdated set
        /// here.
        /// </summary>
        protected virtual void Clear() {
            _cached = false;
        }


        protected virtual void AddData(DataType data)
        {

        }

        internal void EnsureLoaded() => CacheData();

        bool IGameDataTable.IsValid()
        {
            return Get() != null;
        }

        /// <summary>
        /// Drops the weak target so Get finds the table again, clears cached rows and raises
        /// OnReloaded; the rows themselves reload on the next read.
        /// </summary>
        void IGameDataTable.Refresh()
        {
            _table.SetTarget(null);
            Get();
        }

        public abstract IEnumerator<DataType> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GameDataTableList<DataType> : GameDataTable<DataType>
        where DataType : class, IGameDataType
    {

        private class Entries : List<GameData<DataType>>
        {
            
        }

        /// <summary>
        /// Count is read first and loads the rows, then adds the handles left over from earlier
        /// loads that found no row.
        /// </summary>
        public int MaxCount => Count + _outdatedEntries.Count; // Used during loading DB
        public int Count {
            get {
                CacheData();

                return _entries.Count;
            }        
        }

        Entries _entries = new Entries();
        Entries _outdatedEntries = new Entries();

        internal GameDataTableList(GameDatabase db, string tableName) : base(db, tableName) {

        }
        public IEnumerable<GameData<DataType>> GetAll() {
            CacheData();
            return _entries as IEnumerable<GameData<DataType>>;

        }

        public GameData<DataType> GetByIndex(int index)
        {
            CacheData();


            _entries.TryGet(index, out var result);

            return result;
        }

        protected override void Clear()
        {
            base.Clear();
            _entries.ForEach(gd => gd._Update(null));
            // Inserted at the front in list order, so the next load gives old entry 0 the new row
            // 0, entry 1 row 1, and so on. Handles already parked by earlier loads come after
            // them.
            _outdatedEntries.InsertRange(0, _entries);
            _entries.Clear();
        }

        protected override void AddData(DataType data)
        {
            // New handles are made only when no parked one is left. A table that shrinks from 5
            // rows to 3 leaves two handles outdated, and MaxCount still counts them.
            if (_outdatedEntries.Count == 0)
            {
                _entries.Add(new GameData<DataType>(data));
            }
            else
            {
                var entry = _outdatedEntries[0];

                _entries.Add(entry);
                _outdatedEntries.RemoveAt(0);

                entry._Update(data);
            }
        }

        public override IEnumerator<DataType> GetEnumerator()
        {
            CacheData();
            return _entries.Select(gd => gd.Data).GetEnumerator();
        }

        public GameData<DataType> this[int index] => GetByIndex(index);
    }


    /// <summary>
    /// Keyed by each row's Id, and handles are matched to new rows by key, so a reference to key K
    /// keeps following K across reloads.
    /// </summary>
    public class GameDataTableDict<KeyType, DataType> : GameDataTable<DataType>
        where DataType : class, IGameDataType, GenericElement<KeyType>
    {
        private class Entries : Dictionary<KeyType, GameData<DataType>>
        {
            
        }

        public int MaxCount => Count + _outdatedEntries.Count; // Used during loading DB

        public int Count {
            get {
                CacheData();

                return _entries.Count;
            }                
        }

        Entries _entries = new Entries();
        Entries _outdatedEntries = new Entries();

        internal GameDataTableDict(GameDatabase db, string tableName) : base(db, tableName)
        {
        }

        public IEnumerable<KeyValuePair<KeyType, DataType>> GetPairs() {
            CacheData();
            return _entries.Select(pair => new KeyValuePair<KeyType, DataType>(pair.Key, pair.Value.Data));
        }
        public IEnumerable<KeyType> GetKeys() {

            CacheData();

            return _entries.Keys;
        }
        public IEnumerable<GameData<DataType>> GetValues() {

            CacheData();

            return _entries.Values;
        }

        public GameData<DataType> GetByKey(KeyType key)
        {
            CacheData();

            // A null key returns null before it reaches the dictionary lookup.
            if (key != null && _entries.TryGetValue(key, out var result))
            {                
                return result;
            }

            return null;
        }

        protected override void Clear()
        {
            base.Clear();

            foreach (var pair in _entries)
            {
                pair.Value._Update(null);

                // Parked by key; a key that does not come back after the reload leaves its handle
                // outdated.
                _outdatedEntries.Add(pair.Key, pair.Value);
            }            

            _entries.Clear();
        }

        protected override void AddData(DataType data)
        {
            var key = data.Id;

            // Rows with a null Id are skipped, and for a repeated Id only the first row is kept.
            if (key != null)
            {
                if (!_entries.ContainsKey(key))
                {
                    GameData<DataType> dt;
                    if (_outdatedEntries.TryGetValue(key, out dt))
                    {
                        _entries.Add(key, dt);
                        _outdatedEntries.Remove(key);
                        dt._Update(data);                        
                    }
                    else
                    {
                        _entries.Add(key, new GameData<DataType>(data));
                    }
                }
            }
        }

        public override IEnumerator<DataType> GetEnumerator()
        {
            CacheData();
            return _entries.Values.Select(gd => gd.Data).GetEnumerator();
        }

        public GameData<DataType> this[KeyType key] => GetByKey(key);
    }

    /// <summary>
    /// Presents several dictionary tables as one, in the order the names are passed in; names that
    /// FindDict does not resolve are left out.
    /// </summary>
    public class GameDataTableMergedDict<KeyType, DataType> : IEnumerable<DataType>
        where DataType : class, IGameDataType, GenericElement<KeyType>
    {
        private class SubDictionaries : List<GameDataTableDict<KeyType, DataType>>
        {

        }

        private SubDictionaries _subDicts = new SubDictionaries();

        internal GameDataTableMergedDict(IEnumerable<string> tableNames)
        {
            foreach (var tableName in tableNames)
            {
                var subDict = GameDatabase.FindDict<KeyType, DataType>(tableName);

                if (subDict != null)
                {
                    // A reload of any sub-table only clears the flag; merged indices are
                    // recomputed on the next read that runs CacheData.
                    subDict.OnReloaded += Table_OnReloaded;

                    _subDicts.Add(subDict);
                }
            }
        }

        private void Table_OnReloaded(GameDataTable<DataType> table)
        {
            _cached = false;
        }

        private bool _cached = false;

        protected void CacheData()
        {
            if(!_cached)
            {
                lock (_subDicts)
                {
                    if(!_cached)
                    {
                        // Loads every sub-table first, so the Counts used for offsets are final.
                        _subDicts.ForEach(d => d.EnsureLoaded());

                        /* Gather merged indices.*/
                        int offset = 0;
                        foreach (var tab in _subDicts)
                        {
                            foreach (var dt in tab)
                            {
                                (dt as BaseData)?.SetMergedIndex(dt.TableIndex + offset);
                            }

                            // Offsets stack the table sizes: with sub-tables of 3 and 4 rows, the
                            // second table's indices 0 to 3 become merged indices 3 to 6.
                            offset += tab.Count;
                        }

                        _cached = true;
                    }
                }
            }
        }
        internal void EnsureLoaded() => CacheData();
        public IEnumerable<KeyValuePair<KeyType, DataType>> GetPairs()
        {
            CacheData();
            return _subDicts.SelectMany(d => d.GetPairs());
        }
        public IEnumerable<KeyType> GetKeys() {
            CacheData();
            return _subDicts.SelectMany(d => d.GetKeys());
        }
        public IEnumerable<GameData<DataType>> GetValues() {

            CacheData();

            return _subDicts.SelectMany(d => d.GetValues());
        }

        public GameData<DataType> GetByKey(KeyType key)
        {
            if (key != null)
            {
                CacheData();


                // Sub-tables are searched in order, so when two share a key, the earlier table
                // wins.
                for (int i = 0, count = _subDicts.Count; i < count; ++i)
                {
                    var result = _subDicts[i].GetByKey(key);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does not run the merged CacheData; each sub-table's Count loads its own rows, but merged
        /// indices wait for a call that does run it.
        /// </summary>
        public int Count {
            get {
                return _subDicts.Sum(d => d.Count);
            }
        }
        public int MaxCount {
            get {
                return _subDicts.Sum(d => d.MaxCount);
            }
        }

        public IEnumerator<DataType> GetEnumerator() => GetValues().Select(gd => gd.Data).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public GameData<DataType> this[KeyType key] => GetByKey(key);
    }
}
