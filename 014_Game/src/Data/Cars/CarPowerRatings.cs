/*
 * A mutable set of the five car stat values. Add sums another ICarStats into this object field by
 * field and returns this same object, so calls can be chained.
 */
namespace Game.Data.Cars
{
    public class CarPowerRatings : ICarStats
    {
        #region Properties

        public float Acceleration { get; set; }

        public float Braking { get; set; }

        public float TopSpeed { get; set; }

        public float Grip { get; set; }

        public float MaxForceDrift { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Changes this instance in place. No new object is made.
        /// </summary>
        public CarPowerRatings Add(ICarStats other)
        {
            Acceleration += other.Acceleration;
            Braking += other.Braking;
            TopSpeed += other.TopSpeed;
            Grip += other.Grip;
            MaxForceDrift += other.MaxForceDrift;

            return this;
        }

        #endregion
    }
}
