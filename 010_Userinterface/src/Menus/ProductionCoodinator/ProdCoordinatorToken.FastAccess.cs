/*
 * Lets ProdCoordinatorToken members be read and written by integer token instead of by name,
 * through the IFastAccess contract. The static resolver turns a (type, member name) key into a
 * token and packs the class depth into the bits from 24 upward. Keys that are not one of this
 * class's own go to ContainerControl one level deeper. SetFastValue and GetFastValue then take
 * that level: level 0 is served from this class's own switch, and higher levels are passed to the
 * base class one step at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Data;
using Game.Components.PlayerProfile;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.ProductionCoodinator
{
	public partial class ProdCoordinatorToken : IFastAccess
	{
		/// <summary>
		/// Key-to-token table shared by all instances and built on first resolve. Its tokens run 1
		/// to 7 and must match the case labels in both switches below.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level counts classes up the hierarchy. Anything above 0 belongs to a base class, so
			// it is forwarded with one level removed.
			if ( level > 0) { base.SetFastValueAtLevel( token, level- 1, value ); }
			else
				switch ( token )
				{
					// Token 7 names the Data property, which has no setter, so a write to it is
					// accepted and ignored.
					case 7:
						break;
					case 1:
						this._selected = (bool)value;
						break;
					case 2:
						this._tokenIco = (BitmapBase)value;
						break;
					case 3:
						this.Index = (int)value;
						break;
					case 4:
						this._data = (Token)value;
						break;
					case 5:
						this._bg = (BitmapBase)value;
						break;
					case 6:
						// Unlike token 1, this goes through the Selected setter, so _bg visibility
						// and Name follow the new value.
						this.Selected = (bool)value;
						break;
					// Unknown tokens throw here; a value of the wrong type throws on its cast
					// instead.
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
						returnValue = (object)this._selected; break;
					case 2:
						returnValue = this._tokenIco; break;
					case 3:
						returnValue = (object)this.Index; break;
					case 4:
						returnValue = this._data; break;
					case 5:
						returnValue = this._bg; break;
					case 6:
						returnValue = (object)this.Selected; break;
					case 7:
						returnValue = this.Data; break;
					default:
						throw new FastAccessException( token);
				}
			return returnValue;
		}
		
		/// <summary>
		/// Synchronized lets only one caller at a time run the null check and the table creation,
		/// so the table is built once.
		/// </summary>
		[ MethodImpl( MethodImplOptions.Synchronized  ) ]
		protected static int blb( FastTokenKey fastTokenKey , int level )
		{
			if ( __FastAccessMap == null ) __FastAccessMap = new Dictionary<FastTokenKey, int>(7){{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "_selected"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "_tokenIco"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "Index"), 3}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "_data"), 4}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "_bg"), 5}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "Selected"), 6}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ProductionCoodinator.ProdCoordinatorToken", "Data"), 7}};
			int inputToken;
			// A hit keeps the token in the low bits and ORs the level in above them, e.g. _bg at
			// level 2 gives 5 | (2 << 24) = 33554437. A miss asks ContainerControl with level + 1.
			if ( !__FastAccessMap.TryGetValue( fastTokenKey, out inputToken) ) inputToken = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel( fastTokenKey, level + 1); else inputToken |= level << 24;
			return inputToken;
		}
	}
}
