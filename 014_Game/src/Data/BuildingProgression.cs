/*
 * Defines a building progression entry that limits how many instances may exist (one by default),
 * and a table whose best-entry selection falls back to a shared empty entry instead of null.
 */
using Game.Data;
using Game.Utils;
using Game.Components.PlayerProfile;

namespace Game.Data
{
    public class BuildingProgression : DataTokenTableEntry
    {
        public static readonly BuildingProgression Empty = new BuildingProgression();

        public int MaxNumInstances { get; set; } = 1;
    }

    public class BuildingProgressionTable : DataTokenTable<BuildingProgression>
    {
        public BuildingProgressionTable() : base()
        {

        }

        public BuildingProgressionTable(string tableName) : base(tableName)
        {
        }

        /// <summary>
        /// Declared with new, so it hides the base SelectBest and the Empty fallback applies only
        /// when called through a BuildingProgressionTable reference.
        /// </summary>
        public new BuildingProgression SelectBest(IInventory inventory, ContextualValue ctxValue = null)
        {
            return SelectBestEntry(inventory, ctxValue) ?? BuildingProgression.Empty;
        }
    }
}
