/*
 * Mirrors a list of slim snapshots by position. Item i is updated from snapshot i, and the list is
 * grown through the creation callback or trimmed from the end to match the snapshot count. Trimmed
 * items are reported through OnItemRemoved. ToSlim and ToSmartSlim build snapshots in the other
 * direction, ToSmartSlim as a sparse index map plus a size. SyncListInfo is that sparse form and
 * is marked Serializable.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Game.Utils
{
  public interface ISyncListItem<T>
  {
    T ToSlim();
    void FromSlim(T item);
  }
  [Serializable]
  public class SyncListInfo<SlimItemType>
  {
    /// <summary>
    /// Length of the full snapshot list, including indexes whose snapshot was null and therefore is
    /// absent from dict.
    /// </summary>
    public int size = 0;
    public Dictionary<int, SlimItemType> dict = new Dictionary<int, SlimItemType>();
  }
  public class SyncList<ItemType, SlimItemType> : IList<ItemType> where ItemType: ISyncListItem<SlimItemType>
  {
    private List<ItemType> _internalList = new List<ItemType>();

    public delegate ItemType ItemCreationCallback();

    private ItemCreationCallback _createCallback;


    public delegate void ItemHandler(ItemType item);
    public event ItemHandler OnItemRemoved;

    public SyncList(ItemCreationCallback callback)
    {
      _createCallback = callback;
    }

    public List<SlimItemType> ToSlim()
    {
      return _internalList.Select(i => i.ToSlim()).ToList();
    }

    public void FromSlim(IList<SlimItemType> newList)
    {
      if (newList != null)
      {
        Resize(newList.Count);
        // The loop is bounded by the list's own count, because Resize may add fewer items than
        // requested when the callback is missing or returns null.
        for (int i = 0, sz = _internalList.Count; i < sz; ++i)
        {
          _internalList[i].FromSlim(newList[i]);
        }
      }
      else
      {
        Resize(0);
      }
    }





    public SyncListInfo<SlimItemType> ToSmartSlim()
    {
      SyncListInfo<SlimItemType> info = new SyncListInfo<SlimItemType>();
      List<SlimItemType> allSlims = ToSlim();
      // Example: snapshots [a, null, c] give size 3 and dict {0: a, 2: c}.
      info.size = allSlims.Count;
      for (int i = 0, sz = allSlims.Count; i < sz; ++i)
      {
        if (allSlims[i] != null)
        {
          info.dict[i] = allSlims[i];
        }
      }

      return info;
    }

    public void FromSmartSlim(SyncListInfo<SlimItemType> newList)
    {
      if (newList != null)
      {
        Resize(newList.size);
        for (int i = 0, sz = _internalList.Count; i < sz; ++i)
        {
          SlimItemType slimItem = default(SlimItemType);
          // An index missing from dict leaves slimItem at its default, so each item still gets a
          // FromSlim call, with null for reference types.
          newList.dict.TryGetValue(i, out slimItem);
          _internalList[i].FromSlim(slimItem);
        }
      }
      else
      {
        Resize(0);
      }
    }

    public void Resize(int newSize)
    {
      // Items come off the end one at a time, and each is reported before it is removed.
      while (_internalList.Count > newSize)
      {
        int lastIndex = _internalList.Count - 1;
        OnItemRemoved?.Invoke(_internalList[lastIndex]);
        _internalList.RemoveAt(lastIndex);
      }

      // Raising the capacity first avoids repeated reallocation while AddOne appends; the capacity
      // never shrinks here.
      _internalList.Capacity = Math.Max(_internalList.Capacity, newSize);
      if (_createCallback != null)
      {
        for (int i = _internalList.Count, sz = newSize; i < sz; ++i)
        {
          AddOne();
        }
      }
    }

    public ItemType AddOne()
    {
      if (_createCallback != null)
      {
        var ret = _createCallback();
        // A null result is not added, so the list stays one shorter and the caller receives
        // default.
        if (ret != null)
        {
          _internalList.Add(ret);
          return ret;
        }
      }

      return default(ItemType);
    }
    public void Clear(bool callRemovalCallback)
    {
      // Handlers see every item before the list is emptied; when the flag is false or no handler
      // is attached, it simply clears.
      if (callRemovalCallback && OnItemRemoved != null)
      {
        for (int i = 0, sz = _internalList.Count; i < sz; ++i)
          OnItemRemoved(_internalList[i]);
      }
      Clear();
    }

    public void RemoteAt(int index, bool callRemovalCallback)
    {
      if (callRemovalCallback)
        OnItemRemoved?.Invoke(_internalList[index]);
      RemoveAt(index);
    }

    public void RemoveAll(bool callRemovalCallback, Predicate<ItemType> pred)
    {
      if (pred != null)
      {
        for (int i = 0; i < _internalList.Count; i++)
        {
          if (pred(_internalList[i]))
          {
            RemoteAt(i, callRemovalCallback);
            // Stepping back re-examines the element that moved into slot i after the removal, so
            // adjacent matches are not skipped.
            i--;
          }
        }
      }
    }



    #region IList

    public int Count => _internalList.Count;

    public bool IsReadOnly => ((ICollection<ItemType>)_internalList).IsReadOnly;

    public ItemType this[int index]
    {
      get => _internalList[index];
      set => _internalList[index] = value; 
    }

    public int IndexOf(ItemType item) => _internalList.IndexOf(item);

    /// <summary>
    /// Insert, Add, RemoveAt and the parameterless Clear act on the inner list directly and never
    /// raise OnItemRemoved.
    /// </summary>
    public void Insert(int index, ItemType item) => _internalList.Insert(index, item);

    public void RemoveAt(int index) => _internalList.RemoveAt(index);

    public void Add(ItemType item)
    {
      _internalList.Add(item);
    }

    public void Clear() => _internalList.Clear();

    public bool Contains(ItemType item) => _internalList.Contains(item);

    public void CopyTo(ItemType[] array, int arrayIndex) => _internalList.CopyTo(array, arrayIndex);

    public bool Remove(ItemType item) => _internalList.Remove(item);

    public IEnumerator<ItemType> GetEnumerator() => _internalList.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _internalList.GetEnumerator();

    #endregion

  }
}
