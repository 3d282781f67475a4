using System;

namespace Ixtarex.Engine
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Adds a TimeSpan to a DateTime and clamps the result to the MaxValue or MinValue if the TimeSpan addition is out of bounds.
        /// </summary>
        /// <param name="date">Date value</param>
        /// <param name="offset">TimeSpan to add</param>
        /// <returns>Safe DateTime value</returns>
        public static DateTime SafeAddTimeSpan(this DateTime date, TimeSpan offset = new TimeSpan())
        {
            // The limits are checked before adding, because DateTime addition throws when it goes
            // out of range. Reaching the bound exactly also returns the bound.
            if (offset<TimeSpan.Zero && date - DateTime.MinValue <= offset.Duration())
            {
                return DateTime.MinValue;
            }
            if (offset>TimeSpan.Zero && DateTime.MaxValue-date <= offset)
            {
                return DateTime.MaxValue;
            }
            
            return (date + offset);
        }
    }
}
