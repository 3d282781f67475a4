/*
 * Reports whether the car of the active racing event can move up a tier. It reads the event's car
 * info, builds a bit mask of the tier costs that are fulfillable, and publishes that mask and a
 * yes/no flag as results before leaving through "out". While the event manager or the world's
 * racing progression is missing, the block stays pending and writes nothing. A missing or
 * non-racing active event yields false and 0.
 */
using Ixtarex.Sequences;

using Game.Menus.Debug;
using Game.Utils;
using Game.Data;
using Game.Tutorial;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils.Extensions;

namespace Game.Sequence.Tutorial.Event
{
    [SequenceBlockAttribute("EventDemoCarReadyToUpgrade", CategoryPath)]
    public class MiniGameEventDemoCarReadyToUpgradeInfo : EventBlock
    {
        protected Connection outpin;
        protected Connection CanUpgrade;
        protected Connection CanUpgradeTierState;

        public MiniGameEventDemoCarReadyToUpgradeInfo()
        {
            outpin = AddOutput("out");
            CanUpgrade = AddResult("CanUpgrade", typeof(bool));
            CanUpgradeTierState = AddResult("CanUpgradeTierState", typeof(int));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);


            RacingProgression racingProgress = this.Sequence.World.GetRacingProgression();
            if (EventManager == null || racingProgress == null)
            {
                r.setPending();
                return;
            }

            // Any active event that is not a RacingEventComponent counts as no upgrade, so both
            // results are written as false and 0 rather than left as they were.
            RacingEventComponent eventComponenet = EventManager.ActiveEvent as RacingEventComponent;
            if (eventComponenet == null)
            {
                CanUpgrade.SetValue(false, context);
                CanUpgradeTierState.SetValue(0, context);
                r.Set(outpin, BehaviorTreeFlowResult.Failure);
                return;
            }

            // Bit i is set when tier cost i is fulfillable: with entries 0 and 2 fulfillable the
            // mask is 1 | 4 = 5, and CanUpgrade becomes true because the mask is non-zero.
            int nextTierMask = 0;
            PlayerProgressionComponent.CarInfo carInfo = eventComponenet.Event?.EventCarInfo;
            if (carInfo?.NextTierCostTable != null)
            {
                for (int tierCost = 0; tierCost < carInfo.NextTierCostTable.Count; tierCost++)
                {
                    if (carInfo.GetNextTierCostState(tierCost) == 
                        PlayerProgressionComponent.ECarInfoTierCostState.Fulfillable)
                    {
                        nextTierMask |= (1<<tierCost);
                    }
                }
            }

            CanUpgrade.SetValue(nextTierMask != 0 , context);
            CanUpgradeTierState.SetValue(nextTierMask, context);
            r.Set(outpin, BehaviorTreeFlowResult.Failure);
        }
    }
}
