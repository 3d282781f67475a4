/*
 * Like the date contract, but returns a relative TimeSpan from the notification data and
 * buildings.
 */
using System;
using System.Collections.Generic;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;

namespace Game.Notifications
{
    internal interface TriggerNotificationInDelay
    {
        TimeSpan GetNextDelay(LocalNotificationData data, IEnumerable<BuildingComponent> buildings);
    }
}
