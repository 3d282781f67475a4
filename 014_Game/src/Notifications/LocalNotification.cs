/*
 * Works out when a local notification should fire, from the player's buildings and reward
 * calendars. The LocalNotification constructor picks one trigger object from the notification
 * type. GetNextDate or GetNextDelay then asks that trigger for either an absolute UTC date or a
 * delay from now. Most triggers narrow the buildings by ID, else by type, else take all of them,
 * and then scan for the soonest time; AllProductionComplete takes the latest. DateTime.MinValue
 * and TimeSpan.MinValue mean "nothing to schedule", and the getters also return them when the
 * notification is disabled or falls inside MinDelay.
 */
using Game.Components.PlayerProfile;

namespace Game.Notifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Data;
    using Ixtarex;
    using Components;
    using Components.Gameplay.Buildings;
    using Components.Gameplay.Buildings.Generic;
    using Components.Gameplay.Buildings.Orders.Generic;
    using Components.Gameplay.Buildings.Productions.Generic;
    using Utils;

    /// <summary>
    /// Holds info relatif to notification id, expired, delay, etc.
    /// </summary>
    internal class LocalNotification
    {
        /// <summary>
        /// Assigned once in the constructor; its Type decides which of the two trigger fields gets
        /// filled.
        /// </summary>
        public LocalNotificationData data { get; private set; }

        public TimeSpan Offset { get; set; }

        /// <summary>
        /// CreateTrigger sets at most one of these two fields. If the type has no case in the
        /// switch, both stay null and both getters return their MinValue result.
        /// </summary>
        private TriggerNotificationAtDate _triggerAtDate;
        private TriggerNotificationInDelay _triggerInDelay;

        public LocalNotification(LocalNotificationData data)
        {
            this.data = data;
            CreateTrigger(data);
        }

        /// <summary>
        /// Returns the trigger's date only if it is at least MinDelay seconds after now. For
        /// example, with MinDelay 60, a date 30 s ahead gives DateTime.MinValue. A trigger that
        /// itself returns MinValue also fails the check. Returns MinValue when the trigger is a
        /// delay trigger.
        /// </summary>
        public DateTime GetNextDate(IEnumerable<BuildingComponent> buildings)
        {
            if (data.Enabled && _triggerAtDate != null)
            {
                DateTime date = _triggerAtDate.GetNextEndDate(data, buildings);
                if (date >= DateTime.UtcNow + TimeSpan.FromSeconds(data.MinDelay))
                {
                    return date;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Same idea as GetNextDate, but it compares the delay directly with MinDelay.
        /// TimeSpan.MinValue from the trigger, or no delay trigger at all, falls through to
        /// TimeSpan.MinValue.
        /// </summary>
        public TimeSpan GetNextDelay(IEnumerable<BuildingComponent> buildings)
        {
            if (data.Enabled && _triggerInDelay != null)
            {
                TimeSpan delay = _triggerInDelay.GetNextDelay(data, buildings);
                if (delay >= TimeSpan.FromSeconds(data.MinDelay))
                {
                    return delay;
                }
            }
            return TimeSpan.MinValue;
        }

        /// <summary>
        /// Create the object to determine the target time.
        /// </summary>
        /// <param name="data"></param>
        private void CreateTrigger(LocalNotificationData data)
        {
            // OrderReady and the three Retention types produce delay triggers; every other listed
            // type produces a date trigger.
            switch (data.Type)
            {
                case LocalNotificationData.EType.ProductionComplete:
                    _triggerAtDate = new ProductionComplete();
                    break;
                case LocalNotificationData.EType.AllProductionComplete:
                    _triggerAtDate = new AllProductionComplete();
                    break;
                case LocalNotificationData.EType.BuildingReady:
                    _triggerAtDate = new BuildingReady();
                    break;
                case LocalNotificationData.EType.OrderReady:
                    _triggerInDelay = new OrderReady();
                    break;
                case LocalNotificationData.EType.OrderStarts:
                    _triggerAtDate = new OrderStarts();
                    break;
                case LocalNotificationData.EType.OrderEnds:
                    _triggerAtDate = new OrderEnds();
                    break;
                case LocalNotificationData.EType.Retention:
                    _triggerInDelay = new Retention();
                    break;
                case LocalNotificationData.EType.RetentionKeys:
                    _triggerInDelay = new RetentionKeys();
                    break;
                case LocalNotificationData.EType.RetentionUpgrade:
                    _triggerInDelay = new RetentionUpgrade();
                    break;
                case LocalNotificationData.EType.ShopRefresh:
                    _triggerAtDate = new ShopRefresh();
                    break;
                case LocalNotificationData.EType.CalendarReward:
                    _triggerAtDate = new CalendarReward();
                    break;
            }
        }
    }
    /// <summary>
    /// Finds the earliest upcoming reward across all of the player's calendars.
    /// </summary>
    class CalendarReward : TriggerNotificationAtDate
    {
        public DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            // If the world, the profile or the calendar component is missing, there is nothing to
            // schedule.
            GameRewardCalendarComponent calendar = GameDll.World?.GetPlayerProfile()?.GetComponent<GameRewardCalendarComponent>();
            if (calendar == null)
                return DateTime.MinValue;

            DateTime endDate = DateTime.MaxValue;
            // The time left is measured against ServerTime.Now, but the result is added to the
            // local DateTime.UtcNow, so the returned date is on the device clock.
            DateTime now = ServerTime.Now;

            foreach (var cal in calendar.PlayerCalendars)
            {
                TimeSpan endTime = calendar.TimeToNextReward(cal.CalendarID, now);
                DateTime date = DateTime.UtcNow + endTime;
                // Results of exactly -1 or 0 ticks are ignored, so they never become the soonest
                // date.
                if (endTime.Ticks != -1 && endTime.Ticks != 0 && date < endDate)
                {
                    endDate = date;
                }
            }

            // MaxValue here means no calendar contributed, and it is mapped to the shared "none"
            // value.
            return endDate == DateTime.MaxValue ? DateTime.MinValue : endDate;
        }
    }
    /// <summary>
    /// Gives the soonest refresh time among operational shops.
    /// </summary>
    class ShopRefresh : TriggerNotificationAtDate
    {
        public DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            List<ShopComponent> shops = new List<ShopComponent>();
            // A BuildingID takes precedence over a BuildingType. If neither is set, every
            // operational shop is considered.
            if (!string.IsNullOrEmpty(data.BuildingID))
            {
                shops = buildings.Where(b => b is ShopComponent && b.Stage.Operational && b.Data.Id == data.BuildingID).Select(b => b as ShopComponent).ToList();
            }
            else if (data.BuildingType != Data.Building.EType.UNKNOWN)
            {
                shops = buildings.Where(b => b is ShopComponent && b.Stage.Operational && b.Data.Type == data.BuildingType).Select(b => b as ShopComponent).ToList();
            }
            else
            {
                shops = buildings.Where(b => b is ShopComponent && b.Stage.Operational).Select(b => b as ShopComponent).ToList();
            }

            var endDate = DateTime.MaxValue;
            foreach (var order in shops)
            {
                // Refreshes inside MinDelay are skipped here, so a later shop can still be picked
                // instead of GetNextDate dropping the whole notification.
                if (order.NextRefresh < endDate && order.NextRefresh > DateTime.UtcNow + TimeSpan.FromSeconds(data.MinDelay))
                {
                    endDate = order.NextRefresh;
                }
            }

            var ret = endDate == DateTime.MaxValue ? DateTime.MinValue : endDate;
            return ret;
        }
    }

    /// <summary>
    /// Gives the time when every operational production building has finished. For example,
    /// buildings with 10 min and 25 min of work left give now + 25 min.
    /// </summary>
    class AllProductionComplete : TriggerNotificationAtDate
    {
        public DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            List<ProductionComponent> productions = buildings.Where(b => b is ProductionComponent && b.Stage.Operational).Select(b => b as ProductionComponent).ToList();

            // Starts at MinValue, so having no production buildings returns the "none" value
            // directly.
            DateTime maxTime = DateTime.MinValue;
            foreach (var order in productions)
            {
                DateTime date = DateTime.UtcNow + order.GetTotalWorkTimeLeft();
                if (date > maxTime)
                {
                    maxTime = date;
                }
            }

            return maxTime;
        }
    }

    /// <summary>
    /// Looks only at buildings that are not yet operational and gives the soonest end of their
    /// timers.
    /// </summary>
    class BuildingReady : TriggerNotificationAtDate
    {
        public DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            List<BuildingComponent> productions = new List<BuildingComponent>();
            if (!string.IsNullOrEmpty(data.BuildingID))
            {
                productions = buildings.Where(b => !b.Stage.Operational && b.Data.Id == data.BuildingID).ToList();
            }
            else if (data.BuildingType != Data.Building.EType.UNKNOWN)
            {
                productions = buildings.Where(b => !b.Stage.Operational && b.Data.Type == data.BuildingType).ToList();
            }
            else
            {
                productions = buildings.Where(b => !b.Stage.Operational).ToList();
            }

            var endDate = DateTime.MaxValue;
            foreach (var order in productions)
            {
                DateTime date = DateTime.UtcNow + order.GetTimerTimeLeft();
                // The check date > UtcNow leaves out timers with no time remaining.
                if (date < endDate && date > DateTime.UtcNow)
                {
                    endDate = date;
                }
            }

            var ret = endDate == DateTime.MaxValue ? DateTime.MinValue : endDate;
            return ret;
        }
    }

    /// <summary>
    /// Gives a fixed delay of TimeParam seconds as soon as any order in a matching operational
    /// order building is fulfillable. For example, a TimeParam of 3600 gives one hour. With no
    /// fulfillable order, it returns TimeSpan.MinValue.
    /// </summary>
    class OrderReady : TriggerNotificationInDelay
    {
        public TimeSpan GetNextDelay(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            List<OrderComponent> orders = new List<OrderComponent>();
            if (!string.IsNullOrEmpty(data.BuildingID))
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational && b.Data.Id == data.BuildingID).Select(b => b as OrderComponent).ToList();
            }
            else if (data.BuildingType != Data.Building.EType.UNKNOWN)
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational && b.Data.Type == data.BuildingType).Select(b => b as OrderComponent).ToList();
            }
            else
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational).Select(b => b as OrderComponent).ToList();
            }

            foreach (var order in orders)
            {
                foreach (OrderComponent.IOrder o in order.Orders)
                {
                    if (o.IsFulfillable)
                    {
                        return TimeSpan.FromSeconds(data.TimeParam);
                    }
                }
            }

            return TimeSpan.MinValue;
        }
    }

    /// <summary>
    /// Notification is ready at the given date
    /// </summary>
    class OrderStarts : TriggerNotificationAtDate
    {
        /// <summary>
        /// Gives the soonest EndTime among Waiting orders whose EndTime is still in the future.
        /// </summary>
        public DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            List<OrderComponent> orders = new List<OrderComponent>();
            if (!string.IsNullOrEmpty(data.BuildingID))
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational && b.Data.Id == data.BuildingID).Select(b => b as OrderComponent).ToList();
            }
            else if (data.BuildingType != Data.Building.EType.UNKNOWN)
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational && b.Data.Type == data.BuildingType).Select(b => b as OrderComponent).ToList();
            }
            else
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational).Select(b => b as OrderComponent).ToList();
            }

            var endDate = DateTime.MaxValue;
            foreach (var order in orders)
            {
                foreach (OrderComponent.IOrder o in order.Orders)
                {
                    if (o.State == OrderComponent.EOrderState.Waiting && o.EndTime > DateTime.UtcNow)
                    {
                        if (o.EndTime < endDate)
                        {
                            endDate = o.EndTime;
                        }
                    }
                }
            }

            var ret = endDate == DateTime.MaxValue ? DateTime.MinValue : endDate;
            return ret;
        }
    }
    /// <summary>
    /// Notification is ready at the given date
    /// </summary>
    class OrderEnds : TriggerNotificationAtDate
    {
        /// <summary>
        /// Fires TimeParam seconds before the soonest Ready order ends. For example, an EndTime of
        /// 18:00 with a TimeParam of 600 gives 17:50.
        /// </summary>
        public DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings)
        {
            List<OrderComponent> orders = new List<OrderComponent>();
            if (!string.IsNullOrEmpty(data.BuildingID))
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational && b.Data.Id == data.BuildingID).Select(b => b as OrderComponent).ToList();
            }
            else if (data.BuildingType != Data.Building.EType.UNKNOWN)
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational && b.Data.Type == data.BuildingType).Select(b => b as OrderComponent).ToList();
            }
            else
            {
                orders = buildings.Where(b => b is OrderComponent && b.Stage.Operational).Select(b => b as OrderComponent).ToList();
            }


            var endDate = DateTime.MaxValue;
            foreach (var order in orders)
            {
                foreach (OrderComponent.IOrder o in order.Orders)
                {
                    // Orders ending within TimeParam of now are skipped, because their lead time
                    // has already passed.
                    if (o.State == OrderComponent.EOrderState.Ready && o.EndTime > DateTime.UtcNow + TimeSpan.FromSeconds(data.TimeParam))
                    {
                        var d = o.EndTime - TimeSpan.FromSeconds(data.TimeParam);
                        if (d < endDate)
                        {
                            endDate = d;
                        }
                    }
                }
            }

            // No qualifying order leaves MaxValue, which is returned as MinValue.
            var ret = endDate == DateTime.MaxValue ? DateTime.MinValue : endDate;
            return ret;
        }
    }
}
