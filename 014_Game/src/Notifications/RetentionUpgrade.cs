/*
 * Gives the retention delay only when the player's inventory can pay for at least one car's next
 * rank or next tier. In every other case it returns TimeSpan.MinValue.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Cells;
using Game.Data;
using Game.Utils.Extensions;

namespace Game.Notifications
{
    class RetentionUpgrade : TriggerNotificationInDelay
    {
        public TimeSpan GetNextDelay(LocalNotificationData data, System.Collections.Generic.IEnumerable<BuildingComponent> buildings)
        {
            var inventory = GameDll.World.GetInventory();
            var playerProgressionProfile = GameDll.World.GetPlayerProgressionProfile();

            // A car qualifies when either of its next costs exists and the inventory can withdraw
            // it. Only whether any such car exists matters, not which car it is.
            var car = playerProgressionProfile.CarInfos
                 .Where(ci => (ci.NextRankCostTable != null && inventory.CanWithdraw(ci.NextRankCostTable, false))
                           || (ci.NextTierCostTable != null && inventory.CanWithdraw(ci.NextTierCostTable, false)))
                 .FirstOrDefault();

            if (car != null)
            {
                return TimeSpan.FromSeconds(data.TimeParam);
            }

            // TimeSpan.MinValue is returned when no car qualifies, including when the profile has
            // no cars.
            return TimeSpan.MinValue;
        }
    }
}
