/*
 * Keeps one VFXTable per table name, creating each one on first request and returning the same
 * instance afterwards. Each table holds VFX entries keyed by ID, each with an effect path.
 */
using System.Collections.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class VFXTables
    {
        static Dictionary<string, VFXTable> Table = new Dictionary<string, VFXTable>();

        /// <summary>
        /// The first call for a name builds the table and stores it, and later calls return that
        /// stored table. A null name throws from the dictionary.
        /// </summary>
        public static VFXTable GetVFXTable(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }
            else
            {
                var vfxtable = new VFXTable(tableName);
                Table.Add(tableName, vfxtable);
                return Table[tableName];
            }
        }
    }

    public class VFXTable : Generic.DataList<VFXElement>
    {
        public VFXTable(string tableName)
                : base(tableName) { }
    }

    public class VFXElement : Generic.BaseData, GenericElement<string>
    {
        public string Id => VFXElementID;
        public string VFXElementID { get; set; } = string.Empty;
        public string VFXPath { get; set; } = string.Empty;
    }
}
