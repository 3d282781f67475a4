/*
 * Contract returning an absolute DateTime for a notification, computed from its data and a
 * sequence of buildings.
 */
using System;
using System.Collections.Generic;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;

namespace Game.Notifications
{
    internal interface TriggerNotificationAtDate
    {
        DateTime GetNextEndDate(LocalNotificationData data, IEnumerable<BuildingComponent> buildings);
    }
}
