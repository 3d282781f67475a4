/*
 * Counts events the player levels up to their maximum common progression level, and completes once
 * ParamAmount of them are reached.
 */
using System;
using Game.Utils;

namespace Game.Progression
{
    [Serializable]
    public class EventMaxLevelTaskInfo : EventTaskInfo
    {
        public int counter;

        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;

        public override string Message => GetLabelID("task.event_max_level").LocString(TotalAmount);

        protected override void OnLevelUp(Components.Gameplay.MiniGames.Events.EventComponent ev, int level)
        {
            base.OnLevelUp(ev, level);

            // An event is marked when counted and marked events are skipped, so one event adds at
            // most one to counter.
            if (!IsCompleted && ! IsMarked(ev) &&  level >= ev.MaxCommonProgression.Level)
            {
                Mark(ev);

                ++counter;
                Progress();

                if (CurrentAmount >= TotalAmount)
                {
                    Complete();
                }
            }
        }
    }
}
