/*
 * Gives the row's delay only when the player holds at least one key token. Otherwise it returns a
 * marker value.
 */
using System;
using System.Collections.Generic;

using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Utils.Extensions;

namespace Game.Notifications
{
    class RetentionKeys : TriggerNotificationInDelay
    {
        public TimeSpan GetNextDelay(LocalNotificationData data, System.Collections.Generic.IEnumerable<BuildingComponent> buildings)
        {
            var inventory = Ixtarex.Engine.GameApplication.Instance.World.GetInventory();

            if (inventory.GetToken(Token.KeyToken) > 0)
            {
                return TimeSpan.FromSeconds(data.TimeParam);
            }

            // TimeSpan.MinValue is returned when the player has no key tokens. It stands in place
            // of a real delay.
            return TimeSpan.MinValue;
        }
    }
}
