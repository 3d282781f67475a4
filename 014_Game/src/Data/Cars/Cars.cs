/*
 * Defines the car record read from the "Cars" table, the cells that turn car-related ids into
 * table rows, and extension methods that map string ids to rows and stats to power ratings.
 * Car.CalcStats builds a modifier from a car's rank-up, tier-up and tier-stat tables and applies
 * it to the car's base stats with CarStats.Mul. GetMaxStats caches that result for the car's top
 * rank and tier. GetTotalMaxStats combines every car's max stats into one shared CarStats through
 * CarStats.Max. ToPowerRatingStats divides stats by that total and scales them by rating
 * multipliers. ToPowerRating weights and sums the result, and ScaleStatsToPPValue rescales stats
 * toward a target rating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Ixtarex.Util;
using Ixtarex.Engine.TableLoader;
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Cars.Cells;
using Game.Data.Cars.Extensions;

namespace Game.Data.Cars
{
    public static class Cars
    {
        /// <summary>
        /// Filled on the first read of Table and reused after that. If FindDict gives null, the
        /// next read looks the table up again.
        /// </summary>
        static GameDataTableDict<string, Car> _table = null;

        /// <summary>
        /// Built once from Table on first access and never rebuilt, so later changes to the table
        /// are not reflected here.
        /// </summary>
        static HashSet<string> _tokensIDLinked = null;

        public static GameDataTableDict<string, Car> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, Car>("Cars")); }
        }

        public static HashSet<string> TokensIDLinked
        {
            // Cars whose Token resolves to null are skipped, and duplicate token ids collapse into
            // one entry in the set.
            get { return _tokensIDLinked ?? (_tokensIDLinked = new HashSet<string>(Table.Where(c => c.Token != null).Select(c => c.Token.Id))); }
        }
    }

    public class Car : BaseData, ICarStats, GenericElement<string>
    {
        /// <summary>
        /// A single shared instance that keeps the default property values. BestFakeCar refers to
        /// the same object, so a change through either name is seen through both.
        /// </summary>
        public static readonly Car Empty = new Car();
        public static readonly Car BestFakeCar = Empty;

        public enum tractionType
        {
            FWD,
            RWD,
            FourWD,
            AWD
        }

        /// <summary>
        /// Shared cache behind GetTotalMaxStats. It covers all cars and is computed only once.
        /// </summary>
        private static CarStats s_maxStats = null;

        public string Id { get { return CarID; } }
        public string CarID { get; set; } = string.Empty;

        public int CarRarity { get; set; }
        public bool VisibleInTraffic { get; set; }
        public bool InTrafficEvenIfLocked { get; set; }
        public float TrafficSpeed { get; set; }

        public string ShortName { get; set; } = string.Empty;
        public string LongName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Desc { get; set; } = string.Empty;

        public string BeautyShotImagePath { get; set; } = string.Empty;
        public string ImagePreviewPath { get; set; } = string.Empty;
        public string BlueprintImagePath { get; set; } = string.Empty;
        public string BlueprintMediumImagePath { get; set; } = string.Empty;
        public string OutlineImagePath { get; set; } = string.Empty;

        /// <summary>
        /// TokenID starts as a new cell, so this is null only when TokenID has been explicitly set
        /// to null.
        /// </summary>
        public Token Token { get { return TokenID == null ? null : TokenID.Data; } }

        public TokenCell TokenID { get; set; } = new TokenCell();
        public TokenCell BlueprintTokenID { get; set; }
        public Token BlueprintToken { get { return BlueprintTokenID == null ? null : BlueprintTokenID.Data; } }

        public TokenCell CarDecoID { get; set; }
        public Token CarDeco { get { return CarDecoID == null ? null : CarDecoID.Data; } }

        public CarMakeCell BrandID { get; set; }
        public CarMake CarMake { get { return BrandID == null ? null : BrandID.Data; } }

        public int MaxGear { get; set; } = 4;

        public CarClassCell CarClassID { get; set; }
        public CarClass CarClass { get { return CarClassID == null ? null : CarClassID.Data; } }

        public string MenuColor { get; set; } = string.Empty;
        public int Year { get; set; }

        public float Acceleration { get; set; }
        public float Braking { get; set; }
        public float TopSpeed { get; set; }
        public float Grip { get; set; }
        public float MaxForceDrift { get; set; }

        public float PerfectTurnRatio { get; set; }
        public float GoodTurnRatio { get; set; }

        public string ModelPath { get; set; } = string.Empty;
        public string RacingModelPath { get; set; } = string.Empty;
        public string TrafficModelPath { get; set; } = string.Empty;
        public string AssemblyModelPath { get; set; } = string.Empty;

        public tractionType TractionType { get; set; } = tractionType.RWD;
        public float MaxTiltAngle { get; set; } = 15f;
        public string StartSound { get; set; } = "Play_AE_Veh_Engine_I4";
        public string StopSound { get; set; } = "Stop_AE_Veh_Engine_I4";

        public string VFXTable { get; set; } = string.Empty;
        private VFXTable _vfxTableRef = null;
        public VFXTable VfxTableRef
        {
            get
            {
                // When VFXTable is an empty string, the result is null and VFXTables.GetVFXTable
                // is not called.
                return _vfxTableRef ??
                    (VFXTable.Length > 0 ? VFXTables.GetVFXTable(VFXTable) : null);
            }
        }

        public float MaxRPM { get; set; }

        public float AIStatTopSpeedModifier { get; set; } = 1.0f;
        public float AIStatAccModifier { get; set; } = 1.0f;

        public bool ShowInCarCenter { get; set; }
        public int MinRank { get; set; }
        public int MaxRank { get; set; }

        public int MinTier { get; set; }
        public int CalculatedMaxTier
        {
            get
            {
                // Adds one tier for each distinct Selector in TierUpCostTable, or none when the
                // table is null. For example, MinTier 1 with selectors {2, 2, 3} gives 1 + 2 = 3.
                return MinTier + (TierUpCostTable?.Select(e => e.Selector)?.Distinct()?.Count() ?? 0);
            }
        }
        public int RealMaxTier { get { return CalculatedMaxTier; } }

        public CarStatsTokenTable RankUpCostTable { get; set; }
        public CarStatsTokenTable TierUpCostTable { get; set; }
        public CarStatsTokenTable TierStatsTable { get; set; }

        public CarCustomizationCell CarCustomizationPreset { get; set; }
        public CarCustomization Customisation { get { return CarCustomizationPreset == null ? null : CarCustomizationPreset.Data; } }

        /// <summary>
        /// Starts from new CarStats() and folds in each car's GetMaxStats with CarStats.Max.
        /// Because the result is cached, cars added to the table after the first call are not
        /// counted.
        /// </summary>
        public static CarStats GetTotalMaxStats()
        {
            if (s_maxStats == null)
            {
                s_maxStats = new CarStats();
                Cars.Table.ForEach(c => s_maxStats.Max(c.GetMaxStats()));
            }

            return s_maxStats;
        }

        public CarStats GetMaxStats()
        {
            if (_maxStats == null)
            {
                // Tiers are passed to CalcStats as one below the tier count, so a RealMaxTier of 3
                // computes tier 2. The result is cached per car.
                _maxStats = CalcStats(MaxRank, RealMaxTier - 1);
            }
            return _maxStats;
        }

        /// <summary>
        /// Collects entries into a modifier that starts from CarStats(0), then applies it to the
        /// car's own stats. tierCostState is a bitmask that selects which entries of the next
        /// tier's cost subtable count as already paid.
        /// </summary>
        public CarStats CalcStats(int rank, int tier, int tierCostState = 0)
        {
            CarStats modifier = new CarStats(0);
            CarStats baseStats = new CarStats(this);

            // Walks from rank down to MinRank + 1 and adds each rank's subtable. With rank 5 and
            // MinRank 2, subtables 5, 4 and 3 are added. Any rank at or below MinRank adds
            // nothing.
            for (int i = rank; i > MinRank; --i)
                modifier.Add(RankUpCostTable?.GetSubTable(i));

            // Adds every tier-up entry whose Selector lies between MinTier and tier, both ends
            // included.
            if (TierUpCostTable != null)
                foreach (var e in TierUpCostTable.Where(e => e.Selector >= MinTier && e.Selector <= tier))
                    modifier.Add(e);

            // Partial progress toward tier + 1. Bit i of tierCostState adds entry i of that
            // subtable, so a state of 5 (binary 101) adds entries 0 and 2. Bits beyond the
            // subtable's count are ignored.
            var sub = TierUpCostTable?.GetSubTable(tier + 1);
            for (int i = 0, n = sub?.Count ?? 0; i < n; ++i)
                if ((tierCostState & (1 << i)) != 0)
                    modifier.Add(sub[i]);

            // Tier stat bonuses use the same inclusive Selector range as the tier-up costs above.
            if (TierStatsTable != null)
                foreach (var e in TierStatsTable.Where(e => e.Selector >= MinTier && e.Selector <= tier))
                    modifier.Add(e);

            CarStats finalStats = baseStats.Mul(modifier);
            return finalStats;
        }

        /// <summary>
        /// Works like GetTotalMaxStats, but func chooses each car's max tier. The result is rebuilt
        /// on every call and is not cached.
        /// </summary>
        public static CarStats DEBUG_GetTotalMaxStats(System.Func<Car, int> func)
        {
            CarStats maxStats = new CarStats();
            Cars.Table.ForEach(c => maxStats.Max(c.DEBUG_GetMaxStats(func(c))));
            return maxStats;
        }

        /// <summary>
        /// Per-car cache for GetMaxStats. It stays null until that method is first called.
        /// </summary>
        CarStats _maxStats = null;

        /// <summary>
        /// maxTier is treated as a tier count, matching GetMaxStats, so CalcStats receives maxTier
        /// - 1.
        /// </summary>
        public CarStats DEBUG_GetMaxStats(int maxTier) => CalcStats(MaxRank, maxTier - 1);
    }
}

namespace Game.Data.Cars.Cells
{
    public class CarCustomizationCell : Generic.Cells.GameDataCell<CarCustomization>
    {
        public CarCustomizationCell() { }

        public CarCustomizationCell(string id) : base(id) { }

        public CarCustomizationCell(CarCustomizationCell other) : base(other) { }

        /// <summary>
        /// Resolves the cell's string Value through CarCustomizations.Table. The other three cells
        /// below do the same against their own tables.
        /// </summary>
        protected override GameData<CarCustomization> GetGameData() => Value.ToCarCustomizationClassData();
    }

    public class CarMakeCell : Generic.Cells.GameDataCell<CarMake>
    {
        public CarMakeCell() { }

        public CarMakeCell(string id) : base(id) { }

        public CarMakeCell(CarMakeCell other) : base(other) { }

        protected override GameData<CarMake> GetGameData() => Value.ToCarMakeData();
    }

    public class CarClassCell : Generic.Cells.GameDataCell<CarClass>
    {
        public CarClassCell() { }

        public CarClassCell(string id) : base(id) { }

        public CarClassCell(CarClassCell other) : base(other) { }

        protected override GameData<CarClass> GetGameData() => Value.ToCarClassData();
    }

    public class CarCell : Generic.Cells.GameDataCell<Car>
    {
        public CarCell() { }

        public CarCell(string id) : base(id) { }

        public CarCell(CarCell other) : base(other) { }

        protected override GameData<Car> GetGameData() => Value.ToCarData();
    }
}

namespace Game.Data.Cars.Extensions
{
    public static class CarCustomizationClassExtensions
    {
        public static GameData<CarCustomization> ToCarCustomizationClassData(this string self) => CarCustomizations.Table.GetByKey(self);

        /// <summary>
        /// Gives null when the id has no row.
        /// </summary>
        public static CarCustomization ToCarCustomisation(this string self) => self.ToCarCustomizationClassData()?.Data;
    }

    public static class CarExtensions
    {
        /// <summary>
        /// Each field is the stat divided by the matching max stat, floored at float.Epsilon to
        /// avoid dividing by zero, then multiplied by its rating multiplier. For example,
        /// Acceleration 40 against a max of 80 with multiplier 100 gives 50. A null self gives
        /// null, and a null maxStats falls back to the total max over all cars.
        /// </summary>
        public static ICarStats ToPowerRatingStats(this ICarStats self, ICarStats maxStats = null)
        {
            if (self != null)
            {
                CarStats r = CarStatsMeta.RatingMultipliers;

                maxStats = maxStats ?? Car.GetTotalMaxStats();

                return new CarPowerRatings
                {
                    Acceleration = self.Acceleration / Math.Max(maxStats.Acceleration, float.Epsilon) * r.Acceleration,
                    Braking = self.Braking / Math.Max(maxStats.Braking, float.Epsilon) * r.Braking,
                    TopSpeed = self.TopSpeed / Math.Max(maxStats.TopSpeed, float.Epsilon) * r.TopSpeed,
                    Grip = self.Grip / Math.Max(maxStats.Grip, float.Epsilon) * r.Grip,
                    MaxForceDrift = self.MaxForceDrift / Math.Max(maxStats.MaxForceDrift, float.Epsilon) * r.MaxForceDrift,
                };
            }
            return null;
        }


        public static float ToPowerRating(this ICarStats self, ICarStats maxStats = null)
        {
            // A value that is already CarPowerRatings is used as is, and maxStats is ignored in
            // that case.
            if (!(self is CarPowerRatings))
                self = self.ToPowerRatingStats(maxStats);

            CarStats ratios = CarStatsMeta.RatingRatios;

            float res = 0f;
            res += self.Acceleration * ratios.Acceleration;
            res += self.Braking * ratios.Braking;
            res += self.TopSpeed * ratios.TopSpeed;
            res += self.Grip * ratios.Grip;
            res += self.MaxForceDrift * ratios.MaxForceDrift;

            // Subtracts PRMinus taken from the RacingGlobalVariables row whose Id is "Default".
            // For example, ratings of 50, 40, 60, 30 and 20 with every ratio at 0.2 give 40 before
            // this subtraction.
            return res - RacingGlobalVariables.Table.Where(v => v.Id == "Default").FirstOrDefault().PRMinus;
        }

        public static CarStats ScaleStatsToPPValue(this ICarStats self, float pp)
        {
            if (self != null)
            {
                ICarStats maxStats = Car.GetTotalMaxStats();
                float finalPp = self.ToPowerRating(maxStats);
                // Every stat is multiplied by the same ratio of the target pp to the current
                // rating. A current rating of 40 and a target of 60 scale each stat by 1.5.
                float ratio = pp / finalPp;
                return new CarStats
                {
                    Acceleration = ratio * self.Acceleration,
                    Braking = ratio * self.Braking,
                    TopSpeed = ratio * self.TopSpeed,
                    Grip = ratio * self.Grip,
                    MaxForceDrift = ratio * self.MaxForceDrift
                };
            }
            return null;
        }

        /// <summary>
        /// Looks the id up in Cars.Table by key. ToCar below unwraps the row, or gives null when
        /// there is none.
        /// </summary>
        public static GameData<Car> ToCarData(this string self) => Cars.Table.GetByKey(self);

        public static Car ToCar(this string self) => self.ToCarData()?.Data;
    }

    public static class CarMakeExtensions
    {
        public static GameData<CarMake> ToCarMakeData(this string self) => CarMakes.Table.GetByKey(self);

        public static CarMake ToCarMake(this string self) => self.ToCarMakeData()?.Data;
    }

    public static class CarClassExtensions
    {
        public static GameData<CarClass> ToCarClassData(this string self) => CarClasses.Table.GetByKey(self);

        public static CarClass ToCarClass(this string self) => self.ToCarClassData()?.Data;
    }
}
