/*
 * Cell for a recipe reference whose game data is found through ToRecipeData on the stored value.
 */
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class RecipeCell : GameDataCell<Recipe>
    {
        #region GameDataCell

        protected override GameData<Recipe> GetGameData() =>
            Value.ToRecipeData();

        #endregion
    }
}
