/*
 * Holds a reference to a GarageAnimationComponent.CarRequested on a component and exposes it
 * through IFastAccess as token 1, passing other levels to the base Component.
 */
using System.Collections.Generic;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Data;
using static Game.Data.Building;
using Game.Data.Economy;
using Game.Data.Extensions;
using Game.Online;
using Game.Utils.Extensions;
using static Game.Utils.Scheduler;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Components.Gameplay.Buildings.Orders
{
	internal class CarRequestedRef : Component ,Ixtarex.Aspects.IFastAccess
	{
		private static Dictionary< Ixtarex.Aspects.FastTokenKey , int > __FastAccessMap ;
		/// <summary>
		/// Copies the passed reference into CarRequested; the ref parameter is only read, never
		/// reassigned.
		/// </summary>
		public void AttachedCarRequested(ref GarageAnimationComponent.CarRequested carRequested)
		{
			this.CarRequested = carRequested;
		}

		public GarageAnimationComponent.CarRequested CarRequested { get; set; } = null;


		/// <summary>
		/// Level 0 handles token 1, higher levels go to the base with the level reduced by one, and
		/// any other token throws FastAccessException.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue( int token , int level , object value )
		{
			if( level != 0 )
				base.SetFastValueAtLevel( token , level - 1 , value ) ;
			else switch( token )
			{
				case 1 :
					CarRequested = (Game.Components.Gameplay.Buildings.Orders.GarageAnimationComponent.CarRequested) value ;
					break ;
				default :
					throw new Ixtarex.Aspects.FastAccessException( token ) ;
			}
		}
		/// <summary>
		/// Mirrors SetFastValue for reads.
		/// </summary>
		object Ixtarex.Aspects.IFastAccess.GetFastValue( int token , int level )
		{
			object result ;
			if( level != 0 )
				result = base.GetFastValueAtLevel( token , level - 1 ) ;
			else switch( token )
			{
				case 1 :
					result = CarRequested ;
					break ;
				default :
					throw new Ixtarex.Aspects.FastAccessException( token ) ;
			}
			return result ;
		}
/// <summary>
/// Maps "CarRequested" to token 1 with the level in bits 24 and up, so level 1 gives 1 | (1
/// &lt;&lt; 24) = 16777217. Other keys are resolved by Component one level up. Synchronized on the
/// type guards the one-time map build.
/// </summary>
[ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
protected static int jcl( Ixtarex.Aspects.FastTokenKey fastTokenKey , int level )
{
	if( __FastAccessMap == null )
		__FastAccessMap = new Dictionary< Ixtarex.Aspects.FastTokenKey , int >( 1 )
		{
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.CarRequestedRef" , "CarRequested" ) , 1 }
		} ;
	int result ;
	if( ! __FastAccessMap.TryGetValue( fastTokenKey , out result ) )
		result = Ixtarex.Engine.Component.GetFastTokenAtLevel( fastTokenKey , level + 1 ) ;
	else
		result |= ( level << 24 ) ;
	return result ;
}
	}
}
