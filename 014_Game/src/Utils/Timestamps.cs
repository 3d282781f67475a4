/*
 * Keeps a series of times in a linked list, serialized through the _Times list property, with
 * trimming from either end and ordered insertion.
 */
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
    [System.Serializable]
    public class Timestamps : IEnumerable<DateTime>
    {
        [Serialize]
        List<DateTime> _Times
        {
            get => _times.ToList();
            set => _times = new LinkedList<DateTime>(value);
        }

        public int Count => _times.Count;

        LinkedList<DateTime> _times = new LinkedList<DateTime>();

        public Timestamps() { }
        public Timestamps(IEnumerable<DateTime> collection)
        {
            _times = new LinkedList<DateTime>(collection);
        }
        public void TrimEarlier(DateTime cutoff)
        {

            // Stops at the first time at or after cutoff, so it removes everything before cutoff
            // only when the list is in ascending order.
            while (_times.Count > 0)
            {
                if (_times.First.Value >= cutoff)
                    break;

                _times.RemoveFirst();
            }
        }

        public void TrimLater(DateTime cutoff)
        {

            while (_times.Count > 0)
            {
                if (_times.Last.Value <= cutoff)
                    break;

                _times.RemoveLast();
            }
        }

        public void Add(DateTime dt)
        {
            // Appends without checking order, unlike Insert.
            _times.AddLast(dt);
        }

        public void Insert(DateTime dt)
        {
            var node = _times.First;

            // An empty list, or a time not earlier than the last, goes straight to the end without
            // walking the list.
            if (node == null || dt >= _times.Last.Value)
            {
                _times.AddLast(dt);
            }
            else
            {
                while (node != null)
                {
                    // Places dt before the first strictly later time, so equal times keep
                    // insertion order: inserting 3 into 1, 3, 5 gives 1, 3, 3, 5, with the new 3
                    // in third place.
                    if (dt < node.Value)
                    {
                        _times.AddBefore(node, dt);
                        break;
                    }

                    node = node.Next;
                }
            }
        }

        public IEnumerator<DateTime> GetEnumerator() => _times.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _times.GetEnumerator();
    }
}
