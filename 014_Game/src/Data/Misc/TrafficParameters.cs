/*
 * Traffic tuning values loaded as a data row, with helpers that map an input value linearly onto
 * the zoom or top speed bounds and set progressive speed to its fixed limits. Default holds the
 * built-in values used when no row exists.
 */
using System;
using Game.Data.Generic;
using Game.Data.Generic.Cells;

namespace Game.Data.Misc
{
    public class TrafficParameters : BaseData
    {
        // 1. Entry parameters:
        public bool NeedPower { get; set; }
        /// <summary>
        /// Defaults to int.MaxValue, leaving the count unbounded unless a row sets it.
        /// </summary>
        public int MaxVehicles { get; set; } = int.MaxValue;
        public int NumTilesPerVehicle { get; set; } = 1;

        // 2. Internal parameters:
        // 2.1. Vehicle speed scaling
        public float ZoomMinSpeed { get; set; } = 1.0f;
        public float ZoomMaxSpeed { get; set; } = 1.0f;
        public float MinTopSpeed { get; set; } = 1.0f;
        public float MaxTopSpeed { get; set; } = 1.0f;

        // 2.2. Progressive speed limiters
        public float ProgressiveMinSpeed { get; set; } = 0.5f;
        public float ProgressiveMaxSpeed { get; set; } = 1.0f;

        // 3. Tile stopping
        public TimeCell MinStopDelay { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);
        public TimeCell MaxStopDelay { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);


        #region Public API

        /// <summary>
        /// Maps value from [minValue, maxValue] onto [lowerBound, upperBound] and clamps; e.g. 5 in
        /// 0..10 onto 1..3 gives 0.5 * 2 + 1 = 2, and 20 clamps to 3. An empty input range returns
        /// upperBound, avoiding a division by zero.
        /// </summary>
        private float _ScaleTo(float value, float minValue, float maxValue, float lowerBound, float upperBound)
        {
            float originalRange = maxValue - minValue;
            float newRange = upperBound - lowerBound;

            if (originalRange == 0)
            {
                return upperBound;
            }
            else
            {
                float scaledValue = (value - minValue) / originalRange;
                return Math.Max(lowerBound, Math.Min(upperBound, scaledValue * newRange + lowerBound));
            }
        }
        
        public float CalcZoom(float value, float minValue, float maxValue) 
        {
            return _ScaleTo(value, minValue, maxValue, ZoomMinSpeed, ZoomMaxSpeed);
        }

        public float CalcTopSpeed(float value, float minValue, float maxValue) 
        {
            return _ScaleTo(value, minValue, maxValue, MinTopSpeed, MaxTopSpeed);
        }

        // ProgressiveSpeed
        public void IncProgressiveSpeed(ref float speed)
        {
            // Jumps straight to the limit instead of stepping, so after either call speed is
            // exactly ProgressiveMaxSpeed or ProgressiveMinSpeed.
            speed = ProgressiveMaxSpeed;
        }

        public void DecProgressiveSpeed(ref float speed)
        {
            speed = ProgressiveMinSpeed;
        }

        #endregion

        public static readonly TrafficParameters Default = new TrafficParameters(); 
    }
}
