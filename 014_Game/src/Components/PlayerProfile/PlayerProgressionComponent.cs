/*
 * Holds a profile's progression state, with car progression here alongside the achievement and
 * daily quest logic of the same class. Each car has a CarInfo keyed by its token id that tracks
 * rank (MinRank − 1 means locked), tier and a bitmask of paid tier-cost entries. Rank-ups and
 * single tier-cost entries are paid by withdrawing from the inventory, and a tier advances only
 * once every entry of its cost table is paid. The component also registers as converter for each
 * car's blueprint token, turning blueprints beyond what the remaining ranks need into the token's
 * sell currency. OnReady prepares cars on every instance and starts achievements and daily quests
 * only on the player progression profile after the map loads; OnUnready stops them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Game.Attributes;
using Game.Components.Cheats;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Economy;
using Game.Data.Generic;
using Game.Data.Progression;
using Game.Online;
using Game.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings;
using Game.Components.Map;
using Game.Data.Generic.Extensions;

namespace Game.Components.PlayerProfile
{
    [Ixtarex.Engine.Component("Level/", false), Ixtarex.Sequences.Scriptable()]
    public partial class PlayerProgressionComponent : GameComponent, ITokenConverter, IFastAccess
    {
        /// <summary>
        /// Lets other code wait for this component; RaiseLoad fires only after achievements and
        /// daily quests are initialized.
        /// </summary>
        public static readonly SafeLoader<PlayerProgressionComponent> SafeLoader = new SafeLoader<PlayerProgressionComponent>();

        /// <summary>
        /// Per-car progression record. Valid ranges for rank and tier come from the Car row, and
        /// writing tier or tierCostState, or calling RankUp, drops the cached CarStats so Stats is
        /// recomputed on the next read.
        /// </summary>
        [Serializable]
        public class CarInfo : ICarInfo
        {
            private string _dataId;
            private Car _data;
            /// <summary>
            /// Cached next-rank cost with the car's own blueprint token substituted; cleared
            /// through ClearRankCostTable.
            /// </summary>
            private ITokenTable _rankCostTable;
            private int _rank;
            /// <summary>
            /// Once set, the rank is derived as MinRank plus this delta, and direct rank writes are
            /// ignored.
            /// </summary>
            private int? _rankDelta;
            private int _tier;
            /// <summary>
            /// Bit i set means entry i of the current tier's cost table has been paid.
            /// </summary>
            private int _tierCostState;
            private CarStats _carStats;

            public int tier
            {
                get { return _tier; }
                set
                {
                    _tier = value;
                    _carStats = null;
                }
            }
            public int tierCostState
            {
                get { return _tierCostState; }
                set
                {
                    _tierCostState = value;
                    _carStats = null;
                }
            }

            public string dataId
            {
                get { return _dataId; }
                set
                {
                    // Reapplies a delta stored earlier, so the rank comes from the resolved row
                    // whatever order the two values arrive in: a delta of 2 set while the row
                    // can't be resolved leaves the rank unset until dataId arrives, then makes it
                    // MinRank + 2.
                    _dataId = value;
                    // recalc rank since max rank may differ between data
                    if (_rankDelta != null)
                        rankDelta = _rankDelta.Value;
                }
            }
            public int rank
            {
                get { return _rank; }
                // NOTE - Use rankDelta to edit
                set
                {
                    // Ignored once a delta has been set.
                    if (_rankDelta == null)
                        _rank = value;
                }
            }
            public int rankDelta
            {
                // Rank counted from MinRank: with MinRank 1, rank 4 reads as 3 and a locked rank 0
                // reads as −1; 0 when the row can't be resolved.
                get { return IsValid ? _rank - Data.MinRank : 0; }
                set
                {
                    _rankDelta = value;
                    _carStats = null;
                    // The delta is kept even without a row, ready to be applied when dataId
                    // resolves.
                    if (Data == null) return;

                    _rank = Data.MinRank + value;
                }
            }

            /// <summary>
            /// The cost tables are indexed by the current rank or tier, so each gives the price of
            /// the next step.
            /// </summary>
            [SerializeIgnore]
            private UnresolvedTokenTable<CarStatsTokenTableEntry> _RankCostTable => Data.RankUpCostTable?.GetSubTable(Rank);
            [SerializeIgnore]
            private UnresolvedTokenTable<CarStatsTokenTableEntry> _TierCostTable => Data.TierUpCostTable?.GetSubTable(Tier);

            [SerializeIgnore]
            private UnresolvedTokenTable<CarStatsTokenTableEntry> _TierStatsTable => Data.TierStatsTable?.GetSubTable(Tier);

            [SerializeIgnore]
            public PlayerProgressionComponent Owner { get; private set; }

            [SerializeIgnore]
            public Car Data => _data ?? (_data = dataId.ToCar());
            [SerializeIgnore]
            public bool IsValid => Data != null;
            [SerializeIgnore]
            public CarStats Stats
            {
                // Recomputed on demand; a value set through the internal setter or
                // SetStatsForPPValue stays until tier or tierCostState is written or RankUp runs.
                get => _carStats ?? RecalcCarStats();
                internal set => _carStats = value;
            }
            [SerializeIgnore]
            public ECarInfoState State => _GetState();
            /// <summary>
            /// _GetState never returns TokenLocked, so this reads false only for the ProgLocked
            /// rank MinRank − 1.
            /// </summary>
            [SerializeIgnore]
            public bool IsUnlocked => State != ECarInfoState.TokenLocked && State != ECarInfoState.ProgLocked;

            [SerializeIgnore]
            public int Rank => rank;
            [SerializeIgnore]
            public int Tier => tier;

            [SerializeIgnore]
            public ITokenTable NextRankCostTable => _GetRankCostTable();
            [SerializeIgnore]
            public ITokenTable NextTierCostTable => _TierCostTable;
            [SerializeIgnore]
            public int TierCostEntryCount => _TierCostTable?.Count ?? 0;

            /// <summary>
            /// dataId, rank 3 and tier 2 give "&lt;dataId&gt;_rank3_tier2".
            /// </summary>
            [SerializeIgnore]
            public string TrackingName => dataId + "_rank" + rank + "_tier" + tier;

            [SerializeIgnore]
            public bool ShowInCarCenter
            {
                get { return _CanShowInCarCenter(); }
            }

            public CarInfo() { }

            /// <summary>
            /// Without alreadyUnlock the car starts one rank below MinRank, which _GetState reports
            /// as ProgLocked.
            /// </summary>
            internal CarInfo(PlayerProgressionComponent owner, Car data, bool alreadyUnlock = false)
            {
                Owner = owner;
                _data = data;
                dataId = data.Id;
                rank = alreadyUnlock ? data.MinRank : data.MinRank - 1;
                tier = data.MinTier;
            }
            internal CarInfo(CarInfo other)
            {
                From(other);
            }

            internal void SetOwner(PlayerProgressionComponent owner) => Owner = owner;

            /// <summary>
            /// Copies the progression values and any cached stats, then drops the cached rank cost
            /// so it is rebuilt for the copied rank.
            /// </summary>
            internal void From(CarInfo other)
            {
                rank = other.rank;
                tier = other.tier;
                tierCostState = other.tierCostState;
                _carStats = other._carStats;
                ClearRankCostTable();
            }
            /// <summary>
            /// Clamps saved values into the row's current bounds: rank to [MinRank − 1, MaxRank]
            /// and tier to [MinTier, RealMaxTier].
            /// </summary>
            internal void CheckData()
            {
                rank = GameMath.Clamp(rank, Data.MinRank - 1, Data.MaxRank);
                tier = GameMath.Clamp(tier, Data.MinTier, Data.RealMaxTier);
            }

            private ECarInfoState _GetState()
            {
                // Completed needs both maximums; a car at MaxRank with tiers left is still
                // Unlocked.
                if (Rank == Data.MaxRank && Tier == Data.RealMaxTier)
                    return ECarInfoState.Completed;
                if (Rank == Data.MinRank - 1)
                    return ECarInfoState.ProgLocked;
                return ECarInfoState.Unlocked;
            }

            private bool _CanShowInCarCenter()
            {
                // A locked car is still shown when the row asks for it or the player can already
                // pay the unlock cost.
                if (IsUnlocked || Data.ShowInCarCenter) return true;
                ITokenTable rankCostTable = _GetRankCostTable();
                return Owner.Inventory.CanWithdraw(rankCostTable, false);
            }

            private ITokenTable _GetRankCostTable()
            {
                // Nothing to pay at or above MaxRank.
                if (Rank >= Data.MaxRank) return BaseTokenTable.Empty;
                // The generic BlueprintToken in the row's table is replaced by this car's own
                // blueprint token, and the result is cached until ClearRankCostTable.
                if (_rankCostTable == null) return (_rankCostTable = _RankCostTable.ReplaceToken(Token.BlueprintToken, Data.BlueprintToken));
                return _rankCostTable;
            }

            internal void RankUp()
            {
                ++_rank;
                _carStats = null;
            }
            internal void ClearRankCostTable()
            {
                _rankCostTable = null;
            }

            internal ITokenTable GetMissingRanksCostTable()
            {
                BaseTokenTable result = new BaseTokenTable();

                // Collects the cost of every remaining rank: from rank 3 with MaxRank 5 it adds
                // the tables for ranks 3 and 4.
                for (int i = Rank, sz = Data.MaxRank; i < sz; ++i)
                {
                    if (Data.RankUpCostTable?.GetSubTable(i) is UnresolvedTokenTable<CarStatsTokenTableEntry> subTable)
                        result.Add(subTable.ReplaceToken(Token.BlueprintToken, Data.BlueprintToken), false);
                }
                return result;
            }

            internal CarStats RecalcCarStats()
            {
                // At MinRank the rank argument becomes 0, and tiers are passed one lower: with
                // MinRank 1, rank 1 tier 1 calls CalcStats(0, 0, state) and rank 2 tier 3 calls
                // CalcStats(2, 2, state).
                _carStats = Data.CalcStats(Rank == Data.MinRank ? 0 : Rank, Tier - 1, tierCostState);
                return _carStats;
            }
            public ICarStats GetDiffPowerStatsForNextRank(ICarStats maxStats = null) => GetDiffStatsForNextRank().ToPowerRatingStats(maxStats);
            public ICarStats GetDiffStatsForNextRank()
            {
                if (Rank == Data.MaxRank) return new CarStats();
                return GetDiffStats(Rank + 1, Tier, tierCostState);
            }

            public ICarStats GetDiffPowerStatsForNextTier(ICarStats maxStats = null) => GetDiffStatsForNextTier().ToPowerRatingStats(maxStats);
            public ICarStats GetDiffStatsForNextTier()
            {
                if (Tier == Data.RealMaxTier) return new CarStats();
                // A new tier starts with no entries paid, so its cost state is 0.
                return GetDiffStats(Rank, Tier + 1, 0);
            }

            public ICarStats GetDiffPowerStatsForNextTierCost(int index, ICarStats maxStats = null) => GetDiffStatsForTierCost(index).ToPowerRatingStats(maxStats);
            public ICarStats GetDiffStatsForTierCost(int index)
            {
                // Sets bit index on a copy of the state; if that bit was already set there is no
                // difference, and zero stats are returned.
                int newTierCostState = tierCostState | (1 << index);
                if (tierCostState == newTierCostState) return new CarStats();
                return GetDiffStats(Rank, Tier, newTierCostState);
            }

            /// <summary>
            /// Computes stats for the given rank, tier and cost state the same way as
            /// RecalcCarStats, then subtracts the current Stats for acceleration, braking, top
            /// speed and grip.
            /// </summary>
            private ICarStats GetDiffStats(int rank, int tier, int tiercost)
            {
                CarStats stats = Data.CalcStats(rank == Data.MinRank ? 0 : rank, tier - 1, tiercost);
                stats.Acceleration -= Stats.Acceleration;
                stats.Braking -= Stats.Braking;
                stats.TopSpeed -= Stats.TopSpeed;
                stats.Grip -= Stats.Grip;
                return stats;
            }

            internal bool AreAllTierCostFulfilled()
            {
                // Every bit below the entry count must be set: 3 entries give (1 << 3) − 1 = 7,
                // binary 111. With no entries the target is 0, so a fresh state already counts as
                // fulfilled.
                int value = (1 << TierCostEntryCount) - 1;
                return tierCostState == value;
            }
            internal bool IsTierCostFulfilled(int index)
            {
                return (tierCostState & (1 << index)) != 0;
            }
            internal void SetTierCostAsFulfilled(int index)
            {
                tierCostState |= (1 << index);
            }

            /// <summary>
            /// Lazily yields the cost entries whose bit is not set yet, in table order.
            /// </summary>
            internal IEnumerable<ITokenTableEntry> GetUnfulfilled()
            {
                UnresolvedTokenTable<CarStatsTokenTableEntry> costTable = _TierCostTable;
                int i = 0;
                int sz = costTable?.Count ?? 0;
                while (i < sz)
                {
                    if (!IsTierCostFulfilled(i))
                        yield return costTable[i];
                    i++;
                }
            }

            /// <summary>
            /// Checked in order: paid, token locked, affordable. Anything else, including an index
            /// outside the table, is Insufficient.
            /// </summary>
            public ECarInfoTierCostState GetNextTierCostState(int index)
            {
                UnresolvedTokenTable<CarStatsTokenTableEntry> costTable = _TierCostTable;
                if (costTable != null && costTable.TryGet(index, out ITokenTableEntry entry))
                {
                    int fb = 1 << index;
                    if ((tierCostState & fb) != 0) return ECarInfoTierCostState.Fulfilled;
                    if (!entry.Token.IsUnlocked(Owner.World)) return ECarInfoTierCostState.Locked;
                    if (Owner.Inventory?.CanWithdraw(new BaseTokenTable(entry), false) ?? false) return ECarInfoTierCostState.Fulfillable;
                }
                return ECarInfoTierCostState.Insufficient;
            }

            public ICarStats GetTierStats(int index)
            {
                // Index −1 asks for the tier's whole stats table summed into one CarStats; any
                // other index returns that cost entry's own stats, or null if there is none.
                if (index == -1)
                {
                    UnresolvedTokenTable<CarStatsTokenTableEntry> tierStatsTable = _TierStatsTable;
                    if (tierStatsTable != null && tierStatsTable.Count > 0)
                        return new CarStats().Add(tierStatsTable);
                }
                else
                {
                    UnresolvedTokenTable<CarStatsTokenTableEntry> tierCostTable = _TierCostTable;
                    if (tierCostTable != null && tierCostTable.TryGet(index, out CarStatsTokenTableEntry tierCost))
                        return tierCost;
                }
                return null;
            }

            /// <summary>
            /// Replaces the cached stats with the base (0, 0, 0) stats scaled to pp, and values of
            /// 0 or below change nothing. The override lasts until tier or tierCostState is written
            /// or RankUp runs.
            /// </summary>
            public void SetStatsForPPValue(float pp)
            {
                if (pp > 0)
                {
                    ICarStats stats = Data.CalcStats(0, 0, 0);
                    _carStats = stats.ScaleStatsToPPValue(pp);
                }
            }

            public override string ToString()
            {
                return Data == null ? base.ToString() : string.Format("Data ID={0}, R/T={1}/{2}", Data.Id, Rank, Tier);
            }

            internal string TRACK_GetTierStatTrackingName(int index)
            {
                // Names the first positive stat, checked in the order acceleration, braking, grip,
                // top speed; empty string otherwise.
                UnresolvedTokenTable<CarStatsTokenTableEntry> tierCostTable = _TierCostTable;
                if (tierCostTable != null && tierCostTable.TryGet(index, out CarStatsTokenTableEntry tierCost))
                {
                    if (tierCost.Acceleration > 0) return "Acceleration";
                    if (tierCost.Braking > 0) return "Braking";
                    if (tierCost.Grip > 0) return "Grip";
                    if (tierCost.TopSpeed > 0) return "TopSpeed";
                }
                return "";
            }

            /* DEBUG tools */
            internal void DEBUG_MaxOut()
            {
                // Writes _rank directly, past the rank setter's delta check.
                _rank = Data.MaxRank;
                tier = Data.RealMaxTier;
                tierCostState = 0;
            }
        }
        public delegate void CarInfoHandler(ICarInfo carInfo);

        public enum ECarInfoState
        {
            TokenLocked,
            ProgLocked,
            Unlocked,
            Completed,
            None,
            NeedsUpgrade,
            UnlockedNeedsUpgrade,
            RESEARCHABLE
        }

        public enum ECarInfoTierCostState
        {
            Locked,
            Fulfillable,
            Fulfilled,
            Insufficient,
            Invalid
        }

        public interface ICarInfo
        {
            PlayerProgressionComponent Owner { get; }
            Car Data { get; }
            CarStats Stats { get; }
            ECarInfoState State { get; }
            bool IsUnlocked { get; }
            int Rank { get; }
            int Tier { get; }
            string TrackingName { get; }
            bool ShowInCarCenter { get; }
            ITokenTable NextRankCostTable { get; }
            ITokenTable NextTierCostTable { get; }
            ECarInfoTierCostState GetNextTierCostState(int idx);
            ICarStats GetTierStats(int idx);
        }

        /// <summary>
        /// Applies Comparers in order and returns the first non-zero result. By default, cars in
        /// PrioCarIds come first, then unlocked cars, then lower unlock levels; if every comparer
        /// ties, ascending unlock level decides.
        /// </summary>
        public class CarComparer : IComparer<ICarInfo>
        {
            public List<ComparerType> Comparers = new List<ComparerType>()
            { ComparerType.PriorityListFirst, ComparerType.UnlockFirst,ComparerType.ByUnlockLevelAsc };
            public List<string> PrioCarIds = new List<string>();
            /// <summary>
            /// Maximum stats are fetched once and reused for every ByPRDesc comparison.
            /// </summary>
            private ICarStats maxStats => _maxStats ?? (_maxStats = Car.GetTotalMaxStats());
            private ICarStats _maxStats;
            public int Compare(ICarInfo carA, ICarInfo carB)
            {
                foreach (var compareType in Comparers)
                {
                    int result = Compare(carA, carB, compareType);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                return carA.Data.Token.UnlockLevel - carB.Data.Token.UnlockLevel;
            }
            private int Compare(ICarInfo carA, ICarInfo carB, ComparerType campareType)
            {
                switch (campareType)
                {
                    case ComparerType.ByUnlockLevelAsc: return carA.Data.Token.UnlockLevel - carB.Data.Token.UnlockLevel;
                    case ComparerType.ByUnlockLevelDesc: return carB.Data.Token.UnlockLevel - carA.Data.Token.UnlockLevel;
                    // Listed cars map to 0 and others to 1, so listed cars sort first; two listed
                    // cars tie whatever their position in the list.
                    case ComparerType.PriorityListFirst: return (PrioCarIds.Contains(carA.Data.Id) ? 0 : 1) - (PrioCarIds.Contains(carB.Data.Id) ? 0 : 1);
                    case ComparerType.UnlockFirst: return (carA.IsUnlocked ? 0 : 1) - (carB.IsUnlocked ? 0 : 1);
                    // The power-rating difference is truncated to int, so a difference of 0.4
                    // becomes 0 and the two cars tie.
                    case ComparerType.ByPRDesc: return (int)(carB.Data.ToPowerRating(maxStats) - carA.Data.ToPowerRating(maxStats));
                }
                return 0;
            }
            public enum ComparerType { UnlockFirst, PriorityListFirst, ByUnlockLevelAsc, ByUnlockLevelDesc, ByPRDesc }
        }

        /// <summary>
        /// Snapshot of one class's cars: ToList copies the sequence at construction.
        /// </summary>
        public class CarInfosByClass
        {
            public readonly CarClass carClass;
            public readonly IList<ICarInfo> carInfos;
            internal CarInfosByClass(CarClass carClass_, IEnumerable<ICarInfo> carInfos_)
            {
                carClass = carClass_;
                carInfos = carInfos_.ToList();
            }
        }

        /// <summary>
        /// The GameObject of the scene's CarsComponent when one is found (cached after the first
        /// lookup), otherwise this component's own GameObject.
        /// </summary>
        private GameObject _CarsOrigin => (_carsCmp ?? (_carsCmp = World.Root.FindComponent<CarsComponent>()))?.GameObject ?? GameObject;
        public IEnumerable<ICarInfo> CarInfos => _carInfos.Values;

        /// <summary>
        /// Keyed by the car's token id, not its car id.
        /// </summary>
        private Dictionary<string, CarInfo> _carInfos = new Dictionary<string, CarInfo>();
        private CarsComponent _carsCmp;

        private CarInfo _GetCarInfo(string carId)
        {
            // Translates the car id into its token id for the lookup; unknown ids and cars without
            // a token give null.
            carId = Cars.Table.Where(c => c.Id == carId)?.FirstOrDefault()?.Token?.Id;    // get the car token id for the requested carId
            return carId != null && _carInfos.TryGetValue(carId, out CarInfo carInfo) ? carInfo : null;
        }

        /// <summary>
        /// Blueprints still needed to reach MaxRank, minus those held. With remaining ranks needing
        /// 10 and 20 and 35 held, the result is −5, an excess of 5; at MaxRank it is just the
        /// negated holding.
        /// </summary>
        private int _CalcRequiredBP(CarInfo carInfo)
        {
            int result = 0;
            for (int rank = carInfo.Rank, maxRank = carInfo.Data.MaxRank; rank < maxRank; rank++)
            {
                UnresolvedTokenTable<CarStatsTokenTableEntry> rankTable = carInfo.Data.RankUpCostTable?.GetSubTable(rank);
                result += rankTable?.GetEntriesAs<ITokenTableEntry>()
                    .Where(e => e.Token == Token.BlueprintToken)
                    .Sum(e => e.Amount)          // get the total amount from the filtered entries
                    ?? 0;                               // or zero if no entry has the blueprint token
            }
            // check for left-over
            result -= Inventory.GetToken(carInfo.Data.BlueprintToken);
            return result;
        }

        public ICarInfo GetCarInfo(string carId)
        {
            return _GetCarInfo(carId);
        }
        public ICarInfo GetCarInfo(Car car)
        {
            return GetCarInfo(car?.Id);
        }
        public ICarInfo GetCarInfo(Token carToken)
        {
            return GetCarInfo(carToken?.ToCar());
        }
        /// <summary>
        /// Groups come in first-appearance order of their class, and the cars in each are sorted by
        /// the row's Index.
        /// </summary>
        public IEnumerable<CarInfosByClass> GetCarInfosByClass()
        {
            var infoGroups = CarInfos.GroupBy(p => p.Data.CarClass);
            foreach (var infoGroup in infoGroups)
                yield return new CarInfosByClass(infoGroup.Key, infoGroup.OrderBy(i => i.Data.Index));
        }

        /// <summary>
        /// Only valid, unlocked cars are saved, and _InitCarInfos recreates locked ones. The setter
        /// swaps in the loaded dictionary and points every record back at this component.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public Dictionary<string, CarInfo> __CarInfos
        {
            get
            {
                return _carInfos
                    .Where(kv => kv.Value.IsValid && kv.Value.IsUnlocked)
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
            }
            set
            {
                (_carInfos = value).Values.ForEach(p => p.SetOwner(this));
            }
        }

        /// <summary>
        /// Set after excess blueprints are converted at startup; _ConvertCarInfoToken clears it
        /// when it meets an excess, so the next _InitCarInfos checks again.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public bool __BlueprintFixed { get; set; }

        /// <summary>
        /// Only blueprint tokens are handled; every other token passes through unconverted.
        /// </summary>
        public ETokenConversionResult ConvertToken(Token token, int amount, System.Random rng, out ITokenTable outTable)
        {
            if (token.Type == Token.EType.Blueprint)
                return _ConvertCarInfoToken(token, amount, rng, out outTable);
            outTable = null;
            return ETokenConversionResult.NoConversions;
        }

        /// <summary>
        /// Reconciles saved records with the car table: drops records whose car is gone, clamps the
        /// rest, and adds locked records for new cars. Only the player progression profile, and not
        /// while visiting, converts excess blueprints; every profile with an inventory registers as
        /// converter for each car's blueprint token.
        /// </summary>
        void _InitCarInfos()
        {
            // get cars datas
            Dictionary<string, Car> carsData = Cars.Table.Where(c => c.Token != null).ToDictionary(c => c.Token.Id, c => c);

            // remove car info that has no matching data
            _carInfos.RemoveIf(p => !carsData.ContainsKey(p.Key) || p.Value.Data == null);
            _carInfos.ForEach(p => p.Value.CheckData());

            // cars datas that have no matching infos
            foreach (KeyValuePair<string, Car> entry in carsData)
                if (!_carInfos.ContainsKey(entry.Key))
                    _carInfos.Add(entry.Key, new CarInfo(this, entry.Value));

            InventoryComponent inv = Inventory;
            // Without an inventory nothing is converted or registered.
            if (inv != null)
            {
                if (this == World.GetPlayerProgressionProfile() && !VisitedPlayer) // fix and register token converter
                {
                    foreach (CarInfo info in _carInfos.Values)
                    {
                        _FixCarBPTokenOverflow(inv, info);
                        inv.RegisterConverter(this, info.Data.BlueprintToken);
                    }
                    __BlueprintFixed = true;    // no need to always re-check this as BP amount only go up
                }
                else
                {
                    foreach (CarInfo info in _carInfos.Values)
                    {
                        inv.RegisterConverter(this, info.Data.BlueprintToken);
                    }
                }
            }
        }

        void _FixCarBPTokenOverflow(InventoryComponent inv, CarInfo carInfo)
        {
            if (!__BlueprintFixed)
            {
                int left = _CalcRequiredBP(carInfo);
                // Only an excess, a negative result, is converted.
                if (left < 0)
                {
                    ConvertOverflow(inv, carInfo, left);
                }
            }
        }

        /// <summary>
        /// required is the negative result of _CalcRequiredBP. The excess is withdrawn and paid out
        /// in the blueprint's sell currency at DefaultPrice each, rounded up: an excess of 5 at 2.5
        /// withdraws 5 blueprints and deposits 13.
        /// </summary>
        private void ConvertOverflow(InventoryComponent inv, CarInfo carInfo, int required)
        {
            Token bpToken = carInfo.Data.BlueprintToken;
            float pieceCost = bpToken.DefaultPrice;
            int scAmt = (int)Math.Ceiling(pieceCost * -required);
            BaseTokenTable withdrawTable = new BaseTokenTable(bpToken, -required);
            BaseTokenTable depositTable = new BaseTokenTable(bpToken.SellCurrency, scAmt);
            InventoryComponent.OperationContext withdrawContext = new InventoryComponent.OperationContext
            (
                tokenTable: withdrawTable,
                reason: InventoryComponent.OperationContext.EReason.BUG_FIX,
                interaction: InventoryComponent.OperationContext.EInteraction.OnlyIfError
            );
            InventoryComponent.OperationContext depositContext = new InventoryComponent.OperationContext
            (
                tokenTable: depositTable,
                reason: InventoryComponent.OperationContext.EReason.BUG_FIX,
                interaction: InventoryComponent.OperationContext.EInteraction.OnlyIfError
            );

            inv.Withdraw(withdrawContext);
            inv.Deposit(depositContext);
        }

        /// <summary>
        /// Caps incoming blueprints at what the remaining ranks need: with 4 still needed and 10
        /// arriving at a DefaultPrice of 3, the table becomes 4 blueprints plus ceil(3 × 6) = 18 of
        /// the sell currency. Amounts that fit, unknown cars and tokens without a sell currency are
        /// not converted.
        /// </summary>
        ETokenConversionResult _ConvertCarInfoToken(Token token, int amount, System.Random rng, out ITokenTable outTable)
        {
            Car car = token.ToCarBP();
            CarInfo carInfo = _GetCarInfo(car?.Id);
            if (carInfo != null && token.SellCurrency != null)
            {
                int left = _CalcRequiredBP(carInfo);
                // When the player already holds more than the remaining ranks need, this deposit
                // passes through unconverted.
                if (left < 0)
                {
                    __BlueprintFixed = false;   // to re-check on next load (there might be new rewards giving excess pieces)
                    outTable = null;
                    return ETokenConversionResult.NoConversions;
                }
                if (amount > left)
                {
                    float amountToScCost = token.DefaultPrice;
                    BaseTokenTable result = new BaseTokenTable()
                    {
                    { token.SellCurrency, (int)Math.Ceiling(amountToScCost * (amount - left)) },           // convert to SC with a markup
                    { token, left },                                                                       // deposit the missing part
                };
                    outTable = result;
                    return ETokenConversionResult.Converted;
                }
            }
            outTable = null;
            return ETokenConversionResult.NoConversions;
        }


        /// <summary>
        /// Checks that the car can still rank up and that there is an inventory, then withdraws the
        /// cached next-rank cost asynchronously; progression changes only after a successful
        /// withdrawal.
        /// </summary>
        private async Task<RequestResponse> _PayForCarRankUp(CarInfo carInfo)
        {
            if (carInfo == null) return RespondError();
            if (!(carInfo.Rank < carInfo.Data.MaxRank)) return RespondError();

            ITokenTable costTable = carInfo.NextRankCostTable;
            if (costTable == null) return RespondError();

            InventoryComponent inv = Inventory;
            if (inv == null) return RespondError();

            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(costTable
                , InventoryComponent.OperationContext.EReason.CarProgression, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , origin: _CarsOrigin);
            InventoryComponent.OperationResult opResult = await inv.WithdrawAsync(opContext);

            if (!opResult.IsSuccess)
                return RespondError();

            // The rank moves first and the cost cache is dropped after it, so the next read builds
            // the table for the new rank and listeners already see that rank.
            carInfo.RankUp();
            carInfo.ClearRankCostTable();
            OnCarRankUp?.Invoke(carInfo);
            OnCarInfoStateChanged?.Invoke(carInfo);

            _TRACK_CarRankUp(carInfo, costTable);

            // At MaxRank no more blueprints are needed, so any held ones are converted right away.
            if (carInfo.Rank == carInfo.Data.MaxRank)
            {
                int rem = _CalcRequiredBP(carInfo);
                if (rem < 0)
                {
                    ConvertOverflow(inv, carInfo, rem);
                }
            }

            try
            {
                // Reaching MinRank means this rank-up was the unlock, so the player is saved and
                // the unlock CRM sections are entered. Exceptions from this block are swallowed,
                // and the rank-up still returns success.
                if (carInfo.rank == carInfo.Data.MinRank)
                {
                    Player.Save(true);
                    GameObject.World.GetGameCRM()?.EnterSection("CarUnlock");
                    GameObject.World.GetGameCRM()?.EnterSection("CarUnlock_" + carInfo.Data.Id);
                }
                else
                {
                    GameObject.World.GetGameCRM()?.EnterSection("CarRankUp");
                }
            }
            catch { }

            return new RequestResponse();
        }
        public void PayForCarRankUp(ICarInfo carInfo)
        {
#pragma warning disable 4014
            _PayForCarRankUp(carInfo as CarInfo).FireAndForgetTask();
#pragma warning restore 4014
        }
        public async Task<bool> PayrForCarRankUpAsync(ICarInfo carInfo)
        {
            RequestResponse response = await _PayForCarRankUp(carInfo as CarInfo);
            // The response is returned through its conversion to bool, so callers only learn
            // success or failure.
            return response;
        }

        /// <summary>
        /// Pays one tier-cost entry. Paid or locked entries are refused, while an Insufficient
        /// state still tries and leaves the decision to the withdrawal.
        /// </summary>
        private async Task<RequestResponse> _PayForCarTierUp(CarInfo carInfo, int entryIndex)
        {
            if (carInfo == null) return RespondError();
            if (!(carInfo.Tier < carInfo.Data.RealMaxTier)) return RespondError();
            ECarInfoTierCostState state = carInfo.GetNextTierCostState(entryIndex);
            if (state == ECarInfoTierCostState.Fulfilled || state == ECarInfoTierCostState.Locked) return RespondError();
            // The index bounds are checked here, after GetNextTierCostState, which already returns
            // Insufficient for a missing index.
            if (!(carInfo.NextTierCostTable != null && entryIndex >= 0 && carInfo.NextTierCostTable.Count > entryIndex)) return RespondError();

            InventoryComponent inv = Inventory;
            if (inv == null) return RespondError();

            BaseTokenTable costTable = new BaseTokenTable(carInfo.NextTierCostTable[entryIndex]);
            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(costTable
                , InventoryComponent.OperationContext.EReason.CarProgression, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , origin: _CarsOrigin);
            InventoryComponent.OperationResult opResult = await inv.WithdrawAsync(opContext);

            if (!opResult.IsSuccess)
                return RespondError();

            // Only the entry's bit is set; the tier itself rises in _ValidateCarTierUp.
            carInfo.SetTierCostAsFulfilled(entryIndex);
            OnCarStatUp?.Invoke(carInfo);
            OnCarInfoStateChanged?.Invoke(carInfo);

            _TRACK_CarTierUp(carInfo, entryIndex, costTable);

            return new RequestResponse();
        }

        public void PayForCarTierUp(ICarInfo carInfo, int entryIndex)
        {
            _PayForCarTierUp(carInfo as CarInfo, entryIndex).FireAndForgetTask();
        }

        public async Task<bool> PayForCarTierUpAsync(ICarInfo carInfo, int entryIndex)
        {
            RequestResponse response = await _PayForCarTierUp(carInfo as CarInfo, entryIndex);
            return response;
        }

        /// <summary>
        /// Advances one tier once every entry bit is set, then starts the new tier with no entries
        /// paid.
        /// </summary>
        private RequestResponse _ValidateCarTierUp(CarInfo carInfo)
        {
            if (carInfo == null) return RespondError();
            if (!carInfo.AreAllTierCostFulfilled()) return RespondError();

            ++carInfo.tier;
            carInfo.tierCostState = 0;
            OnCarTierUp?.Invoke(carInfo);
            OnCarInfoStateChanged?.Invoke(carInfo);

            _TRACK_CarTierValidation(carInfo);

            return new RequestResponse();
        }
        public void ValidateCarTierUp(ICarInfo carInfo)
        {
            _ValidateCarTierUp(carInfo as CarInfo);
        }

        private void _TRACK_CarRankUp(CarInfo carInfo, ITokenTable rankCostTable)
        {
            GameEvent analyticsEvent = new GameEvent("transaction");
            // A rank above 1 is recorded as an upgrade; otherwise the event is recorded as an
            // unlock that received one car token.
            if (carInfo.rank > 1)
            {
                analyticsEvent
                    .AddPlayerProgress(Player)
                    .AddProduct("productsSpent", rankCostTable)
                    .AddParam("productsReceived", new Product())
                    .AddParam("objectName", carInfo.TrackingName)
                    .AddParam("transactionName", "carUpgrade")
                    .AddParam("transactionType", "PURCHASE")
                    .Record();
            }
            else
            {
                analyticsEvent
                    .AddPlayerProgress(Player)
                    .AddProduct("productsReceived", carInfo.Data.Token, 1)
                    .AddProduct("productsSpent", rankCostTable)
                    .AddParam("transactionName", "carUnlock")
                    .AddParam("transactionType", "PURCHASE")
                    .Record();
            }
        }

        private void _TRACK_CarTierUp(CarInfo carInfo, int entryIndex, ITokenTable costTable)
        {
            GameEvent analyticsEvent = new GameEvent("transaction");
            analyticsEvent
                .AddPlayerProgress(Player)
                .AddProduct("productsSpent", costTable)
                .AddParam("productsReceived", new Product())
                .AddParam("objectName", carInfo.TrackingName + "_" + carInfo.TRACK_GetTierStatTrackingName(entryIndex))
                .AddParam("transactionName", "carUpgrade")
                .AddParam("transactionType", "PURCHASE")
                .Record();
        }

        private void _TRACK_CarTierValidation(CarInfo carInfo)
        {
            GameEvent analyticsEvent = new GameEvent("transaction");
            analyticsEvent
                .AddPlayerProgress(Player)
                .AddParam("objectName", carInfo.TrackingName)
                .AddParam("transactionName", "carUpgrade")
                .AddParam("transactionType", "PURCHASE")
                .AddParam("productsSpent", new Product())
                .AddParam("productsReceived", new Product())
                .Record();
        }

        /// <summary>
        /// Moves a locked car one rank up, from MinRank − 1 to MinRank, without paying.
        /// </summary>
        public void DEBUG_UnlockCar(ICarInfo carInfoI)
        {
            if (carInfoI == null || carInfoI.IsUnlocked || !(carInfoI is CarInfo carInfo))
                return;

            carInfo.RankUp();
            OnCarRankUp?.Invoke(carInfo);
            OnCarInfoStateChanged?.Invoke(carInfo);
        }

        /* *** SPECIAL *** */
        public static event CarInfoHandler OnCarRankUp;
        /// <summary>
        /// The rank, stat and tier events are static and fire for every profile;
        /// OnCarInfoStateChanged belongs to each instance.
        /// </summary>
        public static event CarInfoHandler OnCarStatUp;
        public static event CarInfoHandler OnCarTierUp;
        public event CarInfoHandler OnCarInfoStateChanged;

        /// <summary>
        /// Bit 0 is unused; All covers the doors and bumpers, and Final covers engine through
        /// decal.
        /// </summary>
        [Flags]
        public enum EAssemblyPart
        {
            LeftDoorFront = 1 << 1,
            LeftDoorBack = 1 << 2,
            RightDoorFront = 1 << 3,
            RightDoorBack = 1 << 4,
            FrontBumper = 1 << 5,
            BackBumper = 1 << 6,
            All = LeftDoorFront | LeftDoorBack
                | RightDoorFront | RightDoorBack
                | FrontBumper | BackBumper,
            None = 0,
            Engine = 1 << 7,
            Turbo = 1 << 8,
            Interior = 1 << 9,
            Suspension = 1 << 10,
            Wing = 1 << 11,
            Decal = 1 << 12,
            Final = Engine | Turbo | Interior | Suspension | Wing | Decal
        }

        /// <summary>
        /// Set from the map's obstruction counts by UpdateObstructionList, which sets null when
        /// there is no map.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public Dictionary<string, int> Obstructions { get; set; } = new Dictionary<string, int>();

        public PlayerProgressionComponent()
        {
            // Readiness waits for both the scene load and synchronization.
            ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;
        }

        internal void UpdateObstructionList() => Obstructions = Map?.GetObstructionsCount();

        /// <summary>
        /// Car records are prepared on every instance, but achievements and daily quests only on
        /// the player progression profile, after the map component has loaded. RaiseLoad fires
        /// last, so SafeLoader listeners see everything initialized.
        /// </summary>
        protected override void OnReady()
        {
            base.OnReady();
            _InitCarInfos();
            if (this == World.GetPlayerProgressionProfile())
            {
                MapComponent.SafeLoader.OnLoad(this, map =>
                {
                    _InitAchievements();
                    _RefreshAchievements();
                    _InitDailyQuests();
                    SafeLoader.RaiseLoad(this);
                });
            }
        }

        protected override void OnUnready()
        {
            // Teardown undoes OnReady: the pending map callback is cancelled, tasks are
            // deactivated, repeating updates are cancelled, and the init flags are cleared so an
            // update pass already under way does not reschedule.
            MapComponent.SafeLoader.CancelOnLoad(this, null);
            SafeLoader.ClearInstance(this);
            _DeactivateAchievements();
            _DeactivateDailyQuests();
            CancelUpdate(_UpdateAchievements);
            CancelUpdate(_UpdateDailyQuests);
            _achievInit = false;
            _dailyInit = false;
            Inventory?.UnregisterConverter(this, null);
            base.OnUnready();
        }

        /// <summary>
        /// Builds records from the tables; the __ setters later merge saved state into these lists.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            _CreateAchievements();
            _CreateDailyQuests();
        }

        protected override void OnDestroy()
        {
            // Only achievements are disposed here.
            _achievements.ForEach(a => a.Dispose());
            _achievements.Clear();
            base.OnDestroy();
        }
    }
}
