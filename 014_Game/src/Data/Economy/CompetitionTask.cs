/*
 * Competition task row: point range, quantity multiplier, unlock level and task type, with a
 * weight for selection. Its difficulty is matched by name against a given league's difficulty
 * table.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic.Cells;
using Game.Data.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using System.Linq;
using Game.Utils.TokenTables;
using Game.Data.Economy;

namespace Game.Data.Economy
{
	// Represents a kind of thing you can get points for in the competition
	public class CompetitionTask : MenuData, IWeighted, GenericElement<string>
	{
		public string Id { get { return ID; } }

		public string ID { get; set; } = string.Empty;

		public string DifficultyID { get; set; } = string.Empty;

		public int Weight { get; set; } = 1;

		public int MinPoints { get; set; }
		
		public int MaxPoints { get; set; }

		public float QtyMultiplier { get; set; } = 1;

		public int UnlockLevel { get; set; } = 1;

		public string TaskParamID { get; set; }

		public Task.EType TaskType { get; set; } = Task.EType.UNKNOWN;

		/// <summary>
		/// The default type, UNKNOWN, marks the task as random.
		/// </summary>
		public bool IsRandom { get { return TaskType == Task.EType.UNKNOWN; } }

		public static readonly CompetitionTask Empty = new CompetitionTask();

		public CompetitionDifficulty GetDifficulty(CompetitionLeague league)
		{
			// No league, no table, or no difficulty with a matching Id all yield Empty rather than
			// null.
			return league?.DifficultyTable?.FirstOrDefault(d => d.Id == DifficultyID) ?? CompetitionDifficulty.Empty;
		}

		public override string ToString()
		{
			return $"Task : {Id}";
		}
	}
}
