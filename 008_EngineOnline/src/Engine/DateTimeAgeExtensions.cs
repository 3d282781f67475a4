using System;

namespace EngineOnline.Engine
{
    public static class DateTimeAgeExtensions
    {
        /// <summary>
        /// Age in years of someone born on this date, counted as the online layer counts it (whole
        /// days since the birthdate divided by 365); null when no birthdate is set.
        /// </summary>
        public static int? GetAge(this DateTime birthdate)
        {
            if (birthdate == default(DateTime))
                return null;
            return (DateTime.Now - birthdate).Days / 365;
        }
    }
}
