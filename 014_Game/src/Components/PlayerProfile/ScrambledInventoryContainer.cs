/*
 * A token-count dictionary that masks its stored quantities once it is loaded through LoadFrom.
 * From then on, each stored quantity is XOR-masked with a per-instance random value and the token
 * id's hash, and a check value is kept per id. Writes mask values through _Scramble, and reads
 * unmask them through _Unscramble, which ends the application if a stored value no longer matches
 * its check value. Before LoadFrom, values are stored in plain form. SaveTo returns plain
 * quantities either way.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Engine;

namespace Game.Components.PlayerProfile
{
	public class ScrambledInventoryContainer : IDictionary<string, int>
	{
		/// <summary>
		/// Chosen once per instance from a fresh Random, so masked values differ between instances.
		/// </summary>
		readonly int MAGIC = 1206438203 + new Random().Next() % 401131835;
		bool _scrambled = false;
		InventoryContainer _container = new InventoryContainer();
		Dictionary<string, int> _hash = new Dictionary<string, int>();

		int _Scramble (string id, int qty)
		{
			if ( _scrambled )
			{
				qty ^= MAGIC;
				qty ^= id.GetHashCode();
				// int.GetHashCode returns the int itself, so the check value is the masked
				// quantity XOR the id's hash.
				_hash[ id ] = qty.GetHashCode() ^ id.GetHashCode();
			}
			return qty;
		}

		int _Unscramble (string id, int qty)
		{
			if ( _scrambled )
			{
				// Only ids with a recorded check value are verified. On a mismatch,
				// ExitApplication(false) is called, and this method then continues to unmask the
				// value.
				if ( _hash.ContainsKey( id ) && _hash[ id ] != ( qty.GetHashCode() ^ id.GetHashCode() ) ) {
					var deviceEvent = GameDll.World.GetGlobalComponent<DeviceEventDispatcherComponent>();
					deviceEvent.ExitApplication( false );
				}
				qty ^= MAGIC;
				qty ^= id.GetHashCode();
			}
			return qty;
		}

		IEnumerable<KeyValuePair<string, int>> _GetEntries () {
			foreach ( var pair in _container )
				yield return new KeyValuePair<string, int>( pair.Key, _Unscramble( pair.Key, pair.Value ) );
		}

		int _Get (string id)
		{
			int q;
			if ( id != null && _container.TryGetValue( id, out q ) )
				return _Unscramble( id, q );
			return 0;
		}

		void _Set (string id, int qty)
		{
			if ( id != null )
				_container[ id ] = _Scramble( id, qty );
		}

		internal void LoadFrom (InventoryContainer inv, World w)
		{
			_scrambled = true;
			_container.Clear();
			// _scrambled is set before the copy so that every loaded value goes through the mask.
			// Any previous contents are cleared first.
			inv.ForEach( p => _container[ p.Key ] = _Scramble( p.Key, p.Value ) );
		}

		internal InventoryContainer SaveTo ()
		{
			// When masked, SaveTo returns a new container of unmasked values. Otherwise it returns
			// the inner container itself, not a copy.
			if ( _scrambled ) {
				var inv = new InventoryContainer();
				// AddRange sums by key, which equals copying here because the keys are unique.
				inv.AddRange( _GetEntries() );
				return inv;
			} else
				return _container;
		}

		#region IDictionary

		/// <summary>
		/// Keys are stored unmasked. Values builds a new unmasked list on each call.
		/// </summary>
		public ICollection<string> Keys =>
			_container.Keys;

		public ICollection<int> Values =>
			_GetEntries().Select( e => e.Value ).ToList();

		public int Count =>
			_container.Count;

		public bool IsReadOnly =>
			( ( ICollection<KeyValuePair<string, int>> ) _container ).IsReadOnly;

		public int this[ string key ] {
			get => _Get( key );
			set => _Set( key, value );
		}

		/// <summary>
		/// Throws like Dictionary.Add when the key already exists; a new key is stored masked.
		/// </summary>
		public void Add (string key, int value) =>
			_container.Add( key, _container.ContainsKey( key ) ? value : _Scramble( key, value ) );

		public void Add (KeyValuePair<string, int> item) =>
			Add( item.Key, item.Value );

		public bool ContainsKey (string key) =>
			_container.ContainsKey( key );

		public bool Contains (KeyValuePair<string, int> item) =>
			this.ContainsKey( item.Key ) && this._Get( item.Key ) == item.Value;

		public bool Remove (string key) =>
			_container.Remove( key );

		public bool Remove (KeyValuePair<string, int> item) =>
			Remove( item.Key );

		public void Clear () =>
			_container.Clear();

		public bool TryGetValue (string key, out int value) {
			// Unlike the indexer, a null key throws here, from Dictionary.TryGetValue.
			if ( _container.TryGetValue( key, out value ) ) {
				value = _Unscramble( key, value );
				return true;
			} else
				return false;
		}

		/// <summary>
		/// Copies an unmasked snapshot taken through a temporary dictionary.
		/// </summary>
		public void CopyTo (KeyValuePair<string, int>[] array, int arrayIndex) {
			( ( ICollection<KeyValuePair<string, int>> ) _GetEntries().ToDictionary( e => e.Key, e => e.Value ) ).CopyTo( array, arrayIndex );
		}

		public IEnumerator<KeyValuePair<string, int>> GetEnumerator () =>
			_GetEntries().GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () =>
			_GetEntries().GetEnumerator();

		#endregion
	}
}
