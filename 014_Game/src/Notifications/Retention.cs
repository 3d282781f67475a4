/*
 * Gives a fixed retention delay, taken in seconds from the notification row, without looking at
 * any building.
 */
using System;
using System.Collections.Generic;

using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;

namespace Game.Notifications
{
    class Retention : TriggerNotificationInDelay
    {
        public TimeSpan GetNextDelay(LocalNotificationData data, System.Collections.Generic.IEnumerable<BuildingComponent> buildings)
        {
            // A TimeParam of 3600 gives one hour.
            return TimeSpan.FromSeconds(data.TimeParam);
        }
    }
}
