/*
 * Game data cell holding a SpeedControlCar; the constructors pass straight to GameDataCell, and
 * GetGameData converts the held Value with the ToSpeedControlCarData extension.
 */
using Game.Data.Generic.Cells;
using Game.Data.MiniGameEvents.Extensions;
using Game.Utils;

namespace Game.Data.MiniGameEvents.Cells
{
    public class SpeedControlCarCell : GameDataCell<SpeedControlCar>
    {
        public SpeedControlCarCell() : base() { }
        public SpeedControlCarCell(string id) : base(id) { }
        public SpeedControlCarCell(SpeedControlCarCell other) : base(other) { }

        protected override GameData<SpeedControlCar> GetGameData()
        {
            return Value.ToSpeedControlCarData();
        }
    }
}
