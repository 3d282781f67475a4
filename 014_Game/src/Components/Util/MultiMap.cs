/*
 * Maps each key to an ordered list of values, creating the list on the first Add. Lists emptied by
 * the remove calls stay in the map, so ContainsKey remains true while CountKey returns 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Util
{
public class MultiMap<K, V>
{
    Dictionary<K, List<V>> _dictionary = new Dictionary<K, List<V>>();

    /// <summary>
    /// Values keep insertion order and duplicates are kept, so RemoveFirst and RemoveLast act as
    /// queue and stack ends.
    /// </summary>
    public void Add(K key, V value)
    {
        List<V> collection;
        if (_dictionary.TryGetValue(key, out collection))
        {
            collection.Add(value);
        }
        else
        {
            collection = new List<V>();
            collection.Add(value);
            _dictionary[key] = collection;
        }
    }

    public IEnumerable<K> Keys
    {
        get { return _dictionary.Keys; }
    }

    public bool ContainsKey(K key)
    {
        return _dictionary.ContainsKey(key);
    }

    public int CountKey(K key)
    {
        return _dictionary.ContainsKey(key) ? _dictionary[key].Count : 0;
    }

    /// <summary>
    /// An existing key returns its live list, so edits to it change the map; a missing key returns
    /// a new list that is not stored, and adding to it has no effect on the map.
    /// </summary>
    public List<V> this[K key]
    {
        get
        {
            List<V> value;
            if (_dictionary.TryGetValue(key, out value))
            {
                return value;
            }
            return new List<V>();
        }
    }

    /// <summary>
    /// A missing key or an empty list is ignored instead of throwing.
    /// </summary>
    public void RemoveFirst(K key)
    {
        List<V> collection;
        if (_dictionary.TryGetValue(key, out collection))
        {
            if (collection.Count > 0)
                collection.RemoveAt(0);
        }
    }

    public void RemoveLast(K key)
    {
        List<V> collection;
        if (_dictionary.TryGetValue(key, out collection))
        {
            if (collection.Count > 0)
                collection.RemoveAt(collection.Count - 1);
        }
    }

    /// <summary>
    /// Both a missing key and an emptied list yield default(V), so null from these methods does not
    /// tell the two cases apart.
    /// </summary>
    public V FirstOrDefault(K key)
    {
        List<V> collection;
        if (_dictionary.TryGetValue(key, out collection))
        {
            return collection.Count == 0 ? default(V) : collection.FirstOrDefault();
        }
        return default(V);
    }

    public V LastOrDefault(K key)
    {
        List<V> collection;
        if (_dictionary.TryGetValue(key, out collection))
        {
            return collection.Count == 0 ? default(V) : collection.LastOrDefault();
        }
        return default(V);
    }

    public void Clear()
    {
        _dictionary.Clear();
    }
}
}
