/*
 * A serializable record of five car stats with in-place arithmetic. Add sums values, Mul scales
 * each value by one plus the other's value, and Max keeps the larger value per field. Every
 * operation changes this instance and returns it, so chains build up on one object. To work from a
 * base value, copy it first through a copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils.Extensions;
using Game.Data.Generic;

namespace Game.Data.Cars
{
    [Serializable]
    public class CarStats : BaseData, ICarStats
    {
        /// <summary>
        /// These are shared single instances with settable properties. Calling Add, Mul or Max on
        /// Zero or One changes them for every user.
        /// </summary>
        public static readonly CarStats Zero = new CarStats();
        public static readonly CarStats One = new CarStats(1);

        [Ixtarex.Util.Serialize]
        public float Acceleration { get; set; } = 0;

        [Ixtarex.Util.Serialize]
        public float Braking { get; set; } = 0;

        [Ixtarex.Util.Serialize]
        public float TopSpeed { get; set; } = 0;

        [Ixtarex.Util.Serialize]
        public float Grip { get; set; } = 0;

        [Ixtarex.Util.Serialize]
        public float MaxForceDrift { get; set; } = 0;

        /// <summary>
        /// Sets all five stats to the same value. One uses 1.
        /// </summary>
        public CarStats(float defaultValue)
        {
            Acceleration = Braking = TopSpeed = Grip = MaxForceDrift = defaultValue;
        }

        public CarStats() : base() { }

        public CarStats(CarStats other)
        {
            GameExt.CopyInstance(typeof(CarStats), other, this, false);
        }

        /// <summary>
        /// Copies the five values field by field from any ICarStats source, such as a token table
        /// entry.
        /// </summary>
        public CarStats(ICarStats other)
        {
            Acceleration = other.Acceleration;
            Braking = other.Braking;
            TopSpeed = other.TopSpeed;
            Grip = other.Grip;
            MaxForceDrift = other.MaxForceDrift;
        }

        public CarStats Add(ICarStats other)
        {
            Acceleration += other.Acceleration;
            Braking += other.Braking;
            TopSpeed += other.TopSpeed;
            Grip += other.Grip;
            MaxForceDrift += other.MaxForceDrift;

            return this;
        }

        public CarStats Add(IEnumerable<ICarStats> others)
        {
            // A null collection leaves the stats unchanged. Otherwise each element is added in
            // order.
            others?.ForEach(s => Add(s));
            return this;
        }

        public CarStats Mul(ICarStats other)
        {
            // Each other value is a relative change. For example Acceleration 10 with other 0.2
            // gives 12, other 0 leaves it at 10, and other -1 gives 0.
            Acceleration *= (1 + other.Acceleration);
            Braking *= (1 + other.Braking);
            TopSpeed *= (1 + other.TopSpeed);
            Grip *= (1 + other.Grip);
            MaxForceDrift *= (1 + other.MaxForceDrift);

            return this;
        }

        public CarStats Mul(IEnumerable<ICarStats> others)
        {
            others?.ForEach(s => Mul(s));
            return this;
        }

        public CarStats Max(ICarStats other)
        {
            // Keeps the larger value in each field on its own, so the result may mix fields from
            // both sources.
            Acceleration = Math.Max(Acceleration, other.Acceleration);
            Braking = Math.Max(Braking, other.Braking);
            TopSpeed = Math.Max(TopSpeed, other.TopSpeed);
            Grip = Math.Max(Grip, other.Grip);
            MaxForceDrift = Math.Max(MaxForceDrift, other.MaxForceDrift);

            return this;
        }

        public CarStats Max(IEnumerable<ICarStats> others)
        {
            others?.ForEach(s => Max(s));
            return this;
        }

        public override string ToString()
        {
            // MFG is the label used for MaxForceDrift.
            return String.Format("CarStats:A={0}|B={1}|T={2}|G={3}|MFG={4}", Acceleration, Braking, TopSpeed, Grip, MaxForceDrift);
        }
    }

}
