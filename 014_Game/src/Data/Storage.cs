/*
 * Pairs a level with the maximum number of items stored at it; StorageTable is a list of such
 * rows, optionally loaded by table name.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Utils;
using Newtonsoft.Json;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic.Cells;

namespace Game.Data
{
    public class StorageTableEntry : BaseData
    {
        public int Level { get; set; }
        public int MaxItems { get; set; }
    }

    public class StorageTable : DataList<StorageTableEntry>
    {
        public StorageTable() { }
        public StorageTable(string tableName) : base(tableName) { }
    }
}
