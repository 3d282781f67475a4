/*
 * Turns string keys into achievement and achievement group records by looking them up in the
 * Achievements tables. The record-returning variants give null instead of throwing when the lookup
 * returns null.
 */
using GameData = Game.Utils.GameData<Game.Data.Economy.Achievement>;
using GameDataGroup = Game.Utils.GameData<Game.Data.Economy.AchievementGroup>;

namespace Game.Data.Economy.Extensions
{
    /// <summary>
    /// Some extensions to make the access easier.
    /// </summary>
    public static class AchievementExtensions
    {
        public static GameData ToAchievementData(this string self) => Achievements.Table.GetByKey(self);
        public static Achievement ToAchievement(this string self) => self.ToAchievementData()?.Data;

        public static GameDataGroup ToAchievementGroupData(this string self) => Achievements.GroupsTable.GetByKey(self);
        public static AchievementGroup ToAchievementGroup(this string self) => self.ToAchievementGroupData()?.Data;
    }
}
