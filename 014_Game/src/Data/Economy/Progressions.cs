/*
 * Lazily loads and caches the primary and secondary progression tables keyed by int, and the
 * startup inventory token table.
 */
using Ixtarex.Engine.TableLoader;
using Game.Data.Progression;
using Game.Utils;
using Game.Utils.TokenTables;

namespace Game.Data.Economy
{
	public static class Progressions
	{
		private static GameDataTableDict<int, PrimaryProgression> _playerXpTable;
		public static GameDataTableDict<int, PrimaryProgression> PlayerXpTable
		{
			get { return _playerXpTable ?? (_playerXpTable = GameDatabase.FindDict<int, PrimaryProgression>("XP_Curve")); }
		}

		private static GameDataTableDict<int, SecondaryProgression> _secondaryXpTable;
		public static GameDataTableDict<int, SecondaryProgression> SecondaryXpTable
		{
			get { return _secondaryXpTable ?? (_secondaryXpTable = GameDatabase.FindDict<int, SecondaryProgression>("CEO_Rating")); }
		}

		private static TokenTable _startupInventory;
		public static ITokenTable StartupInventory
		{
			// Built once from the StartInventory table name and exposed only through the
			// ITokenTable interface.
			get { return _startupInventory ?? (_startupInventory = new TokenTable("StartInventory")); }
		}
	}
}
