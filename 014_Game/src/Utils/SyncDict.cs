/*
 * Keeps a dictionary of full items in step with a list of slim snapshots that share the same key.
 * FromSlim updates items whose key appears in the list, builds new ones through the creation
 * callback, and deletes items whose key is missing, raising OnItemAdded and OnItemRemoved. ToSlim
 * builds the snapshot list in the other direction. The IDictionary members pass straight to the
 * inner dictionary and raise no events.
 */
using System;
using System.Linq;
using System.Collections;
using System.Timers;
using System.Collections.Generic;

namespace Game.Utils
{
  public interface ISyncDictItem<T, U> 
    where U: ISyncDictSlimItem<T>
  {
    T Key { get; }
    
    U ToSlim();
    void FromSlim(U item);
  }

  public interface ISyncDictSlimItem<T>
  {
    T Key { get; }
  }

  public class SyncDict<KeyType, ItemType, SlimItemType> : IDictionary<KeyType, ItemType> 
    where ItemType:  ISyncDictItem<KeyType, SlimItemType>
    where SlimItemType: ISyncDictSlimItem<KeyType>
  {
    private IDictionary<KeyType, ItemType> _internalDict = new Dictionary<KeyType, ItemType>();

    public delegate ItemType ItemCreationCallback(SlimItemType slimItem);

    private ItemCreationCallback _createCallback;


    public delegate void ItemHandler(ItemType item);
    public event ItemHandler OnItemAdded;
    public event ItemHandler OnItemRemoved;

    public SyncDict(ItemCreationCallback callback)
    {
      _createCallback = callback;
    }

    public List<SlimItemType> ToSlim()
    {
      // Snapshots whose Key is null are dropped; for value-type keys this check never drops
      // anything.
      return _internalDict.Values.Select(i => i.ToSlim()).Where(i => i.Key != null).ToList();
    }

    public void FromSlim(IList<SlimItemType> newList)
    {
      // Every key present before the call starts as a deletion candidate and is struck off when
      // the new list contains it. Example: existing keys {1, 2} and new keys [2, 3] update 2,
      // create 3 and remove 1.
      var oldToDelete = new HashSet<KeyType>(_internalDict.Keys);

      for (int i = 0, sz = newList.Count; i < sz; ++i)
      {
        var newItem = newList[i];
        if (_internalDict.TryGetValue(newItem.Key, out var item))
        {
          item.FromSlim(newItem);
          oldToDelete.Remove(item.Key);
        }
        else if (_createCallback != null)
        {
          // The callback can return null to skip an entry; with no callback, unknown keys are
          // ignored.
          item = _createCallback.Invoke(newItem);
          if (item != null)
          {
            item.FromSlim(newItem);
            // The item is stored under its own Key after FromSlim; Dictionary.Add throws if that
            // key is already present.
            _internalDict.Add(item.Key, item);
            OnItemAdded?.Invoke(item);
          }
        }
      }

      foreach (var dying in oldToDelete)
      {
        // OnItemRemoved runs while the item is still in the dictionary. The candidates hold only
        // keys that existed before the call, so items created above are never removed here.
        var item = _internalDict[dying];
        OnItemRemoved?.Invoke(item);
        _internalDict.Remove(dying);
      }
    }

    public void Add(ItemType item)
    {
      // Stores the item under its own Key and raises no event.
      Add(item.Key, item);
    }



    #region IDictionary

    public ICollection<KeyType> Keys => _internalDict.Keys;
    public ICollection<ItemType> Values => _internalDict.Values;

    public int Count => _internalDict.Count;

    public bool IsReadOnly => _internalDict.IsReadOnly;

    public bool ContainsKey(KeyType key) => _internalDict.ContainsKey(key);

    public void Add(KeyType key, ItemType value) => _internalDict.Add(key, value);

    public bool Remove(KeyType key) => _internalDict.Remove(key);

    public bool TryGetValue(KeyType key, out ItemType value) => _internalDict.TryGetValue(key, out value);

    public void Add(KeyValuePair<KeyType, ItemType> item) => _internalDict.Add(item);

    public void Clear() => _internalDict.Clear();

    public bool Contains(KeyValuePair<KeyType, ItemType> item) => _internalDict.Contains(item);

    public void CopyTo(KeyValuePair<KeyType, ItemType>[] array, int arrayIndex) => _internalDict.CopyTo(array, arrayIndex);

    public bool Remove(KeyValuePair<KeyType, ItemType> item) => _internalDict.Remove(item);

    public IEnumerator<KeyValuePair<KeyType, ItemType>> GetEnumerator() => _internalDict.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _internalDict.GetEnumerator();

    public ItemType this[KeyType key]
    {
      get => _internalDict[key];
      set => _internalDict[key] = value; 
    }

    #endregion


  }
}
