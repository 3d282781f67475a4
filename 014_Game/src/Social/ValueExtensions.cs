using System.Collections.Generic;

namespace Game.Social
{
    public static class ValueExtensions
    {
        /// <summary>
        /// Writes the value into target and tells whether target changed.
        /// </summary>
        public static bool Set<T>(this T value, ref T target)
        {
            if (EqualityComparer<T>.Default.Equals(value, target))
                return false;
            target = value;
            return true;
        }
    }
}
