/*
 * Holds building rows that pair an ID with a name ID and a shop image path, both empty by default,
 * and loads their table lazily by name from the game database, keeping it once found.
 */
using Game.Data;
using Game.Data.Generic;

namespace Game.Data.Misc 
{
	public static class ObfuscatedBuildings
	{
		private static Game.Utils.GameDataTableList<ObfuscatedBuilding> _table;

		public static Game.Utils.GameDataTableList<ObfuscatedBuilding> Table { get { return _table != null ? _table : (_table = Game.Utils.GameDatabase.FindList<ObfuscatedBuilding>("Obfuscated_Table" )); } }
	}
	public class ObfuscatedBuilding : BaseData
    {
        public string ID { get; set; }
        public string ObfuscatedNameID { get; set; } = string.Empty;
        public string ObfuscatedShopImagePath { get; set; } = string.Empty;   
    }
}
