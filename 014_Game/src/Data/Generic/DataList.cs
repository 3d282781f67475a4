/*
 * Read-only list view over a named game data table, loaded lazily through the DataTable base.
 * Reads go through _Table, a missing table behaves as empty, and the mutating IList and
 * ICollection members do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;

namespace Game.Data.Generic
{
	public class DataList<V> : DataTable<V>, IList<V> where V : class, IGameDataType
	{
		#region Core

		private GameDataTableList<V> _table;
		/// <summary>
		/// Every access runs EnsureLoaded first, so the table loads on first use.
		/// </summary>
		private GameDataTableList<V> _Table  { get { EnsureLoaded(); return _table; } }

		public DataList() { }
		public DataList(string tableName) : base(tableName) { }

		protected override void                Unload()                                => _table = null;
		/// <summary>
		/// Keeps the list here and hands it back, so the base keeps its own reference.
		/// </summary>
		protected override GameDataTable<V> LoadTable(string tableName) => _table = GameDatabase.FindList<V>(tableName);

		#endregion

		#region Accessors / Mutators

		public int Count => _Table?.Count ?? 0;
		public int IndexOf(V item)
		{
			if (item != null)
				return _Table?.GetByIndex(item.TableIndex)?.Data == item ? item.TableIndex : -1;
			return -1;
		}

		public IEnumerator<V> GetEnumerator() => _Table?.GetAll().Select(gd => gd.Data).GetEnumerator() ?? Enumerable.Empty<V>().GetEnumerator();

		public V this[int index]
		{
			get { return _Table?.GetByIndex(index)?.Data; }

			// Writes are discarded; the list reports itself as read-only.
			set { }
		}

		void               IList<V>.Insert(int index, V item) { }
		void               IList<V>.RemoveAt(int index) { }
		bool               ICollection<V>.IsReadOnly   => true;
		void               ICollection<V>.Add(V item) { }
		void               ICollection<V>.Clear() { }
		bool               ICollection<V>.Contains(V item) => IndexOf(item) != -1;
		bool               ICollection<V>.Remove(V item) => false;
		IEnumerator IEnumerable.  GetEnumerator() => GetEnumerator();

		// Copy the information in the DataList to an array of type V
		// starting at arrayIndex.
		void ICollection<V>.CopyTo(V[] array, int arrayIndex)
		{
			List<V> tmp = _Table?.GetAll().Select(gd => gd.Data).ToList() ?? Enumerable.Empty<V>().ToList();

			// Copies as many items as fit after arrayIndex and drops the rest.
			int length = Math.Min (array.Length - arrayIndex, tmp.Count);

			for (int i = 0; i < length; i++)
			{
				array [i + arrayIndex] = tmp[i];
			}
		}
		#endregion
	}
}
