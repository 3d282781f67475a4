/*
 * Shows or hides its game object depending on whether the order at one list position is in any of
 * a set of flagged states.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.Buildings.Orders.Generic
{
    [KeepInHeadlessMode(false)]
    [Component("VisualFilters/", false)]
    public class VisualEnableOnOrderState : Component
    {
        public int Index { get; set; }
        /// <summary>
        /// Used as a bit mask: the object is enabled when the effective state shares any bit with
        /// it.
        /// </summary>
        public OrderComponent.EOrderState StatesToActivate { get; set; }

        public void UpdateVisibility(IList<OrderComponent.Order> orders)
        {
            // Stays Locked when TryGet yields no order at Index.
            var state = OrderComponent.EOrderState.Locked;
            OrderComponent.Order order;
            if (orders.TryGet(Index, out order))
            {
                state = order.State;
                state = order.IsFulfillable ? OrderComponent.EOrderState.Fulfillable : state;
                // Later assignments win, so Cancelled outranks Fulfillable, which outranks the
                // order's own State.
                state = order.WasCancelled ? OrderComponent.EOrderState.Cancelled : state;
            }
            base.GameObject.Enabled = (state & StatesToActivate) != 0;
        }
    }
}
