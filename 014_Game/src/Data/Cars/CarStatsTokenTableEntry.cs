/*
 * A selector token table entry that also carries the five ICarStats values, so it can be passed
 * straight to CarStats operations.
 */
namespace Game.Data.Cars
{
    public class CarStatsTokenTableEntry : SelectorTokenTableEntry, ICarStats
    {
        #region Properties

        public float Acceleration { get; set; }

        public float Braking { get; set; }

        public float TopSpeed { get; set; }

        public float Grip { get; set; }

        public float MaxForceDrift { get; set; }

        #endregion

        #region Constructors

        public CarStatsTokenTableEntry() { }

        #endregion
    }
}
