/*
 * Implements IFastAccess for ProdRecipeItem with three tokens: 1 for the quantity text, 2 for the
 * image and 3 for the table entry. The resolver maps a (type, member) key to its token with the
 * level packed above bit 24, or defers to ContainerControl one level up. The get and set methods
 * serve level 0 themselves and forward deeper levels to the base class.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Utils.TokenTables;
using UserInterface.Controls;
using UserInterface.Config;
using UserInterface.Utilities;
using Game.Components.PlayerProfile;
using Game;

namespace UserInterface.Menus.ProductionCoodinator
{
	public partial class ProdRecipeItem : IFastAccess
	{
		/// <summary>
		/// Built on first resolve. Its keys hold the type and member name, and its values are the
		/// tokens used in both switches.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Levels above 0 address base-class members and are forwarded with one level removed.
			if ( level > 0) { base.SetFastValueAtLevel( token, level- 1, value ); }
			else
				switch ( token )
				{
					case 1:
						this._quantity = (TextBase)value;
						break;
					case 2:
						this._image = (BitmapBase)value;
						break;
					case 3:
						this._data = (ITokenTableEntry)value;
						break;
					// Any token other than 1 to 3 throws.
					default:
						throw new FastAccessException( token);
				}
		}
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			object returnValue;
			if ( level > 0) { returnValue = base.GetFastValueAtLevel( token, level- 1); }
			else
				switch ( token )
				{
					case 1:
						returnValue = this._quantity; break;
					case 2:
						returnValue = this._image; break;
					case 3:
						returnValue = this._data; break;
					default:
						throw new FastAccessException( token);
				}
			return returnValue;
		}
		
		/// <summary>
		/// Serialises callers so the table is created only once.
		/// </summary>
		[ MethodImpl( MethodImplOptions.Synchronized  ) ]
		protected static int blc( FastTokenKey fastTokenKey , int level )
		{
			if ( __FastAccessMap == null ) __FastAccessMap = new Dictionary<FastTokenKey, int>(3){{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdRecipeItem", "_quantity"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdRecipeItem", "_image"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdRecipeItem", "_data"), 3}};
			int inputToken;
			// A found token becomes token | level << 24, e.g. _data at level 1 gives 3 | 16777216
			// = 16777219. Otherwise ContainerControl resolves the key at level + 1.
			if ( !__FastAccessMap.TryGetValue( fastTokenKey, out inputToken) ) inputToken = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel( fastTokenKey, level + 1); else inputToken |= level << 24;
			return inputToken;
		}
	}
}
