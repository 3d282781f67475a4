/*
 * Describes upgrades and their per-level data, with the levels read from a separate list named by
 * LevelListID. An upgrade's Id is its Type name. Its usable maximum is the list's highest level,
 * capped by EndLevel when EndLevel is non-negative. MaxBonus is the bonus of the highest listed
 * level within that maximum. Each level builds its cost table on first read and caches the XP
 * computed by CalcXP.
 */
using System.Collections.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Utils;
using System.Linq;
using System;

namespace Game.Data
{
    public class Upgrade : MenuData, GenericElement<string>
    {
        public enum EType
        {
            UNKNOWN,
            WorkQueue,
            PickupQueue,
            Production,
            ProductionTime,
            ServiceQueue,
            ServiceCash,
            ServiceXP,
            ServiceTime,
            AtomicCash,
            AtomicXP
        }

        public enum EVisibility
        {
            Private,
            Public,
            ReadOnly
        }

        /// <summary>
        /// Upgrades of the same Type share an Id.
        /// </summary>
        public string Id
        {
            get
            {
                return Type.ToString();
            }
        }

        public EType Type { get; set; } = EType.UNKNOWN;
        public EVisibility Visibility { get; set; } = EVisibility.Private;
        public bool Shared { get; set; } = false;
        public int StartLevel { get; set; } = 0;
        public int EndLevel { get; set; } = -1;
        public string LevelListID { get; set; } = string.Empty;

        private GameDataTableList<UpgradeLevel> _levelList;
        public IEnumerable<UpgradeLevel> LevelList
        {
            get
            {
                // Loaded on first read; a null result is not stored, so the lookup repeats on
                // later reads.
                return _levelList ?? (_levelList = GameDatabase.FindList<UpgradeLevel>(LevelListID));
            }
        }

        public int LevelListMaxLevel
        {
            get
            {
                // 0 when the list is null; Max throws on an empty list.
                return LevelList?.Max(l => l.Level) ?? 0;
            }
        }

        public int MaxLevel
        {
            get
            {
                // A negative EndLevel means no cap; e.g. with levels up to 8, EndLevel 5 gives 5
                // and EndLevel -1 gives 8.
                return EndLevel < 0 ? LevelListMaxLevel : Math.Min(EndLevel, LevelListMaxLevel);
            }
        }

        public float MaxBonus
        {
            get
            {
                return _GetMaxBonus();
            }
        }

        private float _GetMaxBonus()
        {
            int maxLevel = MaxLevel;
            // Takes the highest listed level not above MaxLevel, so a gap in the list falls back
            // to the nearest lower level; 0 when no level qualifies.
            return LevelList?.Where(l => l.Level <= maxLevel).OrderByDescending(l => l.Level).FirstOrDefault()?.BonusValue ?? 0f;
        }

        public override string ToString()
        {
            return "Upgrade:" + Id;
        }
    }

    public class UpgradeLevel : MenuData
    {
        public int Level { get; set; }
        public int UnlockLevel { get; set; }
        public string UnlockValue { get; set; } = "0";
        public string TotalXP { get; set; } = "1";
        public string CostTableID { get; set; } = string.Empty;
        public float BonusValue { get; set; }

        private TokenTable _costTable;
        public TokenTable CostTable
        {
            get
            {
                // Built from CostTableID on first read and reused afterwards.
                return _costTable ?? (_costTable = new TokenTable(CostTableID));
            }
        }

        private float? _xp;

        public bool HasXP { get { return _xp.HasValue; } }
        /// <summary>
        /// Throws InvalidOperationException until CalcXP has run; check HasXP first.
        /// </summary>
        public float XP { get { return _xp.Value; } }

        public float CalcXP(ContextualValue ctxValue)
        {
            // Each call evaluates TotalXP again in the given context and overwrites the cached
            // value.
            _xp = ctxValue.GetFloat(TotalXP);
            return XP;
        }

        public override string ToString()
        {
            return string.Format("Upgrade Level:{0}", Level);
        }
    }

    public class UpgradeTable : DataDict<string, Upgrade>
    {
        public UpgradeTable()
            : base()
        {
        }

        public UpgradeTable(string tableName)
            : base(tableName)
        {
        }
    }
}
