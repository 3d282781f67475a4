/*
 * Works out when a production notification should fire. It takes the matching production buildings
 * that are operational and finds the earliest time one of them finishes its remaining work.
 */
using System;
using System.Linq;

using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Data;

namespace Game.Notifications
{
    class ProductionComplete : TriggerNotificationAtDate
    {
        public DateTime GetNextEndDate(LocalNotificationData data, System.Collections.Generic.IEnumerable<BuildingComponent> buildings)
        {
            // A non-empty BuildingID matches that building only. Otherwise a BuildingType of
            // UNKNOWN matches every production building, and any other type matches buildings of
            // that type.
            var prodLve = buildings.Where(b =>
                b is ProductionComponent
                && b.Stage.Operational
                && (!string.IsNullOrEmpty(data.BuildingID)
                    ? b.Data.Id == data.BuildingID
                    : (data.BuildingType == Building.EType.UNKNOWN || b.Data.Type == data.BuildingType)))
                .Select(b => b as ProductionComponent)
                .ToList();

            var time = DateTime.MaxValue;

            foreach (var prod in prodLve)
            {
                var prodTime = DateTime.UtcNow + prod.GetTotalWorkTimeLeft();

                // Only future times count. A building with no work left is skipped, because its
                // end time is not later than the current time read again here.
                if (prodTime < time && prodTime > DateTime.UtcNow)
                {
                    time = prodTime;
                }
            }

            // The earliest end time wins. For example, with 10 and 30 minutes left, the result is
            // now plus 10 minutes. DateTime.MinValue is returned when no building qualifies.
            return time != DateTime.MaxValue ? time : DateTime.MinValue;
        }
    }
}
