/*
 * Batching component that adds no fields of its own to UnitBatchingComponent. Its fast-access
 * layer owns no tokens. At level 0, get and set always throw FastAccessException. Higher levels
 * are passed to the base class with the level reduced by one. Token lookups are likewise always
 * delegated to UnitBatchingComponent.
 */
using glitch.core.extensions;
using glitch.core.utility;
using glitch.scene;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Game.Components.Graphics._3D {
    [Component("Graphics/Vehicle Batching Component", false)]
    [KeepInHeadlessMode(false)]
    public class VehicleBatchingComponent : UnitBatchingComponent, IFastAccess {
		/// <summary>
		/// Every level-0 token is rejected, because this class has no settable members.
		/// </summary>
		void IFastAccess.SetFastValue( int token, int level, object value )
		{
			if ( level == 0 )
			{
				switch ( token )
				{
					default:
						throw new FastAccessException( token );
				}
			}
			else
			{
				SetFastValueAtLevel( token, level-1, value );

			}
		}
		
		/// <summary>
		/// Level-0 reads always throw; only ancestor levels can return values.
		/// </summary>
		object IFastAccess.GetFastValue( int token, int level )
		{
			if ( level == 0 )
			{
				switch ( token )
				{
					default:
						throw new FastAccessException( token );
				}
			}
			else
			{
				return GetFastValueAtLevel( token, level-1 );
			}
		}
		
		static System.Collections.Generic.Dictionary< Ixtarex.Aspects.FastTokenKey, int > __FastAccessMap;
		/// <summary>
		/// Synchronized on the type, so the lazy creation of the map cannot race.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static new System.Int32 fxi( Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			// The map is empty, so every lookup falls through to the base class lookup with
			// the level raised by one.
			if ( __FastAccessMap == null )
				__FastAccessMap = new System.Collections.Generic.Dictionary< Ixtarex.Aspects.FastTokenKey, int >(0)
				{	
				};
			int token;
			if ( !__FastAccessMap.TryGetValue( fastTokenKey, out token ) )
			{
				token = UnitBatchingComponent.GetFastTokenAtLevel( fastTokenKey, level+1 );
			}
			else
			{
				token |= level << 24;
			}
			return token;
		}
    }
}
