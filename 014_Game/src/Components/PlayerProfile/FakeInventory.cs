/*
 * Overlays a small local container on a real InventoryComponent. A token count stored in Fake
 * takes precedence, and any other id falls through to the real inventory. The level constructor
 * seeds the overlay with the primary level token set to the given level, when that token exists.
 */
using Ixtarex.Util;
using Ixtarex.Engine;

using Game.Data;

namespace Game.Components.PlayerProfile
{
	public class FakeInventory : IInventory
	{
		public InventoryComponent Real {
			get;
		}

		public InventoryContainer Fake {
			get;
		}

		public World World =>
			Real?.World;

		public FakeInventory (InventoryComponent inv)
		{
			Fake = new InventoryContainer();
			Real = inv;
		}

		public FakeInventory (int level, InventoryComponent inv) : this(inv)
		{
			if ( Data.Token.PrimaryLevelToken != null )
				Fake.Add( Data.Token.PrimaryLevelToken.Id, level );
		}

		public int GetToken (string tokenId)
		{
			int q;
			// A null id skips the overlay and is passed to Real.GetToken as null.
			if ( tokenId != null && Fake.TryGetValue( tokenId, out q ) )
				return q;
			return Real.GetToken( tokenId );
		}

		public int GetToken (Token token) => GetToken( token?.Id );
	}
}
