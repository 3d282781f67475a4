/*
 * Resolves a string key to a recipe table row or, null-propagating, to its data.
 */
using Game.Utils;

namespace Game.Data.Extensions
{
	public static class RecipeExtensions
	{
		public static GameData<Recipe> ToRecipeData(this string self) => Recipes.Table.GetByKey(self);
		public static Recipe ToRecipe(this string self) => self.ToRecipeData()?.Data;
	}
}
