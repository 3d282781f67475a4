/*
 * Variadic shorthands for LINQ Min and Max over the arguments.
 */
using System.Linq;

namespace Game.Utils
{
    public static class MathUtils
    {
        public static T Min<T>(params T[] args) => args.Min();
        public static T Max<T>(params T[] args) => args.Max();
    }
}
