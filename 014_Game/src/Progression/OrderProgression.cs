/*
 * Turns completed orders at one building type into task progress. OrderTaskInfo listens to the
 * static order-completed event while active and ignores orders from other buildings or after
 * completion. Its hint is the first map building that is an OrderComponent with the matching ID.
 * OrderDeliveryTaskInfo counts deliveries; OrderTimedDeliveryTaskInfo counts only deliveries
 * inside a sliding time window.
 */
using System;
using System.Linq;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Progression
{
    [Serializable]
    public abstract class OrderTaskInfo : BuildingTaskInfo
    {
        protected override void OnActivate() {
            base.OnActivate();
            OrderComponent.OnOrderCompletedGlobal += _OnOrderCompleted;
        }

        protected override void OnDeactivate() {
            OrderComponent.OnOrderCompletedGlobal -= _OnOrderCompleted;
            base.OnDeactivate();
        }
        
        protected override BuildingComponent CalcHint() => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b is OrderComponent && b.Data.Id == BuildingID);

        void _OnOrderCompleted(OrderComponent orderCmp, OrderComponent.IOrder order) {
            if (!IsCompleted && orderCmp.Data.Id == BuildingID)
                OrderCompleted(order);
        }

        protected virtual void OrderCompleted(OrderComponent.IOrder order) {}
    }

    [Serializable]
    public class OrderDeliveryTaskInfo : OrderTaskInfo, IDailyTask
    {
        private int counter = 0;

        [SerializeIgnore]
        public int Counter { get => counter; set => counter = value; }

        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.order_delivery").LocString(Building?.Name, TotalAmount);

        protected override void OrderCompleted(OrderComponent.IOrder order) {
            // Example: TotalAmount 3; the third delivery makes counter 3, fails the test and
            // completes, with the assignment holding the counter at the cap.
            if (++counter < TotalAmount) {
                Progress();
            } else {
                counter = TotalAmount;
                Complete();
            }
        }
    }

    [Serializable]
    public class OrderTimedDeliveryTaskInfo : OrderTaskInfo {
        public override int CurrentAmount => _GetCounter();
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.timed_order_delivery").LocString(Building?.Name, TotalAmount, Minutes);

        public int Seconds => Data.ParamAmount2;
        /// <summary>
        /// Integer division: 90 seconds shows as 1 minute.
        /// </summary>
        public int Minutes => Seconds / 60;
        /// <summary>
        /// Window start, Seconds before the current server time; recomputed on each read.
        /// </summary>
        public DateTime Start => ServerTime.Now.AddSeconds(-Seconds);

        public Timestamps timestamps = new Timestamps();

        /// <summary>
        /// Reading CurrentAmount also trims the stored timestamps, so the shown amount falls as old
        /// deliveries leave the window.
        /// </summary>
        int _GetCounter() {
            timestamps.TrimEarlier(Start);
            return timestamps.Count;
        }
        
        protected override void OrderCompleted(OrderComponent.IOrder order) {

            // Example: Seconds 600, TotalAmount 3; deliveries at 0, 4 and 9 minutes complete the
            // task, but with deliveries at 0, 4 and 11 minutes the first is trimmed and only 2
            // count.
            timestamps.Add(ServerTime.Now);
            var count = _GetCounter();
            if (count >= TotalAmount) {
                Complete();
            } else {
                Progress();
            }
        }
    }
}
