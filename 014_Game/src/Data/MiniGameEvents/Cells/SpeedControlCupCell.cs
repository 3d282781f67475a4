/*
 * Game data cell holding a SpeedControlCup; the constructors forward to GameDataCell, and
 * GetGameData builds its data from Value with ToSpeedControlCupData.
 */
using Game.Data.Generic.Cells;
using Game.Data.MiniGameEvents.Extensions;
using Game.Utils;

namespace Game.Data.MiniGameEvents.Cells
{
    public class SpeedControlCupCell : GameDataCell<SpeedControlCup>
    {
        public SpeedControlCupCell() : base() { }
        public SpeedControlCupCell(string id) : base(id) { }
        public SpeedControlCupCell(SpeedControlCupCell other) : base(other) { }

        protected override GameData<SpeedControlCup> GetGameData()
        {
            return Value.ToSpeedControlCupData();
        }
    }
}
