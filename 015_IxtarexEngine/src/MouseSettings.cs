namespace Ixtarex.Engine
{
    /// <summary>
    /// Settings to customize how the mouse works.
    /// </summary>
    public class MouseSettings
    {
        /// <summary>
        /// Invert the X-Axis.
        /// </summary>
        public bool InvertX { get; set; }

        /// <summary>
        /// Invert the Y-Axis.
        /// </summary>
        public bool InvertY { get; set; }

        /// <summary>
        /// The strength of the acceleration curve.
        /// </summary>
        public float AccelerationAmount { get; set; }

        /// <summary>
        /// Acceleration curve.
        /// </summary>
        /// <remarks>
        /// Note: a fast acceleration starts immediately at the begining, while a late acceleration
        /// starts at the end.
        /// - x axis: input value.
        /// - y axis: mouse acceleration.
        /// </remarks>
        /// <example> <img src="graph://engine/input/curveLateAcceleration"/> </example>
        public Curve AccelerationCurve { get; set; }

        /// <summary>
        /// The smoothing time.
        /// </summary>
        public float SmoothingAmount { get; set; }

        /// <summary>
        /// The mouse sensitivity.
        /// </summary>
        public float Sensitivity { get; set; } = 0.5f;

        /// <summary>
        /// The maximum smoothing time, used when <see cref="SmoothingAmount"/> = 1.
        /// </summary>
        public Time MaxSmoothingTime { get; set; } = Time.FromSeconds(0.06f);

        /// <summary>
        /// The smoothing time actual value.
        /// </summary>
        public Time SmoothingTime { get { return GameMath.Clamp01(SmoothingAmount) * MaxSmoothingTime; } }

        /// <summary>
        /// The default curve runs from (0,0) to (1,1) and stays below the diagonal, so speeds
        /// between 0 and 1 get a factor below 1. For example, at 0.2 the output is 0.04, a factor
        /// of 0.2.
        /// </summary>
        public MouseSettings()
        {
            AccelerationCurve = new Curve();
            AccelerationCurve.Add(new Vector2(0, 0), CurveInterpolation.Linear);
            // Speeds above the last key at x=1 depend on how Curve evaluates beyond its range.
            AccelerationCurve.Add(new Vector2(0.2f, 0.04f), CurveInterpolation.Cubic);
            AccelerationCurve.Add(new Vector2(0.5f, 0.19f), CurveInterpolation.Cubic);
            AccelerationCurve.Add(new Vector2(0.79f, 0.57f), CurveInterpolation.Cubic);
            AccelerationCurve.Add(new Vector2(1, 1), CurveInterpolation.Linear);
        }
    }
}
