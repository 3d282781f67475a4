using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Lets an optional collection, such as a template array that was not saved, be iterated
        /// as empty.
        /// </summary>
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
