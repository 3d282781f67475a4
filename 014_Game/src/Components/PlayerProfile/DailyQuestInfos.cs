/*
 * Holds a day's quest list and the reward for finishing all of them, with derived flags reporting
 * whether every quest is completed and claimed.
 */
using Game.Data;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.PlayerProfile
{
    public class DailyQuestInfos
    {
        public List<PlayerProgressionComponent.DailyQuestInfo> QuestList;
        public TokenTable FullCompletionReward;

        /// <summary>
        /// Computed from the tasks and not stored, so it is true when QuestList is empty.
        /// </summary>
        [SerializeIgnore]
        public bool AllCompleted => QuestList.Count(q => !q.Task.IsCompleted) == 0;

        /// <summary>
        /// Also true for an empty list, since zero claimed equals zero quests.
        /// </summary>
        [SerializeIgnore]
        public bool AllClaimed => QuestList.Count(q => q.Task.IsClaimed) == QuestList.Count;

        public DailyQuestInfos()
        {
            QuestList = new List<PlayerProgressionComponent.DailyQuestInfo>();
            FullCompletionReward = new TokenTable();
        }
    }
}
