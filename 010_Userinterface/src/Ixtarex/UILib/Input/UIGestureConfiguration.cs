/*
 * Groups tap, double-tap, hold and swipe settings into one object and keeps a process-wide
 * default. The static constructor builds that default before any instance is used. The
 * parameterless constructor reads the default's four settings at call time, so
 * SetDefaultConfiguration or edits to the default change what later instances start with.
 */
namespace Ixtarex.UILib.Input
{
    public class UIGestureConfiguration
    {
        #region private members
        private static UIGestureConfiguration defaultConfiguration;
        #endregion

        #region properties
        public SwipeConfiguration Swipe { get; set; }
        public TapConfiguration Tap { get; set; }
        public DoubleTapConfiguration DoubleTap { get; set; }
        public HoldConfiguration Hold { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// If SetDefaultConfiguration was given null, this constructor throws a
        /// NullReferenceException.
        /// </summary>
        public UIGestureConfiguration() : this(defaultConfiguration.Tap, defaultConfiguration.DoubleTap, defaultConfiguration.Hold, defaultConfiguration.Swipe) { }

        public UIGestureConfiguration(TapConfiguration tapConfig, DoubleTapConfiguration doubleTapConfig, HoldConfiguration holdConfig, SwipeConfiguration swipeConfig)
        {
            Tap = tapConfig;
            DoubleTap = doubleTapConfig;
            Hold = holdConfig;
            Swipe = swipeConfig;
        }
		#endregion
        #region static members
        /// <summary>
        /// Returns the shared instance itself, so changing its properties changes the defaults for
        /// later parameterless constructions.
        /// </summary>
        public static UIGestureConfiguration GetDefaultConfiguration()
        {
            return defaultConfiguration;
        }

        public static void SetDefaultConfiguration(UIGestureConfiguration config)
        {
            defaultConfiguration = config;
        }

        static UIGestureConfiguration()
        {
            TapConfiguration t = new TapConfiguration { DurationMax = 200, DisplacementMax = 10 };
            DoubleTapConfiguration dt = new DoubleTapConfiguration { DurationMax = 360, DisplacementMax = 20 };
            // Per the HoldConfiguration comments, durations are in milliseconds and displacements
            // in pixels.
            HoldConfiguration h = new HoldConfiguration { DurationMin = 1000, DisplacementMax = 10 };

            defaultConfiguration = new UIGestureConfiguration(t, dt, h,
                new SwipeConfiguration() { DisplacementMin = 40, DisplacementMax = float.MaxValue, DurationMin = 0, DurationMax = 300, AngleRange = 45 });
        }
        #endregion

    }
}
