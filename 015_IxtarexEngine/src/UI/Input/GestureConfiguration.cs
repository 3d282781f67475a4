/*
 * Holds the thresholds that decide whether a touch counts as a tap, double tap, hold or swipe,
 * grouped per gesture, plus one shared default instance built by the static constructor. The
 * parameterless constructor copies the four groups from whichever instance is the default at that
 * moment. Calling SetDefaultConfiguration, or changing the instance returned by
 * GetDefaultConfiguration, therefore affects only configurations created afterwards.
 */
namespace Ixtarex.Engine.UI.Input
{
    public struct HoldConfiguration
    {
        /// <summary>
        /// Duration Min (in millisec) 
        /// </summary>
        public float DurationMin { get; set; }

        /// <summary>
        /// Displacement Max (in pixel)
        /// </summary>
        public float DisplacementMax { get; set; }
    }

    public class GestureConfiguration
    {
        static GestureConfiguration  defaultConfiguration;

        /// <summary>
        /// Reads the static default at construction time, so if SetDefaultConfiguration was given
        /// null, this constructor throws a NullReferenceException.
        /// </summary>
        public GestureConfiguration() : this(defaultConfiguration.Tap, defaultConfiguration.DoubleTap, defaultConfiguration.Hold, defaultConfiguration.Swipe) { }

        public SwipeConfiguration Swipe { get; set; }
        public TapConfiguration Tap { get; set; }
        public DoubleTapConfiguration DoubleTap { get; set; }
        public HoldConfiguration Hold { get; set; }
        public GestureConfiguration(TapConfiguration tapConfig, DoubleTapConfiguration doubleTapConfig, HoldConfiguration holdConfig, SwipeConfiguration swipeConfig)
        {
            Tap = tapConfig;
            DoubleTap = doubleTapConfig;
            Hold = holdConfig;
            Swipe = swipeConfig;
        }

        /// <summary>
        /// Runs once before the type is first used, so a default exists from the start. A hold
        /// needs at least 1000 ms with at most 10 px of movement. A swipe DisplacementMax of
        /// float.MaxValue sets no upper limit on swipe distance.
        /// </summary>
        static GestureConfiguration()
        {
            TapConfiguration tap = new TapConfiguration();
            tap.DurationMax = 200;
            tap.DisplacementMax = 10;

            DoubleTapConfiguration doubleTap = new DoubleTapConfiguration();
            doubleTap.DurationMax = 360;
            doubleTap.DisplacementMax = 20;

            HoldConfiguration hold = new HoldConfiguration();
            hold.DurationMin = 1000;
            hold.DisplacementMax = 10;

            SwipeConfiguration swipe = new SwipeConfiguration();
            swipe.DisplacementMin = 40;
            swipe.DisplacementMax = float.MaxValue;
            swipe.DurationMin = 0;
            swipe.DurationMax = 300;
            swipe.AngleRange = 45;

            defaultConfiguration = new GestureConfiguration(tap, doubleTap, hold, swipe);
        }

        /// <summary>
        /// Returns the shared instance itself, so changing its properties changes the default for
        /// every later parameterless construction.
        /// </summary>
        public static GestureConfiguration GetDefaultConfiguration()
        {
            return defaultConfiguration;
        }

        public static void SetDefaultConfiguration(GestureConfiguration config)
        {
            defaultConfiguration = config;
        }



    }

    class GlobalConfiguration
    {
        internal static float referenceUpdateInterval = 33.333332f;

        internal static float minimumDisplacement = 0.2f;
    }
}
