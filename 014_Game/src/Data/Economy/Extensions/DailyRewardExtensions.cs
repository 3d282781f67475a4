using GameData = Game.Utils.GameData<Game.Data.Economy.DailyQuest>;

namespace Game.Data.Economy.Extensions
{
    /// <summary>
    /// Some extensions to make the access easier.
    /// </summary>
    public static class DailyRewardExtensions
    {
        /// <summary>
        /// Looks up the daily quest row with this key.
        /// </summary>
        public static GameData ToDailyQuestData(this string self) => DailyQuests.Table.GetByKey(self);
        /// <summary>
        /// Returns null when no daily quest row has this key.
        /// </summary>
        public static DailyQuest ToDailyQuest(this string self) => self.ToDailyQuestData()?.Data;
    }
}
