/*
 * Reward category row whose key is the name's hash plus the level. FindData uses that key for an
 * exact lookup and otherwise falls back to the nearest level with the same name.
 */
using System.Linq;
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Data.Generic.Extensions;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
	public class RandomRewardCategory : BaseData, GenericElement<int>
	{
		private int? _id;

		public int Id
		{
			// Computed on first read and cached; changing Name or Level afterwards leaves the old
			// Id.
			get { return _id ?? (_id = _CalcID(Name, Level)).Value; }
		}
		public string Name { get; set; }
		public int Level { get; set; }
		public int Interval { get; set; }

		private static int _CalcID(string name, int level)
		{
			return name.GetHashCode() + level;
		}

		public static GameData<RandomRewardCategory> FindData(string name, int level)
		{
			int id = _CalcID(name, level);
			GameData<RandomRewardCategory> categoryDesc = RandomRewards.Categories.GetByKey(id);
			if (categoryDesc == null)
			{
				var overlaps = RandomRewards.Categories.GetValues().Where(c => c.Data.Name == name);
				var closest = overlaps.FirstOrDefault();
				foreach (var candidate in overlaps)
				{
					// Prefers the highest level not above the request, otherwise the lowest level
					// above it. With levels 2, 5 and 8, a request for 6 picks 5 and a request for
					// 1 picks 2. No matching name gives null.
					if (candidate.Data.Level <= level && (closest.Data.Level > level || candidate.Data.Level > closest.Data.Level))
					{
						closest = candidate;
					}
					else if (candidate.Data.Level > level && candidate.Data.Level < closest.Data.Level)
					{
						closest = candidate;
					}
				}
				categoryDesc = closest;
			}
			return categoryDesc;
		}

		public static RandomRewardCategory Find(string name, int level)
		{
			return FindData(name, level)?.Data;
		}
	}
}
