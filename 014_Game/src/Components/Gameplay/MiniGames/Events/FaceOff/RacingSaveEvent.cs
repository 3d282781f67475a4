/*
 * Holds the saved state of a racing event: tier fields, a reward-ready date that can be
 * overridden, and a deletion cutoff 14 days after the event clears. Before tokens are removed, if
 * the active mini-game component has this save's Id and is a racing event, rewards for milestones
 * reached by the saved score are claimed, and then base removal runs.
 */
using System;
using Game.Components.PlayerProfile;
using Game.Utils.TokenTables;

namespace Game.Components.Gameplay.MiniGames.Events.FaceOff
{
    public class RacingSaveEvent : BaseSaveEvent
    {
        public int tier { get; set; } = 0;
        public int tierCostState { get; set; } = 0;
        System.DateTime _eventRewardreadyDate =  System.DateTime.MinValue;
        public override DateTime DeleteMaxDate => ClearEventDate.AddDays(14);
        public override DateTime RewardReadyDate
        {
            // A backing value of MinValue means no date was set, so the base date applies; any
            // other assigned value replaces it.
            get => _eventRewardreadyDate == DateTime.MinValue ? base.RewardReadyDate : _eventRewardreadyDate;
            set => _eventRewardreadyDate = value;
        }

        public override void RemoveTokens(InventoryComponent inventory, bool forceCleanup = false)
        {
            var mgComponent = Game.Data.MiniGameEvents.Extensions.EventExtensions.CurrentMiniGameComponent(GameDll.World);
            if(mgComponent != null && mgComponent.UniqueID == Id)
            {
                if( mgComponent is RacingEventComponent racingEventComponent) 
                    racingEventComponent.CheckAndClaimNewMilestones(this.Score);

            }
            base.RemoveTokens(inventory, forceCleanup);
        }
    }
}
