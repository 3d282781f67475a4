/*
 * Controls the collect-available bubble of a fuel depot order building, showing it only while the
 * event manager's active event is in progress. On activation, the current event state is applied
 * immediately, and later changes arrive through the manager's state-change event. RequiresBubble
 * reports true as soon as any order can be claimed. When no order can be claimed, it schedules a
 * recheck near the earliest order cooldown end, waiting at most 30 seconds. ClearOrder totals the
 * tokens held by completed orders and then empties the order list.
 */
using Game.UI;
using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Attributes;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
namespace Game.Components.Gameplay.Buildings.Orders
{
    [Component("Buildings/Orders/")]
    [Scriptable]
    public class FuelDepotComponent : AtomicComponent, IFastAccess
    {
        /// <summary>
        /// Mirrors whether the active event is in progress. It gates the collect bubble and is
        /// false when there is no event.
        /// </summary>
        bool _hasActifEvent = false;
        protected override bool _checkTleStateChange { get => false; }
        public override void OnActivate()
        {
            EventManagerComponent.SafeLoader.OnClientLoad(eMgr =>
            {
                // The current event is applied at once, because the subscription only reports
                // later changes.
                OnEventStateChange(eMgr, eMgr.ActiveEvent, EventComponent.EEventState.None);
                // Removing before adding keeps a single subscription if activation happens more
                // than once.
                eMgr.OnStateChanged -= OnEventStateChange;
                eMgr.OnStateChanged += OnEventStateChange;

            });

        }
        public override void OnDeactivate()
        {
            if (EventManagerComponent.SafeLoader.Client != null)
            {
                EventManagerComponent.SafeLoader.Client.OnStateChanged -= OnEventStateChange;
            }
            // Deactivation resets the flag, clears the bubble and drops any pending recheck.
            _hasActifEvent = false;
            BubbleManager.SetBubble(this, null);
            CancelUpdate(_updateOrderCollectAvailable);
            base.OnDeactivate();
        }
        void OnEventStateChange(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            _hasActifEvent = ev?.IsInProgress ?? false;
            UpdateBubble(EBubbleType.OrderCollectAvailable);
        }
        protected override bool RequiresBubble(EBubbleType type)
        {
            if (_hasActifEvent && type == EBubbleType.OrderCollectAvailable && Orders != null)
            {
                // Any earlier recheck is cancelled on each evaluation, so at most one is pending.
                CancelUpdate(_updateOrderCollectAvailable);
                var endTime = DateTime.MaxValue;
                // The loop iterates over a null-free copy of the orders.
                foreach (var order in Orders.Where(o => o != null).ToList())
                {
                    if (order.CanClaim())
                    {
                        // The method returns as soon as one order is claimable, without scheduling
                        // a recheck.
                        return true;
                    }
                    else if (order.State == EOrderState.Completed && order.IsOnCooldown)
                    {
                        // This keeps the earliest end time among completed orders still on
                        // cooldown.
                        if (order.EndTime < endTime) endTime = order.EndTime;
                    }
                }
                if (endTime.IsFutur())
                {
                    // The delay is in seconds, clamped between 0 and 30. A cooldown ending in 90
                    // seconds is rechecked after 30, and the check then reschedules itself.
                    ScheduleUpdate(GameMath.Clamp((float)(endTime - ServerTime.Now).TotalSeconds, 0f, 30f), _updateOrderCollectAvailable);
                }
            }
            // Without an active event, or with no claimable order, the decision is left to the
            // base class.
            return base.RequiresBubble(type);
        }
        void _updateOrderCollectAvailable()
        {
            UpdateBubble(EBubbleType.OrderCollectAvailable);
        }
        //Ne pas utiliser en usage normal. Pour Carstudio
        public ITokenTable ClearOrder()
        {
            // Completed claimable orders contribute their rewards, and completed unclaimable ones
            // contribute their recipe. Orders in any other state add nothing.
            BaseTokenTable totalTokens = new BaseTokenTable();
            foreach (var ord in Orders)
            {
                if (ord.State == EOrderState.Completed)
                {
                    if (ord.CanClaim())
                    {
                        ord.Rewards.ForEach(t => totalTokens.Add(t.Token, t.Amount));
                    }
                    else
                    {
                        ord.Recipe.ForEach(t => totalTokens.Add(t.Token, t.Amount));
                    }
                }
            }
            // The list is emptied regardless of the state of each order.
            __Orders = new List<OrderComponent.SlimOrder>();
            return totalTokens;
        }

        public override void OnStop()
        {
            // The bubble is cleared on stop, just as it is on deactivation.
            BubbleManager.SetBubble(this, null);
            base.OnStop();

        }
    }
}
