/*
 * Bundles the car, campaign, chapters, selected chapter, reward-claim flag and race position
 * handed to a race career menu.
 */
using Game.Components.PlayerProfile;
using Game.Data;
using System.Collections.Generic;

namespace UserInterface.Menus
{
    public class RaceCareerMenuArgs
    {
        public PlayerProgressionComponent.ICarInfo CarInfo;
        public RaceChapter RaceChapter;
        public bool ChapterRewardClaimable;
        public RaceCampaign RaceCampaign;
        public List<RaceChapter> Chapters = new List<RaceChapter>();
        /// <summary>
        /// Starts at -1, which is never a valid list index, until a race is assigned.
        /// </summary>
        public int RaceIndex = -1;
    }
}
