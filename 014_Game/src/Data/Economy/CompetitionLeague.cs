/*
 * League row for competitions: level, pool size, player task count, pool-clear cooldown and its
 * own difficulty table. Neighbouring leagues are found by scanning every league by Level, and
 * CanDemote and CanPromote depend on those scans.
 */
using System.Linq;
using System;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic.Cells;

namespace Game.Data.Economy
{
    public class CompetitionLeague : MenuData, GenericElement<string>
	{
		public string Id { get { return ID; } }

		public string ID { get; set; } = string.Empty;

		public int Level { get; set; }

		public int PoolSize { get; set; }

		public int NumPlayerTasks { get; set; }

		public TimeCell PoolClearCooldown { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);

		public CompetitionDifficultyTable DifficultyTable { get; set; } = new CompetitionDifficultyTable();
			
		public CompetitionLeague Previous
		{
			get
			{
				// Returns the nearest lower level, not level minus one. Leagues at the same level
				// are skipped, and every read rescans the table.
				return Competitions.LeaguesTable
					.Where(l => l.Level < Level)
					.OrderByDescending(l => l.Level)
					.FirstOrDefault();
			}
		}

		public CompetitionLeague Next
		{
			get
			{
				return Competitions.LeaguesTable
					.Where(l => l.Level > Level)
					.OrderBy(l => l.Level)
					.FirstOrDefault();
			}
		}

		public bool CanDemote { get { return Previous != null; } }
		public bool CanPromote { get { return Next != null; } }

		public static readonly CompetitionLeague Empty = new CompetitionLeague();

		public CompetitionDifficulty SelectDifficulty(Random rng = null)
		{
			// Weighted pick through SelectAs. Falls back to Empty when the table is null or the
			// pick is null.
			return DifficultyTable?.SelectAs(rng, CompetitionDifficulty.Empty) ?? CompetitionDifficulty.Empty;
		}

		public override string ToString()
		{
			return $"League : {Id}";
		}
	}
}
