/*
 * One stage row of a building, keyed by Level: its delay, how it may be advanced, the cost and
 * reward of advancing, and whether the building works during it. Delay is a string. _GetDelay
 * parses it once as a number shared by all buildings, or otherwise resolves it per building as a
 * contextual expression, and caches either result. GetDelay then applies the fast-construction
 * cheat cap on top of the cached value. The advance cost and reward tables are parsed lazily from
 * their strings on first access. BuildingStageTable is the list of stages.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Cheats;

namespace Game.Data
{
    public class BuildingStage : BaseData
    {
        /// <summary>
        /// Upper bound on a stage delay while the fast-construction cheat is on.
        /// </summary>
        public const int FAST_DELAY = 15;

        public enum EAdvanceType { None, TimeSkip, PayWall, Destroy, Auto, Tap }; // Auto, Tap: named by the UI (010); no stage of the tables has them.

        /// <summary>
        /// Per-building delay cache; an entry under Building.Empty marks a numeric delay that holds
        /// for every building.
        /// </summary>
        private Dictionary<Building, int> _cachedDelays = new Dictionary<Building, int>();

        public int Level { get; set; } = 1;
        public string Delay { get; set; } = "0"; // Resolved into an int via Game.Utils.ContextualValue
        private int _GetDelay(Building buildingData)
        {
            // A null building short-circuits to 0, with no parsing and no caching.
            if (buildingData == null)
                return 0; // old behaviour

            // Check cache first
            int seconds;
            if (_cachedDelays.TryGetValue(buildingData, out seconds))
                return seconds;

            // Check the "static" case
            if (_cachedDelays.TryGetValue(Building.Empty, out seconds))
                return seconds;

            // Check if the other building isn't necessary, thereby making this a "static" case
            if (int.TryParse(Delay, out seconds))
            {
                // Example: Delay "30" is cached under Empty, and every later building gets 30 from
                // the static lookup.
                _cachedDelays[Building.Empty] = seconds;
                return seconds;
            }

            // We have to do the contextual lookup
            var c = new Game.Utils.ContextualValue(new object[] { "Data", buildingData });
            // A non-numeric Delay is an expression evaluated with "Data" bound to the building, so
            // the result is cached per building.
            seconds = c.GetInt(Delay);
            _cachedDelays[buildingData] = seconds;
            return seconds;
        }
        public int GetDelay(Building buildingData)
        {
            int delay = _GetDelay(buildingData);

            // The cache keeps the uncapped value, so toggling the cheat takes effect at once.
            // Example: 120 becomes 15, and 10 stays 10.
            if (GameplayCheatComponent.GP_FastConstruction)
                return Math.Min(FAST_DELAY, delay);

            return delay;
        }
        public EmoteCell EmoteID { get; set; }
        public Emote Emote => EmoteID?.Data;
        public EAdvanceType AdvanceType { get; set; } = EAdvanceType.None;
        public string CostToAdvance { get; set; } = string.Empty;
        /// <summary>
        /// Needs both a non-blank cost string and an advance type other than None.
        /// </summary>
        public bool CanAdvance => !string.IsNullOrWhiteSpace(CostToAdvance) && AdvanceType != EAdvanceType.None;

        private TokenTable _advanceCost;
        /// <summary>
        /// Parsed on first read only, so later changes to CostToAdvance are not reflected.
        /// </summary>
        public TokenTable AdvanceCost => _advanceCost ?? (_advanceCost = new TokenTable(CostToAdvance));

        private SkipCostTokenTable _timedAdvanceCost;
        /// <summary>
        /// The same cost string, parsed separately as a skip-cost table and cached the same way.
        /// </summary>
        public SkipCostTokenTable TimedAdvanceCost => _timedAdvanceCost ?? (_timedAdvanceCost = new SkipCostTokenTable(CostToAdvance));

        public string RewardFromAdvancing { get; set; } = string.Empty;

        private TokenTable _advanceReward;
        /// <summary>
        /// Parsed once from RewardFromAdvancing on first read.
        /// </summary>
        public TokenTable AdvanceReward => _advanceReward ?? (_advanceReward = new TokenTable(RewardFromAdvancing));

        public bool Operational { get; set; } = true;

        public string SequenceEvent { get; set; } = string.Empty;

        public static readonly BuildingStage Empty = new BuildingStage();
    }

    public class BuildingStageTable : DataList<BuildingStage>
    {
        /// <summary>
        /// Enumerable.Max throws on an empty sequence, so this requires at least one stage.
        /// </summary>
        private int MaxLevel => this.Max(e => e.Level);

        public BuildingStageTable() { }
        public BuildingStageTable(string tableName) : base(tableName) { }
    }
}
