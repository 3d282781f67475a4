/*
 * Publishes the active event's milestone progress to the tutorial: the number of milestones
 * claimed, from saved data, and the number of milestone reward steps, from the event's data.
 * Without an active event it logs an error through the tutorial cheat component and leaves with no
 * output pin.
 */
using System;
using System.Linq;
using Ixtarex.Sequences;

using Game.Menus.Debug;
using Game.Utils;
using Game.Data;
using Game.Tutorial;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay;

namespace Game.Sequence.Tutorial.Event
{
    [SequenceBlockAttribute("EventProgression", CategoryPath)]
    public class MiniGameEventProgressionInfo : EventBlock
    {
        protected Connection outpin;
        protected Connection CurrentMileStones;
        protected Connection MaxMileStones;

        public MiniGameEventProgressionInfo()
        {
            outpin = AddOutput("out");
            CurrentMileStones = AddResult("CurrentMileStones", typeof(int));
            MaxMileStones = AddResult("MaxMileStones", typeof(int));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (EventManager?.ActiveEvent == null)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Error,
                    "Tutorial " + this.Sequence.Tutorial + ", block=" + this.GetType().Name + 
                    " : Cannot find a Event to execute block instruction !");
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
                return;
            }

            // Missing saved data counts as zero claimed, so an event with no save reads 0 instead
            // of failing.
            int claimedMilestones = (EventManager.ActiveEvent.SavedData?.MilestoneClaimed ?? 0);
            CurrentMileStones.SetValue((EventManager.ActiveEvent.SavedData?.MilestoneClaimed ?? 0), context);
            // Any missing link in the chain from Data to Steps makes the maximum 0, so a tutorial
            // can read 0 of 0.
            MaxMileStones.SetValue(EventManager.ActiveEvent.Data?.MilestoneRewards?.Steps?.Count() ?? 0, context);
            
            r.Set(outpin, BehaviorTreeFlowResult.Failure);
        }
    }
}
