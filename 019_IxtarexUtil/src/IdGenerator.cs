/*
 * Assigns each distinct object a stable int id starting at 1, matching objects by reference
 * through weak references so that tracking an object does not keep it alive.
 */
using System.Linq;

namespace Ixtarex.Util
{
    public class IdGenerator
    {
        int currentId = 0;

        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.WeakReference, int>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.WeakReference, int>>();

        public int GetId(object obj)
        {
            if (obj == null)
                throw new System.InvalidOperationException("IdGenerator does not accept null references");

            // Linear search; entries whose objects were collected have a null Target and never
            // match.
            var weakRef = list.FirstOrDefault((x) => x.Key?.Target == obj);

            if (weakRef.Key != null)
                return weakRef.Value;

            var id = ++currentId;
            list.Add(new System.Collections.Generic.KeyValuePair<System.WeakReference, int>(new System.WeakReference(obj), id));
            return id;
        }

        public void Cleanup()
        {
            // Drops entries whose objects are gone; ids are never reused, since currentId keeps
            // counting.
            list.RemoveAll((x) => !x.Key.IsAlive);
        }
    }
}
