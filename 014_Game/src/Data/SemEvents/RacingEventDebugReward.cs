/*
 * Reward data per event id from the "DebugRewards" table. Each row names a milestones table and a
 * rank table, and each name is resolved into a DataList through its own static cache, one instance
 * per table name. Milestone rows are keyed by Score and rank rows by MinRank. Both row types carry
 * a Rewards dictionary from a string key to an int amount.
 */
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;

namespace Game.Data.SemEvents
{
    public class RacingEventDebugReward : BaseData, GenericElement<string>
    {
        private static GameDataTableDict<string, RacingEventDebugReward> _eventRewardsTable;
        public static GameDataTableDict<string, RacingEventDebugReward> DataTable => _eventRewardsTable ?? (_eventRewardsTable = GameDatabase.FindDict<string, RacingEventDebugReward>("DebugRewards"));
        public string Id => EventId;
        public string EventId { get; set; }
        public string Milestones { get; set; }
        public string Rank { get; set; }
        /// <summary>
        /// Both properties go through their cache on every read, so repeated reads return the same
        /// list objects.
        /// </summary>
        public DebugMilestonesList MilestonesData => DebugMilestonesListsDict.GetMilestonesList(Milestones);
        public DebugRanksList RanksData => DebugRanksListsDict.GetRanksList(Rank);

    }

    public class DebugMilestonesList : DataList<EventDebugMilestone>
    {
        public DebugMilestonesList(string tableName) : base(tableName)
        {
        }
    }
    public static class DebugMilestonesListsDict 
    { 
        /// <summary>
        /// Creates the list on the first request for a name and returns the stored instance
        /// afterwards. A null name makes the Dictionary lookup throw ArgumentNullException.
        /// </summary>
        public static DebugMilestonesList GetMilestonesList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }
            Table[tableName] = new DebugMilestonesList(tableName);
            return Table[tableName];
        }
        public static Dictionary<string, DebugMilestonesList> Table = new Dictionary<string, DebugMilestonesList>();
    }

    public class EventDebugMilestone : BaseData, GenericElement<int>
    {
        public int Id => Score;
        public int Score { get; set; }
        public Dictionary<string, int> Rewards { get; set; }
    }

    public class DebugRanksList : DataList<EventDebugRank>
    {
        public DebugRanksList(string tableName) : base(tableName)
        {
        }
    }
    public static class DebugRanksListsDict
    {
        public static DebugRanksList GetRanksList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }
            Table[tableName] = new DebugRanksList(tableName);
            return Table[tableName];
        }
        public static Dictionary<string, DebugRanksList> Table = new Dictionary<string, DebugRanksList>();
    }

    public class EventDebugRank : BaseData, GenericElement<int>
    {
        /// <summary>
        /// Each row pairs a rank range, MinRank to MaxRank, with its rewards. Only MinRank serves
        /// as the key.
        /// </summary>
        public int Id => MinRank;
        public int MinRank { get; set; }
        public int MaxRank { get; set; }
        public Dictionary<string, int> Rewards { get; set; }
    }

}
