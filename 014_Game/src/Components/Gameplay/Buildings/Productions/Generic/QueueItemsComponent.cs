using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using static Game.Utils.Scheduler;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions.Generic
{
    [Component("Buildings/Productions/", true)]
    [Scriptable]
    public abstract class QueueItemsComponent : ItemsComponent
    {
        // QueueItemsComponent keeps no fast-access member: lookups go on to ItemsComponent at the same level.
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) => ItemsComponent.GetFastAccessToken(fastTokenKey, level);

        protected override bool ShowEmptyWorkSlots => true;

        protected QueueItemsComponent(Data.Building.EType type) : base(type)
        {
        }

        /// <summary>
        /// Only the head of the queue has a timer, so any older schedule on it is cancelled before
        /// a new one is set.
        /// </summary>
        private void _PlanUpdate()
        {
            if (IsOperational && Started)
            {
                var item = WorkItems.FirstOrDefault();
                if (item != null)
                {
                    CancelUpdate(ref item.updateId);

                    // An assigned but unstarted head item gets no timer until it is started.
                    if (item.IsStarted)
                        item.updateId = ScheduleUpdate(item.EndTime, _CompleteItem);
                }
            }
        }

        private void _CancelUpdate() => CancelUpdate(_CompleteItem);

        /// <summary>
        /// After the head completes, the next item becomes the head and needs its own timer.
        /// </summary>
        private void _CompleteItem()
        {
            _CompleteFirstItem();
            _PlanUpdate();
        }

        private void _CompleteFirstItem()
        {
            var target = WorkItems.FirstOrDefault();
            if (target == null)
                return;

            if (!target.IsStarted)
                return;

            if (!target.IsDone)
                return;

            // With a full pickup queue the done item stays in place and blocks the queue until it
            // is called again.
            if (!HasRoomInPickupQueue)
                return;

            // Read before MoveToPickup, because the move clears the slot and the next item's start
            // must line up with this end time.
            var time = target.EndTime;
            var completedToken = target.Token;
            MoveToPickup(target, true);
            RaiseTokenCompleted(completedToken);

            // The slot still holds a token after the move when a queued item shifted into it; it
            // starts at the old end time, not now, so time that ran offline is counted.
            if (!target.IsEmpty)
            {
                target.Start(time);
                RaiseTokenStarted(target.Token);
            }

            UpdateWorkState();
            RaiseWorkProgress();

            // auto-claim pickup item
            var pickup = PickupItems.FirstOrDefault(i => i.AutoClaim);
            if (pickup != null)
            {
                // Only one auto-claimed item is claimed per completion.
                ClaimToken(pickup.Index);
                pickup.AutoClaim = false;
            }
        }

        protected override void StartItem(Item item, DateTime? startTime = null, bool restart = false)
        {
            //Only the first item in the queue is worked
            if (item.Index == 0)
            {
                base.StartItem(item, startTime, restart);
                _PlanUpdate();
                UpdateWorkState();
            }
        }

        internal override ITokenTable RemoveIf(Predicate<Token> predicate)
        {
            if (predicate != null)
            {
                var removedTokens = new BaseTokenTable();
                bool needPump = false;
                // The loop is bounded by the item count, not by empty slots; i is stepped back
                // after a removal so the item shifted into slot i is tested too.
                for (int i = 0; i < WorkItems.Count; i++)
                {
                    var item = WorkItems[i];
                    if (predicate(item.Token))
                    {
                        var time = item.EndTime;
                        removedTokens.Add(item.Token, 1);

                        //Move next item (if any) to current index and clear it
                        for (int j = item.Index + 1, count = WorkItems.Count; j < count; j++)
                        {
                            WorkItems[j].MoveTo(WorkItems[j-1]);
                        }
                        // Only a removed head restarts, and it uses the removed item's end time,
                        // so the next item keeps its place on the timeline.
                        if (i == 0 && !item.IsEmpty)
                        {
                            item.Start(time);
                        }

                        needPump = true;
                        i--;
                    }
                }

                if (needPump)
                {
                    UpdateWorkState();
                    RaiseWorkProgress();
                }
                // Tokens removed by the base class are added to the ones taken from the work
                // queue.
                removedTokens.Add(base.RemoveIf(predicate));
                return removedTokens;
            }
            // A null predicate removes nothing and returns null, not an empty table.
            return null;
        }

        /// <summary>
        /// The index argument is ignored; the token always goes into the first empty slot.
        /// </summary>
        private async Task<RequestResponse> _StartToken(string tokenId, int index_ignored)
        {
            if (!IsOperational)
                return RespondError(new NonOperationalGameError(this));

            if (!IsPowered)
                return RespondError(new SimpleGameError("menu.production_no_power"));

            if (!CanQueueWork)
                return RespondError(new SimpleGameError("menu.production_queue_full"));

            var token = tokenId.ToToken();
            if (token == null)
                return RespondError(new GameError());

            // Checked before the withdraw so that no cost is taken when there is no slot.
            var item = WorkItems.FirstOrDefault(i => i.IsEmpty);
            if (item == null)
                return RespondError(new SimpleGameError(CanUpgradeWorkQueue ? "menu.slots_full" : "menu.slots_full_no_upgrades"));

            if (Inventory == null)
                return RespondError(new GameError());

            // run server request BEFORE assigning the item, so if it fails, production isn't started and client can stay in-sync
            var opContext = new InventoryComponent.OperationContext(
                token.Recipe.TokenList,
                InventoryComponent.OperationContext.EReason.Production,
                InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                origin: GameObject,
                otherReason: null 
            );

            var opResult = await Inventory.WithdrawAsync(opContext);
            if (!opResult.IsSuccess)
                return base.RespondError();

            // The head may have been completed while the withdrawal waited on the player, which
            // frees an earlier slot than the one found above.
            item = WorkItems.FirstOrDefault(i => i.IsEmpty) ?? item;
            // A slot past the head only stores the token here, because StartItem runs the timer
            // only for index 0.
            item.Assign(tokenId);
            StartItem(item);
            RaiseWorkProgress();

            RaiseTokenQueued(token);
            // Only a token that lands at the head counts as started; queued ones raise Started
            // later when they are promoted.
            if (item.Index == 0)
                RaiseTokenStarted(token);
            return new RequestResponse();
        }

        public override Task StartTokenAsync(Token token, int index = -1) => RunOrQueueAsync(() => _StartToken(token?.Id, index));

        private async Task<RequestResponse> _SkipToken(int index)
        {
            if (!IsOperational)
                return RespondError(new NonOperationalGameError(this));

            if (!IsPowered)
                return RespondError(new SimpleGameError("menu.production_no_power"));

            if (!CanSkipWork)
                return RespondError(new GameError());

            if (!WorkItems.TryGet(index, out var item) || item == null)
                return RespondError(new GameError());

            if (!item.IsStarted || item.IsDone)
                return RespondError(new GameError());

            if (Inventory == null)
                return RespondError(new GameError());

            // run server request BEFORE assigning the item, so if it fails, production isn't affected and client can stay in-sync
            var opContext = new InventoryComponent.OperationContext(
                CalcCostToSkipWork(item.Token, item.Index),
                InventoryComponent.OperationContext.EReason.Production,
                InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                origin: GameObject,
                otherReason: item.Token,
                trackName: InventoryComponent.OperationContext.TRACK_PRODUCTION_SKIPTIMER
            );

            var opResult = await Inventory.WithdrawAsync(opContext);
            if (!opResult.IsSuccess)
                return base.RespondError();

            // Setting the end time to now lets the new timer fire at once; AutoClaim then sends
            // the item to the player without a pickup tap.
            item.EndTime = ServerTime.Now;
            item.AutoClaim = true;
            _PlanUpdate();
            RaiseWorkSkip();

            return new RequestResponse();
        }

        public override void SkipToken(int index = -1) => RunOrQueue(() => _SkipToken(index));

        public override Task SkipTokenAsync(int index = -1) => RunOrQueueAsync(() => _SkipToken(index));

        public override void OnPostStart()
        {
            base.OnPostStart();
            _PlanUpdate();
        }

        public override void OnStop()
        {
            // Cancelled before base.OnStop so that no completion callback runs on a stopped
            // component.
            _CancelUpdate();
            base.OnStop();
        }
    }
}
