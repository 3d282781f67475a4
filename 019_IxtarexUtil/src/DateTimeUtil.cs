using System;
using System.Globalization;

namespace Ixtarex.Util
{
    public static class DateTimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// ISO 8601 text that keeps the kind: "Z" for UTC, the offset for local time.
        /// </summary>
        public static string ToISO8601(this DateTime date)
        {
            return date.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads ISO 8601 text; a date with "Z" comes back as UTC. Text that is not a date throws
        /// FormatException.
        /// </summary>
        public static DateTime FromISO8601(this string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToEpoch(this DateTime date)
        {
            return (long)(date.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static DateTime FromEpoch(long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }
    }
}
