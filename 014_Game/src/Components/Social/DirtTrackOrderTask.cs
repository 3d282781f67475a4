using System;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Data.Economy;
using Game.Data;
using Game.Utils;
using Ixtarex.Aspects;
using Game.Components.Gameplay.Buildings.Orders;

namespace Game.Components.Social
{
    [FastAccess]
    public class DirtTrackOrderTask : DirtTrackBaseTask
    {
        /// <summary>
        /// Fills the localized description with the goal count.
        /// </summary>
        public override string Desc => Data?.DescriptionID.LocString(GoalQuantity);

        public DirtTrackOrderTask()
        {
        }

        public DirtTrackOrderTask(GameComponent owner, CompetitionLeague league,
                                CompetitionDifficulty difficulty, CompetitionTask data,
                                Random rng, bool available) : base(owner, league, difficulty, data, rng, available)
        {
            // The rolled points are truncated to a whole number of orders, then recomputed so
            // points match the goal exactly. For example, 250 points with a multiplier of 100
            // gives a goal of 2, points of 200, and a duration of 7200 seconds.
            GoalQuantity = Points / (int)data.QtyMultiplier;
            Points = GoalQuantity * (int)data.QtyMultiplier;

            // Replaces the rolled duration with one hour per order, overriding any value set in
            // the base constructor.
            Duration = GoalQuantity * 3600;

            // This static switch leaves the task one order short of completion.
            if (DirtTrackComponent.EasyTask)
            {
                CurrentQuantity = GoalQuantity - 1;
            }
        }

        public override void Start()
        {
            base.Start();

            (Owner as DirtTrackComponent).TruckOrdersComponent.OnOrderCompleted -= OnOrderCompletedEvent;
            (Owner as DirtTrackComponent).TruckOrdersComponent.OnOrderCompleted += OnOrderCompletedEvent;
        }

        public override void Resume()
        {
            base.Resume();

            if ((Owner as DirtTrackComponent)?.TruckOrdersComponent != null)
            {
                (Owner as DirtTrackComponent).TruckOrdersComponent.OnOrderCompleted -= OnOrderCompletedEvent;
                (Owner as DirtTrackComponent).TruckOrdersComponent.OnOrderCompleted += OnOrderCompletedEvent;
            }
        }

        public override void Stop()
        {
            if ((Owner as DirtTrackComponent)?.TruckOrdersComponent != null)
            {
                (Owner as DirtTrackComponent).TruckOrdersComponent.OnOrderCompleted -= OnOrderCompletedEvent;
            }

            base.Stop();
        }

        /// <summary>
        /// Each completed order whose owner is an AtomicComponent counts as one; other orders are
        /// ignored.
        /// </summary>
        private void OnOrderCompletedEvent(OrderComponent.IOrder order)
        {
            if (order.Owner is AtomicComponent trckOrder)
            {
                IncreaseQuantity(1);
            }
        }

    }  // DirtTrackOrderTask

}  // namespace Game.Components.Social
