/*
 * Read-only dictionary view over a named, keyed game data table, loaded lazily through the
 * DataTable base. Every member reads through _Table, which triggers the load on first use, and a
 * missing table behaves as empty. The mutating IDictionary and ICollection members do nothing.
 * Values are the rows' data, and each value supplies its own key through its Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.TableLoader;
using Game.Utils;

namespace Game.Data.Generic
{
	public class DataDict<K, V> : DataTable<V>, IDictionary<K, V> where V : class, IGameDataType, GenericElement<K>
	{
		#region Core

		private GameDataTableDict<K, V> _table;
		/// <summary>
		/// Reading through this property instead of the field makes EnsureLoaded run before any
		/// access.
		/// </summary>
		private GameDataTableDict<K, V> _Table  { get { EnsureLoaded(); return _table; } }

		public DataDict() { }
		public DataDict(string tableName) : base(tableName) { }

		protected override void Unload() => _table = null;
		/// <summary>
		/// Stores the dictionary for this class and returns it, so the base keeps its own reference
		/// too; Unload clears only this class's copy.
		/// </summary>
		protected override GameDataTable<V> LoadTable(string tableName) => _table = GameDatabase.FindDict<K, V>(tableName);

		#endregion

		/// <summary>
		/// Each call builds a fresh list, so callers get a snapshot rather than a live view.
		/// </summary>
		public ICollection<K> Keys => _Table?.GetKeys().ToList() ?? Enumerable.Empty<K>().ToList();
		public ICollection<V> Values => _Table?.GetValues().Select(gd => gd.Data).ToList() ?? Enumerable.Empty<V>().ToList();
		public int Count => _Table?.Count ?? 0;

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => _Table?.GetPairs().GetEnumerator() ?? Enumerable.Empty<KeyValuePair<K, V>>().GetEnumerator();

		public bool TryGetValue(K key, out V value)
		{
			var data = _Table?.GetByKey(key);
			if (data != null)
			{
				value = data.Data;
				return true;
			}
			value = default(V);
			return false;
		}

		public V this[K key]
		{
			get { return _Table?.GetByKey(key)?.Data; }
			// Assignments are discarded, matching IsReadOnly returning true.
			set { }
		}

		void               IDictionary<K, V>.Add(K key, V value) { }
		bool               IDictionary<K, V>.ContainsKey(K key) => _Table?.GetByKey(key) != null;
		bool               IDictionary<K, V>. Remove(K key) => false;
		bool               ICollection<KeyValuePair<K, V>>. IsReadOnly => true;
		void               ICollection<KeyValuePair<K, V>>. Add(KeyValuePair<K, V> item) { }
		void               ICollection<KeyValuePair<K, V>>. Clear() { }
		bool               ICollection<KeyValuePair<K, V>>. Contains(KeyValuePair<K, V> item) => ((IDictionary<K, V>)this).ContainsKey(item.Key);
		bool               ICollection<KeyValuePair<K, V>>. Remove(KeyValuePair<K, V> item) => false;
		IEnumerator IEnumerable.                            GetEnumerator() => GetEnumerator();

		// Copy the information in the DataDict to a key/value pair array
		// starting at arrayIndex.
		void ICollection<KeyValuePair<K, V>>.CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			// Pairs are rebuilt from the values, with each value's own Id used as the key.
			List<V> tmp = _Table?.GetValues().Select(gd => gd.Data).ToList() ?? Enumerable.Empty<V>().ToList();

			// Copies only what fits: a 5-slot array at index 3 with 10 entries takes 2, and an
			// index past the end gives a negative length, so nothing is copied.
			int length = Math.Min (array.Length - arrayIndex, tmp.Count);

			for (int i = 0; i < length; i++)
			{
				array [i + arrayIndex] = new KeyValuePair<K,V>(tmp[i].Id, tmp[i]);
			}
		}
	}
}
