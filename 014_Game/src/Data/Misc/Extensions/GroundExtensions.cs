/*
 * Looks grounds up by the string's hash code, the same value IdData.Id derives from ID.
 */
using Game.Utils;

namespace Game.Data.Misc.Extensions
{
	public static class GroundExtensions
	{
		public static GameData<Ground> ToGroundData(this string self) => Grounds.Table.GetByKey(self.GetHashCode());
		public static Ground ToGround(this string self) => self.ToGroundData()?.Data;
	}
}
