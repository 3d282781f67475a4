/*
 * Finds the "Errors_Table" dictionary on first access and caches it; a null result is looked up
 * again on the next access.
 */
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Data.Misc
{
	public static class Errors
	{
		private static GameDataTableDict<string, Error> _table;
		public static GameDataTableDict<string, Error> Table => _table ?? (_table = GameDatabase.FindDict<string, Error>("Errors_Table"));
	}
}
