/*
 * Cell holding a building reference whose game data is found by converting the stored value with
 * ToBuildingData.
 */
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class BuildingCell : GameDataCell<Building>
    {
        #region GameDataCell

        protected override GameData<Building> GetGameData() =>
            Value.ToBuildingData();

        #endregion
    }
}
