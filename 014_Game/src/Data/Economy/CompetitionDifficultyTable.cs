/*
 * List of competition difficulties, created empty or by table name.
 */
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public class CompetitionDifficultyTable : DataList<CompetitionDifficulty>
	{
		public CompetitionDifficultyTable() : base() { }
		public CompetitionDifficultyTable(string tableName) : base(tableName) { }
	}
}
