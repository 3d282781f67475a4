using System.Collections.Generic;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Extends the standard generic hash set with ISet methods that take plain objects and cast
    /// them to T.
    /// </summary>
    public class HashSet<T> : global::System.Collections.Generic.HashSet<T>, ISet
    {
        public HashSet() { }
        public HashSet(IEqualityComparer<T> comparer) : base(comparer) { }
        public HashSet(IEnumerable<T> collection) : base(collection) { }
        public HashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer) : base(collection, comparer) { }

        public bool RemoveItem(object item)
        {
            // Casts to T, so an object of another type throws before the set is touched.
            return base.Remove((T)item);
        }

        public bool AddItem(object item)
        {
            return base.Add((T)item);
        }
    }
}
