/*
 * Wraps an achievement group key in a data cell, whose GetGameData resolves the stored Value
 * through the groups-table lookup in AchievementExtensions.
 */
using Import = Game.Data.Economy.Extensions.AchievementExtensions;
using GameData = Game.Utils.GameData<Game.Data.Economy.AchievementGroup>;

namespace Game.Data.Economy.Cells
{
    public class AchievementGroupCell
        : Generic.Cells.GameDataCell<AchievementGroup>
    {
        public AchievementGroupCell() { }

        public AchievementGroupCell(string id) : base(id) { }

        public AchievementGroupCell(AchievementGroupCell other) : base(other) { }

        protected override GameData GetGameData() => Import.ToAchievementGroupData(Value);
    }
}
