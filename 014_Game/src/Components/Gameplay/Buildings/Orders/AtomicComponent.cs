/*
 * Builds and runs single-delivery ("atomic") orders for a building, plus a cooldown shared by the
 * building that starts when an order is claimed. FillOrder turns an order's seed and its level's
 * AtomicOrderProgression into a recipe of tokens and a table of cash and XP rewards. It takes
 * either a fixed tutorial path, a single-token path, or a multi-token path bounded by a difficulty
 * budget. OrderClaimed stamps __SharedCooldown and schedules _Update to clear it, CanFulfill and
 * RequiresBubble check it in the meantime, and SkipSharedCooldown clears it early after charging
 * the inventory. The IFastAccess members map property names to numbered tokens for lookup by
 * level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Game.Attributes;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using static Game.Data.Building;
using Game.Data.Economy;
using Game.Data.Extensions;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Orders
{
	[ Ixtarex.Engine.ComponentAttribute( "Buildings/Orders/", false ) ]
	[ Ixtarex.Sequences.ScriptableAttribute( ) ]
	public class AtomicComponent : OrderComponent ,Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Built lazily by jcb; maps each property key of this class to its token number, 1 to 12.
		/// </summary>
		private static Dictionary< Ixtarex.Aspects.FastTokenKey , int > __FastAccessMap ;
		#region Properties

		protected override Game.Data.Economy.IOrderProgressionTable ProgressionTable
		{
			// A new table object is created on every read, built from the data's
			// OrderProgressionID.
			get { return new AtomicOrderProgressionTable( Data.OrderProgressionID ) ; }
		}
		
		protected AtomicOrderProgression AtomicProgression
		{
			// Null when the current Progression is not an AtomicOrderProgression.
			get { return Progression as AtomicOrderProgression ; }
		}
		
		/// <summary>
		/// Zero once the shared cooldown has passed, so the base class sees no remaining delivery
		/// wait.
		/// </summary>
		protected override TimeSpan TimeToEndOfDelivery => GetTimeBeforeNextFulfill( ) ;
		
		public override Boolean IsAtomicOrder => true ;
		public override Boolean CanCancelOrder => true ;
		public override Boolean AutoCompleteOrder => true ;
		/// <summary>
		/// With DelayAfterCompletion set, claiming is left out of the automatic flow.
		/// </summary>
		public override Boolean AutoClaimOrder => ! DelayAfterCompletion ;

		[ Game.Attributes.TemplateOverride( true ) ]
		[ Browsable( false ) ]
		public DateTime __SharedCooldown { get ; set ; } = ServerTime.Epoch ;

		[ Category( "101.Order Params" ) ]
		[ Browsable( true ) ]
		public Boolean DelayAfterCompletion { get ; set ; } = false ;

		[ Category( "101.Order Params" ) ]
		[ Browsable( true ) ]
		public Boolean EnableSharedCooldown { get ; set ; } = true ;

		/// <summary>
		/// Zero when the shared cooldown is disabled, so a claim sets the cooldown end to the
		/// current time.
		/// </summary>
		private TimeSpan _RealSharedDelayAfterClaim
			=> EnableSharedCooldown ? AtomicProgression.SharedDelay : TimeSpan.Zero ;
		
		/// <summary>
		/// Under DEBUG_FastOrder the delay is capped at one second: a 30-minute delay becomes 1 s,
		/// while a 0.5 s delay stays 0.5 s.
		/// </summary>
		public TimeSpan SharedDelayAfterClaim
			=> DEBUG_FastOrder ? TimeSpan.FromSeconds( 1 ).Min( _RealSharedDelayAfterClaim ) : _RealSharedDelayAfterClaim ;

		#endregion

		#region Methods

		public AtomicComponent( ) : this( EType.Atomic )
		{}

		protected AtomicComponent( EType type ) : base( type )
		{}

		/// <summary>
		/// Schedules _Update for the cooldown's end, and schedules nothing when the stored time
		/// fails IsValid. It is called after a claim and on post-start, so a cooldown already
		/// stored still gets cleared.
		/// </summary>
		private void _PlanUpdate( )
		{
			if( __SharedCooldown.IsValid( ) )
				ScheduleUpdate( __SharedCooldown , _Update ) ;
		}

		/// <summary>
		/// Counterpart of _PlanUpdate, used before the cooldown is cleared by hand and when the
		/// component stops, so a pending _Update does not fire later.
		/// </summary>
		private void _CancelUpdate( )
		{
			CancelUpdate( _Update ) ;
		}
		
		/// <summary>
		/// Runs when the shared cooldown ends: it resets the cooldown and notifies listeners so
		/// order fulfillability is read again.
		/// </summary>
		private void _Update( )
		{
			__SharedCooldown = ServerTime.Epoch ;
			
			RaiseOrdersModified( ) ;
		}

		/// <summary>
		/// Adds one recipe line and its rewards. Base cash and XP scale with amount,
		/// ModifyBaseRewards may change them by ref, and then the token's atomic-order bonuses are
		/// applied. Rewards are added, so several entries accumulate in the same table.
		/// </summary>
		private void _AddEntry( AtomicOrderProgression prog , Random rng , Token token , int amount , BaseTokenTable recipe ,
			BaseTokenTable rewards )
		{
			var baseSC = amount * token.OrderCashReward ;
			var baseXP = amount * token.OrderXPReward ;

			ModifyBaseRewards( prog , rng , ref baseSC , ref baseXP ) ;

			baseSC = baseSC.Bonify( token.Bonus.atomicOrderCash ) ;
			baseXP = baseXP.Bonify( token.Bonus.atomicOrderXP ) ;
			
			recipe.FastAdd( token , amount ) ;

			rewards.Add( Token.SCToken     , baseSC ) ;
			rewards.Add( Token.PrimaryXPToken , baseXP ) ;
		}

		protected void FillOrder( OrderComponent.Order order , AtomicOrderProgression prog ,
			Character requestedCharacter = null )
		{
			var recipe  = new BaseTokenTable( ) ;
			var rewards = new BaseTokenTable( ) ;

			Character character ;
			
			// Seeded from the order, so the same order, level and candidate tokens yield the same
			// recipe on every call.
			var   rng              = new Random( order.Seed ) ;
			float minDifficulty , maxDifficulty ;

			GetDifficultyLimits( prog , out minDifficulty , out maxDifficulty ) ;
			
			List< Token > selectedTokens ;
			
			// Without a requested character, SelectTokens also chooses the character; otherwise
			// tokens are chosen for the given one.
			if( requestedCharacter == null )
			{
				selectedTokens = SelectTokens( order , out character , prog.FindableTokens , prog.UnlockedTokens ).ToList( ) ;
			}
			else
			{
				character      = requestedCharacter ;
				selectedTokens = SelectTokensFor( order , character , prog.FindableTokens , prog.UnlockedTokens ).ToList( ) ;
			}

			if( order.IsTutorial )
			{
				character = Character.PickSpecificOrRandom( TutoCharacterID , rng ) ;

				// Override tokens since we pick the requested (wanted) one.
				if( character.OrderTutoToken != null )
				{
					selectedTokens = new List< Token >
					{
						character.OrderTutoToken
					} ;
				}
			}

			// With no candidates the order is left unfilled; the tutorial override above may
			// already have supplied a single token.
			if( selectedTokens.Count == 0 )
				return ;

			if( order.IsTutorial && IsValidTutoCharacter( character ) )
			{
				// The tutorial amount is at least one. The two Set calls after it write the
				// character's fixed tutorial cash and XP in place of what _AddEntry computed.
				_AddEntry( prog , rng , selectedTokens[ 0 ] , Math.Max( 1 , character.OrderTutoAmount ) , recipe , rewards ) ;
			
				rewards.Set( Token.SCToken     , character.OrderTutoSC ) ;
				rewards.Set( Token.PrimaryXPToken , character.OrderTutoXP ) ;
			}
			else
			{
				// Caps entries at the number of candidate tokens, since each token is used at most
				// once in the multi-entry path.
				var maxEntries = Math.Min( prog.MaxEntries , selectedTokens.Count ) ;
				// SimpleChance is the probability of a one-token order; for example, 0.3 sends
				// roughly three rolls in ten down this branch.
				var useSimple  = rng.NextDouble( ) < prog.SimpleChance ;

				if( useSimple )
				{
					// If there is at least one token with valid difficulty
					// we must not pick one with a difficulty above the limit.
					var validTokens = selectedTokens.Where( t => t.OrderDifficulty <= maxDifficulty ).ToList( ) ;
				
					selectedTokens = validTokens.Count > 0 ? validTokens : selectedTokens ;
				
					var index = rng.Next( selectedTokens.Count ) ;
					var token = selectedTokens[ index ] ;
					// The amount fills the difficulty budget with this one token: maxDifficulty 10
					// and OrderDifficulty 3 give floor(3.33) = 3, while a token harder than the
					// budget, say 20, still gets 1.
					var max   = (int) Math.Floor( Math.Max( 1 , maxDifficulty / token.OrderDifficulty ) ) ;
				
					_AddEntry( prog , rng , token , max , recipe , rewards ) ;
				}
				else
				{
					// Holds the indexes into selectedTokens already used, so later entries never
					// repeat a token.
					var pickedTypes = new HashSet< int > ( ) ;
					var validToken  = new List< int >( ) ;
				
					// Do at least one but may have more.
					// If only one entry, only allow for one.
					var numEntries = maxEntries > 1 ? rng.Next( 2 , maxEntries + 1 ) : maxEntries ;
					var maxAmount  = rng.Next( 1 , prog.MaxAmount + 1 ) ; // MaxAmount can be zero -> failsafe
					// Every entry uses the same maxAmount, and diffLimit is the remaining
					// difficulty budget, reduced after each pick.
					var diffLimit  = maxDifficulty ;
				
					for( var i = 0 ; i < numEntries ; ++i )
					{
						if( i == 0 )
						{
							// For the first entry, be strict about min-max, accept anything in between
							for( var idx = 0 ; idx < selectedTokens.Count ; ++idx )
							{
								var token      = selectedTokens[ idx ] ;
								var difficulty = token.CalcOrderDifficulty( maxAmount ) ;
							
								// If no token lands in the range, the loop breaks below and the
								// recipe stays empty, so the order is not filled.
								if( difficulty >= minDifficulty && difficulty <= maxDifficulty )
								{
									validToken.Add( idx ) ;
								}
							}
						}
						else
						{
							// For next entries, accept anything below max.
							validToken.Clear( ) ;
						
							for( var idx = 0 ; idx < selectedTokens.Count ; ++idx )
							{
								var token      = selectedTokens[ idx ] ;
								var difficulty = token.CalcOrderDifficulty( maxAmount ) ;
							
								// Example: with a budget of 10 and a first pick costing 6, the
								// second entry considers only unpicked tokens whose difficulty at
								// maxAmount is 4 or less.
								if( difficulty <= diffLimit && ! pickedTypes.Contains( idx ) )
								{
									validToken.Add( idx ) ;
								}
							}
						}
					
						if( validToken.Count == 0 )
							break ;

						var pickIdx = validToken[ rng.Next( validToken.Count ) ] ;
						var pick    = selectedTokens[ pickIdx ] ;

						_AddEntry( prog , rng , pick , maxAmount , recipe , rewards ) ;

						pickedTypes.Add( pickIdx ) ;
					
						diffLimit -= pick.CalcOrderDifficulty( maxAmount ) ;

						// Stops once the budget is used up, even if numEntries has not been
						// reached.
						if( diffLimit <= 0 )
							break ;
					}
				}
			}
			
			// If at least one entry was added.
			if( recipe.Count > 0 )
			{
				// Extra additions now that we know the exact amount required
				AddExtraRewards( prog , rng , recipe , rewards ) ;

				// The character passed on here is either the one chosen with the tokens or the
				// tutorial override.
				order.FillAtomic( recipe , rewards , false , character ) ;

				DEBUG_DumpOrderCreation( order , maxDifficulty ) ;
			}
		}

		/// <summary>
		/// Remaining cooldown time, or zero when the cooldown has passed or is cleared; CanFulfill
		/// treats zero as ready.
		/// </summary>
		public TimeSpan GetTimeBeforeNextFulfill( )
			=> __SharedCooldown.IsFutur( ) && __SharedCooldown > ServerTime.Now ? __SharedCooldown - ServerTime.Now : TimeSpan.Zero ;
		
		/// <summary>
		/// The cost scales with the time left through the linear skip-cost parameters. Remaining
		/// time is clamped at zero, so a passed cooldown is priced at zero time.
		/// </summary>
		public ITokenTable GetSharedCooldownSkipCost( )
		{
			var remaining = __SharedCooldown > ServerTime.Now ? __SharedCooldown - ServerTime.Now : TimeSpan.Zero ;
			var costTable = Parameters.SkipCost.GetLinearCost( remaining , CreateContextualValue( ) , false ) ;

			return costTable ;
		}

		/// <summary>
		/// Fails when no cooldown is running or there is no inventory. The cost is withdrawn first,
		/// and only on success is the scheduled _Update cancelled and the cooldown reset, so a
		/// failed withdrawal leaves the cooldown as it was.
		/// </summary>
		public async Task< RequestResponse > SkipSharedCooldown( )
		{
			if( ! __SharedCooldown.IsFutur( ) )
				return RespondError( new GameError( ) ) ;
			
			if( Inventory == null )
				return RespondError( new GameError( ) ) ;

			var costTable = GetSharedCooldownSkipCost( ) ;

			var opContext = new InventoryComponent.OperationContext
			(
				costTable ,
				InventoryComponent.OperationContext.EReason.Order ,
				InventoryComponent.OperationContext.EInteraction.OnlyIfError ,
				0 ,
				false ,
				null ,
				false ,
				null ,
				true ,
				"" ,
				GameObject ,
				new SkipSharedCooldownReason
				{
					owner = this
				} ,
				null ,
				true ,
				InventoryComponent.OperationContext.TRACK_ORDER_SKIPTIMER
			) ;

			var opResult = await Inventory.WithdrawAsync( opContext ) ;

			if( ! opResult.IsSuccess )
				return RespondError( (string) null ) ;

			_CancelUpdate( ) ;
			
			PlayAnimClip( IdleClip , false , 1f , 0f ) ;

			__SharedCooldown = ServerTime.Epoch ;
			
			RaiseOrdersModified( ) ;
			
			return new RequestResponse( ) ;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Looks up the progression for this order's level and fills the order with no requested
		/// character.
		/// </summary>
		protected override void FillOrder( OrderComponent.Order order )
		{
			var level = GetProgression( order.Level ) as AtomicOrderProgression ;
			
			FillOrder( order , level ) ;
		}
		
		protected override Boolean CanFulfill( Order order )
		{
			// Refreshes the order before the base check; even a fulfillable order is refused while
			// the shared cooldown runs.
			order.UpdateFulfillability( ) ;

			return base.CanFulfill( order ) && GetTimeBeforeNextFulfill( ).IsNegOrZero( ) ;
		}

		protected override void OrderCompleted( Order order )
		{
			base.OrderCompleted( order ) ;

			PlayAnimClip( DeliverClip , false , 1f , 0f ) ;
		}

		protected override void OrderClaimed( Order order )
		{
			base.OrderClaimed( order ) ;

			// Starts the building's shared cooldown at claim time; for example, a 10-minute
			// SharedDelayAfterClaim keeps CanFulfill false for the next 10 minutes.
			__SharedCooldown = ServerTime.Now + SharedDelayAfterClaim ;

			_PlanUpdate( ) ;
		}

		protected override Boolean RequiresBubble( EBubbleType type )
		{
			// On the player's own building the actions bubble is hidden while the shared cooldown
			// runs; when visiting, the base rule alone decides.
			if (type == EBubbleType.ActionsAvail && !VisitedPlayer)
				return !__SharedCooldown.IsFutur() && base.RequiresBubble(type);
			
			return base.RequiresBubble(type);
		}
		
		public override void OnPostStart( )
		{
			base.OnPostStart( ) ;
			
			// Schedules the reset for a cooldown already stored when the component starts.
			_PlanUpdate( ) ;
		}

		public override void OnStop( )
		{
			_CancelUpdate( ) ;
			
			base.OnStop( ) ;
		}

		public class SkipSharedCooldownReason : OrderReason
		{}
		void Ixtarex.Aspects.IFastAccess.SetFastValue( int token , int level , object value ) => SetFastValue( token , level , value ) ;
		object Ixtarex.Aspects.IFastAccess.GetFastValue( int token , int level ) => GetFastValue( token , level ) ;
		/// <summary>
		/// Level 0 writes this class's members by token, and higher levels step one level down into
		/// the base class. Only tokens 10, 11 and 12 store a value here.
		/// </summary>
		protected new void SetFastValue( int token , int level , object value )
		{
			if( level != 0 )
				base.SetFastValue( token , level - 1 , value ) ;
			else switch( token )
			{
				case 1 :
					break ;
				case 2 :
					break ;
				case 3 :
					break ;
				case 4 :
					break ;
				case 5 :
					break ;
				case 6 :
					break ;
				case 7 :
					break ;
				case 8 :
					break ;
				case 9 :
					break ;
				case 10 :
					__SharedCooldown = (System.DateTime) value ;
					break ;
				case 11 :
					DelayAfterCompletion = (Boolean) value ;
					break ;
				case 12 :
					EnableSharedCooldown = (Boolean) value ;
					break ;
				default :
					throw new Ixtarex.Aspects.FastAccessException( token ) ;
			}
		}
		/// <summary>
		/// Uses the same level scheme as SetFastValue; tokens 1 to 9 return computed properties,
		/// evaluated afresh on each call.
		/// </summary>
		protected new object GetFastValue( int token , int level )
		{
			object result ;
			if( level != 0 )
				result = base.GetFastValue( token , level - 1 ) ;
			else switch( token )
			{
				case 1 :
					result = ProgressionTable ;
					break ;
				case 2 :
					result = AtomicProgression ;
					break ;
				case 3 :
					result = TimeToEndOfDelivery ;
					break ;
				case 4 :
					result = IsAtomicOrder ;
					break ;
				case 5 :
					result = CanCancelOrder ;
					break ;
				case 6 :
					result = AutoCompleteOrder ;
					break ;
				case 7 :
					result = AutoClaimOrder ;
					break ;
				case 8 :
					result = _RealSharedDelayAfterClaim ;
					break ;
				case 9 :
					result = SharedDelayAfterClaim ;
					break ;
				case 10 :
					result = __SharedCooldown ;
					break ;
				case 11 :
					result = DelayAfterCompletion ;
					break ;
				case 12 :
					result = EnableSharedCooldown ;
					break ;
				default :
					throw new Ixtarex.Aspects.FastAccessException( token ) ;
			}
			return result ;
		}
/// <summary>
/// Returns the token for a property key. Names of this class map to 1 to 12 with the level packed
/// into the top bits, so "__SharedCooldown" at level 2 gives 10 | (2 &lt;&lt; 24) = 33554442.
/// Unknown names go to OrderComponent one level higher. Synchronized locks on the type, so the map
/// is built once.
/// </summary>
[ System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized ) ]
protected static int jcb( Ixtarex.Aspects.FastTokenKey fastTokenKey , int level )
{
	if( __FastAccessMap == null )
		__FastAccessMap = new Dictionary< Ixtarex.Aspects.FastTokenKey , int >( 12 )
		{
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "ProgressionTable" ) , 1 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "AtomicProgression" ) , 2 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "TimeToEndOfDelivery" ) , 3 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "IsAtomicOrder" ) , 4 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "CanCancelOrder" ) , 5 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "AutoCompleteOrder" ) , 6 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "AutoClaimOrder" ) , 7 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "_RealSharedDelayAfterClaim" ) , 8 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "SharedDelayAfterClaim" ) , 9 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "__SharedCooldown" ) , 10 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "DelayAfterCompletion" ) , 11 } ,
			{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Gameplay.Buildings.Orders.AtomicComponent" , "EnableSharedCooldown" ) , 12 }
		} ;
	int result ;
	if( ! __FastAccessMap.TryGetValue( fastTokenKey , out result ) )
		result = Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.GetFastAccessToken( fastTokenKey , level + 1 ) ;
	else
		result |= ( level << 24 ) ;
	return result ;
}
		#endregion
	}
}
