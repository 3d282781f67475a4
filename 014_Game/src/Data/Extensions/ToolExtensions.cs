/*
 * Resolves a string key to a tool table row or, null-propagating, to its data.
 */
using Game.Utils;

namespace Game.Data.Extensions
{
	public static class ToolExtensions
	{
		public static GameData<Tool> ToToolData(this string self) => Tools.Table.GetByKey(self);
		public static Tool ToTool(this string self) => self.ToToolData()?.Data;
	}
}
