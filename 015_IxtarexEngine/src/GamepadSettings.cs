/*
 * Holds the per-stick tuning that Gamepad.FilterStick reads: dead zone, the raw value treated as
 * full deflection, axis inversion and a response curve, plus a Sensitivity value.
 */
using Ixtarex.Collections;

namespace Ixtarex.Engine
{
    public class GamepadSettings
    {
        public GamepadSettings()
        {
            // An identity line from (0,0) to (1,1), so the filtered output equals the normalised
            // input until replaced.
            LeftStickResponse = new Curve();
            LeftStickResponse.Add(new Vector2(0, 0), CurveInterpolation.Linear);
            LeftStickResponse.Add(new Vector2(1, 1), CurveInterpolation.Linear);

            RightStickResponse = new Curve();
            RightStickResponse.Add(new Vector2(0, 0), CurveInterpolation.Linear);
            RightStickResponse.Add(new Vector2(1, 1), CurveInterpolation.Linear);
        }
        public float Sensitivity { get; set; } = 1;

        /// <summary>
        /// With the defaults 0.3 and 0.85, raw magnitudes up to 0.3 filter to 0 and those of 0.85
        /// or more filter to 1.
        /// </summary>
        public float LeftStickDeadZone { get; set; } = 0.3f;

        public float LeftStickMaxRawValue { get; set; } = 0.85f;

        public Curve LeftStickResponse { get; set; }

        public bool LeftStickInvertX { get; set; }

        public bool LeftStickInvertY { get; set; }

        public float RightStickDeadZone { get; set; } = 0.3f;
        
        /// <summary>
        /// Must differ from the dead zone, since FilterStick divides by their difference.
        /// </summary>
        public float RightStickMaxRawValue { get; set; } = 0.85f;

        public Curve RightStickResponse { get; set; }

        public bool RightStickInvertX { get; set; }

        public bool RightStickInvertY { get; set; }

    }
}
