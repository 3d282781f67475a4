/*
 * A dictionary from token id to quantity with null-tolerant helpers. SafeGet reads a missing or
 * null id as 0. SafeAdd accumulates quantities, and AddRange merges other entries by adding them
 * rather than overwriting.
 */
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Engine;

namespace Game.Components.PlayerProfile
{
	public class InventoryContainer : Dictionary<string, int>
	{
		public InventoryContainer () : base()
		{
		}
		public InventoryContainer (int capacity) : base(capacity)
		{
		}
		public InventoryContainer (IEqualityComparer<string> comparer) : base(comparer)
		{
		}
		public InventoryContainer (IDictionary<string, int> other) : base(other)
		{
		}
		public InventoryContainer (int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer)
		{
		}
		public InventoryContainer (IDictionary<string, int> other, IEqualityComparer<string> comparer) : base(other, comparer)
		{
		}
		public InventoryContainer (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

		public int SafeGet (string id)
		{
			int q;
			if ( id != null && TryGetValue( id, out q ) )
				return q;
			return 0;
		}

		/// <summary>
		/// A null id is ignored and returns 0. Otherwise qty is added to any existing count and the
		/// new total is returned; for example, a count of 4 followed by SafeAdd(id, -1) gives 3.
		/// </summary>
		public int SafeAdd (string id, int qty)
		{
			if ( id == null )
				return 0;
			int q;
			if ( TryGetValue( id, out q ) )
				this[ id ] = q + qty;
			else
				this[ id ] = qty;
			return this[ id ];
		}

		/// <summary>
		/// Entries are added to existing counts, so merging {"a":2} into {"a":3} gives 5, not 2.
		/// </summary>
		public void AddRange (IEnumerable<KeyValuePair<string, int>> entries)
			=> entries.ForEach( e => SafeAdd( e.Key, e.Value ) );

		public void AddRange (InventoryContainer other)
			=> other.ForEach( e => SafeAdd( e.Key, e.Value ) );
	}
}
