/*
 * Exposes the Cars table and values derived from it, each computed on first use and then kept for
 * the rest of the run. These are the set of token ids linked to cars, the smallest and largest top
 * speed, and a synthetic car carrying the maximum of each stat. Each Car row resolves its token,
 * car class and colour table on demand from ids stored as text, giving null when an id is empty.
 * The synthetic car reads the MaxStats table when first requested.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class Cars
    {
        public static GameDataTableDict<string, Car> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, Car>("Cars")); }
        }

        private static GameDataTableDict<string, Car> _table = null;
        private static HashSet<string> _tokensIDLinked = null;

        private static Car _bestFakeCar;
        public static Car BestFakeCar
        {
            get
            {
                return _bestFakeCar
                    ?? (_bestFakeCar = _CreateBestFakeCar());
            }
        }

        /// <summary>
        /// Built once from the cars whose token id is not empty. Later changes to the table are not
        /// reflected.
        /// </summary>
        public static HashSet<string> TokensIDLinked
        {
            get
            {
                return _tokensIDLinked
                    ?? (_tokensIDLinked = new HashSet<string>(Table.Where(ca => ca.TokenID.Value.Length > 0).Select(ca => ca.TokenID.Value)));
            }
        }

        /// <summary>
        /// Searches MaxStats by Stat name for each of the four stats and falls back to 10 when a
        /// name has no row. Every other field keeps its default.
        /// </summary>
        static Car _CreateBestFakeCar()
        {
            Car car = new Car();

            MaxStat topSpeedMaxStat = MaxStats.Table.Where(m => m.Stat == "TopSpeed").FirstOrDefault();
            MaxStat accelerationMaxStat = MaxStats.Table.Where(m => m.Stat == "Acceleration").FirstOrDefault();
            MaxStat corneringMaxStat = MaxStats.Table.Where(m => m.Stat == "Cornering").FirstOrDefault();
            MaxStat gripMaxStat = MaxStats.Table.Where(m => m.Stat == "Grip").FirstOrDefault();

            car.TopSpeed = topSpeedMaxStat != null ? topSpeedMaxStat.MaximumStat : 10f;
            car.Acceleration = accelerationMaxStat != null ? accelerationMaxStat.MaximumStat : 10f;
            car.Cornering = corneringMaxStat != null ? corneringMaxStat.MaximumStat : 10f;
            car.Grip = gripMaxStat != null ? gripMaxStat.MaximumStat : 10f;

            return car;
        }
    }

    public class Car : BaseData, GenericElement<string>
    {
        /// <summary>
        /// This minimum and the maximum below are computed once over every car and then cached. An
        /// empty table makes Min and Max throw InvalidOperationException.
        /// </summary>
        static float? _minTopSpeed = null;
        public static float MinTopSpeed
        {
            get { return _minTopSpeed ?? (_minTopSpeed = Cars.Table.Min(c => c.TopSpeed)).Value; }
        }

        static float? _maxTopSpeed = null;
        public static float MaxTopSpeed
        {
            get { return _maxTopSpeed ?? (_maxTopSpeed = Cars.Table.Max(c => c.TopSpeed)).Value; }
        }

        public string Id
        {
            get { return CarID; }
        }
        /// <summary>
        /// Null when TokenID is null; otherwise whatever the cell resolves to.
        /// </summary>
        public Token Token
        {
            get { return TokenID == null ? null : TokenID.Data; }
        }
        /// <summary>
        /// Looks the class up by CarClassID on each read. An empty id, or a lookup that returns no
        /// entry, gives null.
        /// </summary>
        public CarClass CarClassRef
        {
            get
            {
                CarClass carClass = _carClass;

                if (carClass == null)
                {
                    if (CarClassID.Length <= 0)
                        carClass = null;
                    else
                        carClass = CarClasses.Table.GetByKey(CarClassID)?.Data;
                }

                return carClass;
            }
        }

        /// <summary>
        /// An empty ColorTableId gives null without asking CarColorsTables.
        /// </summary>
        public CarColorsTable ColorTable
        {
            get
            {
                return _carColors ?? (ColorTableId.Length > 0 ? CarColorsTables.GetCarColorTable(ColorTableId) : null);
            }
        }

        public string CarID { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string LongName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Desc { get; set; } = string.Empty;
        public float TopSpeed { get; set; } = 0;
        public float Acceleration { get; set; } = 0;
        public float Cornering { get; set; } = 0;
        public float Grip { get; set; } = 0;
        public string ImagePreviewPath { get; set; } = string.Empty;
        public string BlueprintImagePath { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty cell rather than null, so TokensIDLinked can read its Value without
        /// checking the cell.
        /// </summary>
        public Cells.TokenCell TokenID { get; set; } = new Cells.TokenCell();
        public string CarClassID { get; set; } = string.Empty;
        private CarClass _carClass = null;
        public string MenuColor { get; set; } = string.Empty;
        public bool VisibleInTraffic { get; set; } = false;
        public bool InTrafficEvenIfLocked { get; set; } = false;
        public string ColorTableId { get; set; } = string.Empty;
        private CarColorsTable _carColors = null;
        public string ModelPath { get; set; } = string.Empty;
        public string TrafficModelPath { get; set; } = string.Empty;
        public string AssemblyModelPath { get; set; } = string.Empty;
        public string BrandID { get; set; } = string.Empty;
        public int Year { get; set; } = 0;
    }
}
