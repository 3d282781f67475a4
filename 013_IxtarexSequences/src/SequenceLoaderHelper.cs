/*
 * Parses numbers with the invariant culture, returning the supplied default when the text is not a
 * valid number.
 */
namespace Ixtarex.Sequences
{
    using System.Globalization;

    public static class SequenceLoaderHelper
    {
        /// <summary>
        /// "1.5" gives 1.5, while "1,5" or null gives the default.
        /// </summary>
        public static float ParseFloat(string str, float defaultValue)
        {
            float val;
            if (!float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                return defaultValue;
            }
            return val;
        }

        /// <summary>
        /// The parsed int is returned widened to float.
        /// </summary>
        public static float ParseInt(string str, int defaultValue)
        {
            int val;
            return int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out val) ? val : defaultValue;
        }
    }
}
