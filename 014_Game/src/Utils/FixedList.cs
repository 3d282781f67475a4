/*
 * Keeps items at stable indexes. Removing an item leaves a null hole and records its index in
 * _freeIndexes, and Insert refills a hole before appending, so an index returned by Insert stays
 * valid until that slot is removed. Count is slots minus holes, while ContainerCount is the raw
 * slot count. Enumeration skips holes but still yields nulls that were stored through Insert or
 * the indexer.
 */
using System;
using System.Linq;
using System.Collections;
using System.Timers;
using System.Collections.Generic;

namespace Game.Utils
{
  public class FixedList<T> : IList<T> where T: class
  {
    private List<T> _container;
    private HashSet<int> _freeIndexes;

    public int ContainerCount => _container.Count;
    
    public FixedList() 
    {
      _container = new List<T>();
      _freeIndexes = new HashSet<int>();
    }

    public FixedList(int capacity) 
    {
      _container = new List<T>(capacity);
      _freeIndexes = new HashSet<int>();
    }

    public FixedList(IEnumerable<T> collection) 
    {
      _container = new List<T>(collection); 
      _freeIndexes = new HashSet<int>();
    }

    public int Insert(T item) 
    {
      if (_freeIndexes.Count > 0) 
      {
        // HashSet order is unspecified, so the reused index is whichever free one the set yields
        // first, not necessarily the lowest.
        var index = _freeIndexes.First();
        _container[index] = item;
        _freeIndexes.Remove(index);
        return index;
      } 
      else 
      {
        _container.Add(item);
        return _container.Count - 1;
      }
    }

    #region IList

    bool ICollection<T>.IsReadOnly => false;

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

      public int Count => _container.Count - _freeIndexes.Count;

    public bool Contains(T item) => IndexOf(item) != -1;

    public void Add(T item) => Insert(item);

    public void Insert(int index, T item) => throw new NotSupportedException();

    public int IndexOf(T item) 
    {
      if (item != null)
      {
        return _container.IndexOf(item);
      }
      else
      {
        // Holes are null too, so a null search must scan only slots that are not marked free.
        for (int i = 0, sz = _container.Count; i < sz; ++i)
        {
          if (_container[i] == null && !_freeIndexes.Contains(i))
            return i;
        }

        return -1;
      }
    }

    public bool Remove(T item) 
    {
      var index = IndexOf(item);
      
      if (index != -1) 
      {
        RemoveAt(index);
        return true;
      } 
      else 
        return false;
    }

    public void RemoveAt(int index) 
    {
      // Removing a slot that is already a hole changes nothing, because the set ignores a
      // duplicate index and Count stays the same.
      _container[index] = default(T);
      _freeIndexes.Add(index);
    }

    public void Clear() 
    {
      // Both slots and holes are dropped, so later inserts hand out indexes starting from 0 again.
      _container.Clear();
      _freeIndexes.Clear();
    }
        #endregion

        /// <summary>
        /// Writing through the indexer also reclaims the slot if it was a hole, which raises Count;
        /// the index must already exist in the container.
        /// </summary>
        public T this[int index] { get => _container[index]; set { _container[index] = value; _freeIndexes.Remove(index); } }


        public void CopyTo(T[] array, int arrayIndex)
    {
      // The copy goes through the enumerator, so holes are left out and the array receives the
      // remaining items packed together.
      var cpy = this.ToList();
      ((ICollection<T>)cpy).CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator()
    {
      var sz = _container.Count;
      for (int i = 0; i < sz; ++i)
      {
        if (_container[i] != null || !_freeIndexes.Contains(i))
          yield return _container[i];
      }
    }
  }
}
