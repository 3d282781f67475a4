/*
 * Static accessors fetch the achievement and achievement-group tables from the game database on
 * first use and cache them. Each Achievement row reads its lock state through its group and
 * expands its three reward tiers into tasks.
 */
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic;
using System.Collections.Generic;
using Game.Data.Cells;
using Ixtarex.Aspects;
using static Ixtarex.Engine.World;
using Game.Data.Generic.Extensions;
using Ixtarex.Engine;
using Game.Data.Generic.Cells;
using Game.Data.Progression;
using Game.Data.Economy.Cells;
using Game.Utils;
using Game.Components.Scene;

namespace Game.Data.Economy
{
	public static class Achievements
	{
		private static GameDataTableDict<string, Achievement> _table;

		public static GameDataTableDict<string, Achievement> Table
		{
			// The table is looked up by name on first read and then cached; if the lookup returns
			// null, the next read looks it up again.
			get { return _table ?? (_table = GameDatabase.FindDict<string, Achievement>("Achievements")); }
		}

		private static GameDataTableDict<string, AchievementGroup> _groupsTable;

		public static GameDataTableDict<string, AchievementGroup> GroupsTable
		{
			get { return _groupsTable ?? (_groupsTable = GameDatabase.FindDict<string, AchievementGroup>("AchievementGroups")); }
		}
	}

	public class Achievement : MenuData, GenericElement<string>
	{
		public AchievementGroupCell GroupID { get; set; }

		public AchievementGroup Group
		{
			get
			{
				// A missing group cell or an unresolved group falls back to the shared Default
				// group, so Group is never null and IsUnlocked needs no null check.
				return GroupID?.Data ?? AchievementGroup.Default;
			}
		}

		public string Id { get { return ID; } }

		public string ID { get; set; }

		public Task.EType Type { get; set; } = Task.EType.UNKNOWN;

		public string ParamID { get; set; }

		public string ParamID2 { get; set; }

		public string FinderHint { get; set; }

		public int Amount1 { get; set; }

		public int Amount1b { get; set; }

		public TokenTable RewardTable1 { get; set; }

		public int Amount2 { get; set; }

		public int Amount2b { get; set; }

		public TokenTable RewardTable2 { get; set; }

		public int Amount3 { get; set; }

		public int Amount3b { get; set; }

		public TokenTable RewardTable3 { get; set; }

		public bool IsUnlocked(World w) => Group.LockState(w) == ELockState.Unlocked;

		/// <summary>
		/// Yields one task for each tier whose reward table is valid, up to three. All tasks share
		/// Type, ParamID, ParamID2 and FinderHint, and tier 2 uses Amount2 and Amount2b. An invalid
		/// tier does not stop the later tiers.
		/// </summary>
		public IEnumerable<Task> GetTasks()
		{
			if (RewardTable1.IsValid)
				yield return new Task(Type, ParamID, Amount1, RewardTable1, ParamID2, Amount1b, finderHint: FinderHint);

			if (RewardTable2.IsValid)
				yield return new Task(Type, ParamID, Amount2, RewardTable2, ParamID2, Amount2b, finderHint: FinderHint);

			if (RewardTable3.IsValid)
				yield return new Task(Type, ParamID, Amount3, RewardTable3, ParamID2, Amount3b, finderHint: FinderHint);
		}

		/// <summary>
		/// Passes this row's own scope and its group row to GetVersionScope's helper; with no group
		/// cell the group argument is null.
		/// </summary>
		public override Utils.EVersionScope GetVersionScope() => GameDataComponent.GetMaxVersionScope(base.GetVersionScope(), GroupID?.Data);
	}
}
