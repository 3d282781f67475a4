/*
 * Runs a production building whose work slots progress in parallel, each slot item with its own
 * completion timer. Start and skip requests are checked, paid for through an inventory withdrawal,
 * and only then change the slot and re-plan its timer. When a timer fires, a finished item moves
 * to the pickup queue and may be claimed at once if it was skipped. Timers are planned after
 * OnPostStart and cancelled in OnStop. A static token map lets the two overridden properties be
 * read by number, and other keys and levels are handed to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions.Generic {
    [Component("Buildings/Productions/")]
    [Scriptable]
    public abstract class ParallelItemsComponent : ItemsComponent, IFastAccess {
        /// <summary>
        /// Always display all empty slots just out of the ProductionBuilding.
        /// </summary>
        protected override bool ShowEmptyWorkSlots => true;

        /// <summary>
        /// Mark ParallelProductionBuilding as "Parallel". It can also be "Sequential".
        /// </summary>
        public override bool IsParallel => true;

        protected ParallelItemsComponent( Building.EType type ) : base( type ) {}

        #region Timer Handling

        /// <summary>
        /// Re-plans every slot; it only takes effect once the component is operational and started,
        /// which is why OnPostStart calls it.
        /// </summary>
        private void _PlanUpdates() {
            WorkItems.ForEach( i => _PlanItemUpdate( i ) );
        }

        /// <summary>
        /// Each item's updateId is passed by reference, so the field stored on the item is the one
        /// handed to CancelUpdate.
        /// </summary>
        private void _CancelUpdates() {
            WorkItems.ForEach( i => CancelUpdate( ref i.updateId ) );
        }

        /// <summary>
        /// Plan when this item to be completed.
        /// </summary>
        private void _PlanItemUpdate( Item item ) {
            // Without both flags no timer is set at all, so timers for existing items depend on
            // the later call from OnPostStart.
            if ( !( IsOperational && Started ) )
                return;

            // Cancelling first keeps at most one pending callback per item, so a skip that moves
            // EndTime replaces the old timer instead of adding a second one.
            CancelUpdate( ref item.updateId );
			// Empty or unstarted items are left with no timer.
			if ( item.IsStarted )
				item.updateId = ScheduleUpdate( item.EndTime, () => _CompleteItem( item ) );
        }

        /// <summary>
        /// Complete single item.
        /// </summary>
        private void _CompleteItem( Item item ) {
            if ( item == null )
                return;

            // Not yet ready.
            if ( !item.IsStarted )
                return;
            if ( !item.IsDone )
                return;

            // We cannot pickup, continue next time.
            if ( !HasRoomInPickupQueue )
                return;

            // The token is read before the move so the completed event gets the token this slot
            // held.
            var newToken = item.Token;
            MoveToPickup( item, false );
            RaiseTokenCompleted( newToken );

            UpdateWorkState();
            RaiseWorkProgress();

            // AutoClaim is set by _SkipToken, so a skipped item is claimed as soon as it reaches
            // pickup; only the first flagged pickup item is claimed per completion, and its flag
            // is then cleared.
            var autoClaimItem = PickupItems.FirstOrDefault( i => i.AutoClaim );
            if ( autoClaimItem != null ) {
                ClaimToken( autoClaimItem.Index );
                autoClaimItem.AutoClaim = false;
            }
        }

        #endregion

        /// <summary>
        /// Schedules the slot's completion after the base start has set it up, then refreshes the
        /// work state.
        /// </summary>
        protected override void StartItem( Item item, System.DateTime? startTime = null, bool restart = false ) {
            base.StartItem( item, startTime, restart );
            _PlanItemUpdate( item );
            UpdateWorkState();
        }

        #region ITokenContainer Implementations

        /// <summary>
        /// A null predicate returns null and leaves the base untouched; otherwise each matching
        /// slot adds its token with count 1, is cleared, and the base removals are merged into the
        /// same table.
        /// </summary>
        internal override ITokenTable RemoveIf( System.Predicate<Token> predicate ) {
            if ( predicate != null ) {
                var removedItems = new BaseTokenTable();
                var hasChanges = false;

                foreach ( var item in WorkItems ) {
                    if ( predicate( item.Token ) ) {
                        removedItems.Add( item.Token, 1 );
                        item.Clear();
                        UpdateWorkState();

                        hasChanges = true;
                    }
                }

                // Progress is raised once for the whole pass, not once per cleared slot.
                if ( hasChanges ) {
                    RaiseWorkProgress();
                }

                removedItems.Add( base.RemoveIf( predicate ) );
                return removedItems;
            }

            return null;
        }

        #endregion

        #region Work Handling - Start

        /// <summary>
        /// Checks run in order and the first failure returns its error; an index of -1 becomes the
        /// first empty slot, and if none exists -1 fails TryGet and gives a slots-full message that
        /// depends on CanUpgradeWorkQueue.
        /// </summary>
        private async Task<RequestResponse> _StartToken( string tokenId, int index ) {
            if ( !IsOperational )
                return RespondError( new NonOperationalGameError( this ) );
            if ( !IsPowered )
                return RespondError( new SimpleGameError( "menu.production_no_power" ) );

            if ( !CanQueueWork )
                return RespondError( new SimpleGameError( "menu.production_queue_full" ) );

            var token = tokenId.ToToken();
            if ( token == null )
                return RespondError( new GameError() );

            if ( index == -1 )
                index = WorkItems.FirstOrDefault( i => i.IsEmpty )?.Index ?? -1;
            if ( !WorkItems.TryGet( index, out var item ) || item == null )
                return RespondError( new SimpleGameError( CanUpgradeWorkQueue ? "menu.slots_full" : "menu.slots_full_no_upgrades" ) );
            if ( !item.IsEmpty )
                return RespondError();

            if ( Inventory == null )
                return RespondError( new GameError() );

            var opContext = new InventoryComponent.OperationContext(
                token.Recipe.TokenList,
                InventoryComponent.OperationContext.EReason.Production,
                origin: GameObject
            );

            // The slot is assigned only after the recipe cost is withdrawn, so a failed payment
            // leaves it empty.
            var opResult = await Inventory.WithdrawAsync( opContext );
            if ( !opResult.IsSuccess )
                return RespondError();

            // StartItem plans the timer, and the queued and started events follow in that order.
            item.Assign( tokenId );
            StartItem( item );
            RaiseWorkProgress();
            RaiseTokenQueued( token );
            RaiseTokenStarted( token );

            return new RequestResponse();
        }

        public override Task StartTokenAsync( Token token, int index = -1 ) // If index is -1, the incoming recipe will be added at first empty item from WorkItems.
		{
            return RunOrQueueAsync( () => _StartToken( token?.Id, index ) );
        }

        #endregion

        #region Work Handling - Skip

        /// <summary>
        /// Uses the same operational and power checks as starting, then requires skipping to be
        /// allowed and the slot to be in range.
        /// </summary>
        private async Task<RequestResponse> _SkipToken( int index ) {
            if ( !IsOperational )
                return RespondError( new NonOperationalGameError( this ) );
            if ( !IsPowered )
                return RespondError( new SimpleGameError( "menu.production_no_power" ) );

            if ( !CanSkipWork )
                return RespondError( new GameError() );

            if ( !WorkItems.TryGet( index, out var item ) || item == null )
                return RespondError( new GameError() );

            // A done item is only waiting for pickup, so there is nothing left to skip.
            if ( item.IsEmpty || item.IsDone )
                return RespondError( new InternalGameError( "Slot is empty or already flagged as done." ) );

            if ( Inventory == null )
                return RespondError( new GameError() );

            // The price comes from CalcCostToSkipWork for this token and slot, and the token is
            // passed on as the withdrawal's other reason.
            var opContext = new InventoryComponent.OperationContext(
                CalcCostToSkipWork( item.Token, item.Index ),
                InventoryComponent.OperationContext.EReason.Production,
                origin: GameObject,
                otherReason: item.Token,
                trackName: InventoryComponent.OperationContext.TRACK_PRODUCTION_SKIPTIMER
            );

            var opResult = await Inventory.WithdrawAsync( opContext );
            if ( !opResult.IsSuccess )
                return RespondError();

            // Moving EndTime to now and re-planning makes the timer due at once, and AutoClaim
            // lets _CompleteItem claim the item right away.
            item.EndTime = ServerTime.Now;
            item.AutoClaim = true;
            _PlanItemUpdate( item );
            RaiseWorkSkip();

            return new RequestResponse();
        }

        /// <summary>
        /// Shares _SkipToken with SkipTokenAsync; this one does not hand back the task.
        /// </summary>
        public override void SkipToken( int index = -1 ) {
            RunOrQueue( () => _SkipToken( index ) );
        }

        public override Task SkipTokenAsync( int index = -1 ) {
            return RunOrQueueAsync( () => _SkipToken( index ) );
        }

        #endregion


        /// <summary>
        /// Planning comes after the base call, since _PlanItemUpdate skips every item until Started
        /// holds.
        /// </summary>
        public override void OnPostStart() {
            base.OnPostStart();

            _PlanUpdates();
        }

        /// <summary>
        /// Timers are cancelled before the base stop so no completion callback is left pending.
        /// </summary>
        public override void OnStop() {
            _CancelUpdates();

            base.OnStop();
        }

        /// <summary>
        /// Built lazily by GetFastAccessToken and shared by all instances.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue( int token, int level, object value ) => SetFastValue( token, level, value );
        object IFastAccess.GetFastValue( int token, int level ) => GetFastValue( token, level );
        /// <summary>
        /// A nonzero level is passed down one class with level - 1; level 0 stores nothing here.
        /// </summary>
        protected new void SetFastValue( int token, int level, object value )
        {
               if( level != 0) base.SetFastValue( token, level - 1, value );
               else { int fastTKey = token; }

        }

        /// <summary>
        /// At level 0, tokens 1 and 2 return the two overridden properties, and any other token
        /// throws FastAccessException.
        /// </summary>
        protected new object GetFastValue( int token, int level )
        {
            return level != 0 ? base.GetFastValue( token, level - 1 )
 : token switch
            {

1  => ShowEmptyWorkSlots,
2  => IsParallel,
_ => throw new FastAccessException( token )
            };
        }

        /// <summary>
        /// Synchronized on a static method locks the type, so two callers cannot both build the
        /// map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level )
        {
            __FastAccessMap ??= new Dictionary<FastTokenKey, int>()
               {
                   { new("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ParallelItemsComponent","ShowEmptyWorkSlots"),1},
                   { new("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ParallelItemsComponent","IsParallel"),2},

               };
            // A key not found here is looked up in ItemsComponent with level + 1; a found key gets
            // the level in bits 24 and up, e.g. IsParallel found at level 1 gives 2 | (1 << 24) =
            // 16777218.
            if ( !__FastAccessMap.TryGetValue( fastTokenKey, out var token ) )
               token = ItemsComponent.GetFastAccessToken( fastTokenKey, level + 1 );
            else token |= level << 24;

            return token;
        }
    }
}
