/*
 * Provides lazily cached access to the daily quest and full completion reward tables.
 * DailyQuest.GetTask turns a quest row into a progression task built from its type, parameter id,
 * amount, reward table and finder hint.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
    public static class DailyQuests
    {
        private static GameDataTableDict<string, DailyQuest> _table = null;
        public static GameDataTableDict<string, DailyQuest> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, DailyQuest>("DailyQuests")); }
        }
    }

    public static class FullCompletionRewards
    {
        private static GameDataTableDict<string, FullCompletionReward> _table = null;
        public static GameDataTableDict<string, FullCompletionReward> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, FullCompletionReward>("FullCompletionReward")); }
        }
    }


    public class DailyQuest : MenuData, GenericElement<string>
    {
        public string ID { get; set; }
        public string Id { get { return ID; } }
        /// <summary>
        /// UNKNOWN is the value used when nothing sets the type.
        /// </summary>
        public Progression.Task.EType Type { get; set; } = Progression.Task.EType.UNKNOWN;
        public string ParamID { get; set; }
        public string FinderHint { get; set; }
        public int Amount1 { get; set; } = 0;

        public TokenTable RewardTable1 { get; set; }

        /// <summary>
        /// Returns null when RewardTable1 is not valid, so callers must handle a missing task.
        /// </summary>
        public Progression.Task GetTask()
        {
            if (RewardTable1.IsValid)
                return new Progression.Task(Type, ParamID, Amount1, RewardTable1, finderHint:FinderHint);
            return null;
        }
    }

    /// <summary>
    /// Holds only an id and a reward table.
    /// </summary>
    public class FullCompletionReward : MenuData, GenericElement<string>
    {
        public string ID { get; set; }
        public string Id { get { return ID; } }

        public TokenTable RewardTable1 { get; set; }
    }
}
