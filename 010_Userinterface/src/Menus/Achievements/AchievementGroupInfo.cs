/*
 * Holds the state for one achievement group: its achievements, group data, and whether it is seen,
 * locked and claimable.
 */
using System.Collections.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Economy;

namespace UserInterface.Menus.Achievements
{
    public class AchievementGroupInfo
    {
        public List<PlayerProgressionComponent.IAchievement> AchievementList;
        public bool Seen;
        public AchievementGroup Data;
        public bool Locked;
        public bool Claimable;
    }
}
