/*
 * Caches campaign milestone lists by table name, defaulting to "MilestonesReward", and describes
 * each milestone as a trophy count plus a reward id. The reward id is resolved against the
 * "MilestonesRewards" trophy reward list each time RewardsData is read.
 */
using Game.Data.Generic;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;

namespace Game.Data
{
    public static class CampaignMilestonesDict
    {
        private static Dictionary<string, CampaignMilestoneList> Table = new Dictionary<string, CampaignMilestoneList>(); 

        /// <summary>
        /// Creates the list on the first request for a name and returns the cached instance
        /// afterwards.
        /// </summary>
        public static CampaignMilestoneList GetMilestones(string tableName = "MilestonesReward")
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }

            Table[tableName] = new CampaignMilestoneList(tableName);

            return Table[tableName];
        }
    }

    public class CampaignMilestoneList : DataList<CampaignMilestone>
    {
        public CampaignMilestoneList(string tableName) : base(tableName)
        {
        }
    }

    public class CampaignMilestone : BaseData, GenericElement<string>
    {
        public string Id { get; set; } = string.Empty;
        public int TrophiesCnt { get; set; }

        public string Rewards { get; set; } = string.Empty;
        public TrophyReward RewardsData
        {
            get
            {
                // Returns the first reward whose Id equals Rewards, or null if none matches; the
                // search is repeated on every read.
                return ChapterTrophiesDict.GetChapterTrophiesList("MilestonesRewards").Where(tr => tr.Id == Rewards).FirstOrDefault();
            }
        }
    }
}
