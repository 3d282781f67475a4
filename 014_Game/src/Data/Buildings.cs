/*
 * Lazily builds a merged lookup of Building rows from the "Buildings" table on first use, and
 * derives selection maps and the list of path buildings from it.
 */
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class Buildings
    {
        private static GameDataTableMergedDict<string, Building> _table;

        public static GameDataTableMergedDict<string, Building> Table => _table ?? (_table = new GameDataTableMergedDict<string, Building>(new[] { "Buildings" }));
        /// <summary>
        /// Keys look like "TableIndex.Name" and values are building ids; ToDictionary throws if two
        /// rows share a key.
        /// </summary>
        public static Dictionary<string, string> Choices => Table.ToDictionary(b => $"{b.TableIndex}.{b.Name}", b => b.Id);
        public static Dictionary<string, string> ChoicesWithEmpty =>
            new Dictionary<string, string>() { { string.Empty, string.Empty } }.Concat(Choices).ToDictionary(p => p.Key, p => p.Value);
        /// <summary>
        /// Only buildings of type Path, ordered by their Index.
        /// </summary>
        public static IEnumerable<Building> Paths => Table.Where(b => b.Type == Building.EType.Path).OrderBy(b => b.Index);
    }
}
