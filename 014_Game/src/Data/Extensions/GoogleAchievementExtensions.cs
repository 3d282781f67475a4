/*
 * Resolves a string key to an achievement row in GoogleAchievements.Table, and then to its data,
 * passing a null lookup result through as null.
 */
using Game.Utils;

namespace Game.Data.Extensions
{
    public static class GoogleAchievementExtensions
    {
        public static GameData<GoogleAchievement> ToGoogleAchievemnttData(this string self) => GoogleAchievements.Table.GetByKey(self);
        public static GoogleAchievement           ToGoogleAchievement(this string self) => self.ToGoogleAchievemnttData()?.Data;
    }
}
