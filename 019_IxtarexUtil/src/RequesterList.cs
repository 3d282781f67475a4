using System.Collections.Generic;

namespace Ixtarex.Util
{
    /// <summary>
    /// List that keeps track of requesting objects until each of them has returned.
    /// </summary>
    public class RequesterList<T>
    {
        public int Count
        {
            get { return hashSet.Count; }
        }

        public bool IsEmpty
        {
            get { return hashSet.Count == 0; }
        }

        public bool HasRequesters
        {
            get { return hashSet.Count > 0; }
        }

        public bool Contains(T item)
        {
            return hashSet.Contains(item);
        }

        /// <summary>
        /// A repeated request is stored once, so a single Return releases it.
        /// </summary>
        public void Request(T requester)
        {
            hashSet.Add(requester);
        }

        /// <summary>
        /// Returning a requester that is not held does nothing.
        /// </summary>
        public void Return(T requester)
        {
            hashSet.Remove(requester);
        }

        /// <summary>
        /// A HashSet stores items with EqualityComparer&lt;T&gt;.Default, so T needs no default ordering.
        /// Equality here comes from Equals and GetHashCode.
        /// </summary>
        private HashSet<T> hashSet = new HashSet<T>();
    }


}
