/*
 * Cell for a tool reference whose game data is found through ToToolData on the stored value.
 */
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class ToolCell : GameDataCell<Tool>
    {
        #region GameDataCell

        protected override GameData<Tool> GetGameData() =>
            Value.ToToolData();

        #endregion
    }
}
