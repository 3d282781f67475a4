/*
 * Resolves a string key to a building table row or to its data; a null lookup result gives null.
 */
using Game.Utils;

namespace Game.Data.Extensions
{
	public static class BuildingExtensions
	{
		public static GameData<Building> ToBuildingData(this string self) => Buildings.Table.GetByKey(self);
		public static Building ToBuilding(this string self) => self.ToBuildingData()?.Data;
	}
}
