/*
 * Tells the tutorial whether the medium and hard races of the active racing event's chapter are
 * unlocked. It compares the event's saved score with the trophy requirement of the chapter's
 * second and third race. The block leaves with no output pin when there is no racing event, no
 * chapter, or fewer than three races.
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
using Game.Components.Gameplay.MiniGames.Events.FaceOff;

namespace Game.Sequence.Tutorial.Event
{
    [SequenceBlockAttribute("EventRaceUnlockProgress", CategoryPath)]
    public class MiniGameEventRaceUnlockProgressInfo : EventBlock
    {
        protected Connection outpin;
        protected Connection MediumUnlock;
        protected Connection HardUnlock;

        public MiniGameEventRaceUnlockProgressInfo()
        {
            outpin = AddOutput("out");
            MediumUnlock = AddResult("MediumUnlock", typeof(bool));
            HardUnlock = AddResult("HardUnlock", typeof(bool));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            RacingEventComponent eventComponent = EventManager?.ActiveEvent as RacingEventComponent;
            if (eventComponent == null)
            {
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
                return;
            }
            
            Data.RaceChapter chapter = eventComponent.Event?.Chapter;
            // Indexes 1 and 2 are read below, so a chapter needs at least three races; the first
            // race's requirement is not checked.
            if(chapter == null || chapter.RaceEventList.Count < 3)
            {
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
                return;
            }

            // A missing save counts as score 0. Example: score 120 against requirements 100 and
            // 200 gives MediumUnlock true and HardUnlock false; exactly 200 also unlocks hard
            // because the test is >=.
            int claimedTotalScore = EventManager.ActiveEvent.SavedData?.Score ?? 0;
            MediumUnlock.SetValue(claimedTotalScore >= chapter.RaceEventList[1].TrophyRequired, context);
            HardUnlock.SetValue(claimedTotalScore >= chapter.RaceEventList[2].TrophyRequired, context);

            r.Set(outpin, BehaviorTreeFlowResult.Failure);
        }
    }
}
