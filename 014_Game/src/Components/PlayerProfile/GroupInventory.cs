/*
 * Sums token counts across several containers. The first container is always a snapshot of a live
 * InventoryComponent's tokens. The constructor subscribes to the inventory's token-list change
 * event and refreshes slot 0 on every change, so Dispose must be called to unsubscribe the
 * handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Engine;

using Game.Data;

namespace Game.Components.PlayerProfile
{
	public class GroupInventory : IInventory, IDisposable {
		public InventoryComponent Inventory {
			get;
		}

		public List<InventoryContainer> Containers {
			get;
		}

		public World World =>
			Inventory?.World;

		public GroupInventory (InventoryComponent inv, int capacity = 1)
		{
			Inventory = inv;
			// Capacity is clamped to at least 1. Slot 0 holds the inventory's current tokens, and
			// extra containers follow it.
			Containers = new List<InventoryContainer>( Math.Max( 1, capacity ) ) { inv.GetTokens() };

			inv.OnTokenListChanged += Inv_OnTokenListChanged;
		}

		public GroupInventory (InventoryComponent inv, params InventoryContainer[] containers) : this( inv, containers.Length + 1 )
		{
			// Null containers are dropped: for new GroupInventory(inv, a, null), Containers holds
			// inv's tokens and then a only.
			Containers.AddRange( containers.Where( c => c != null ) );
		}

		public void Dispose ()
		{
			Inventory.OnTokenListChanged -= Inv_OnTokenListChanged;
		}

		void Inv_OnTokenListChanged (object sender, EventArgs e)
		{
			// Only slot 0 is replaced; the added containers keep their contents.
			Containers[ 0 ] = Inventory.GetTokens();
		}

		public int GetToken (string tokenId)
		{
			var total = 0;
			for ( int i = 0, l = Containers.Count ; i < l ; ++i )
				total += Containers[ i ].SafeGet( tokenId );
			return total;
		}

		public int GetToken (Token token) => GetToken( token?.Id );
	}
}
