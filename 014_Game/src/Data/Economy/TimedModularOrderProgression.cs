/*
 * Order progression for timed modular orders: a score token, time to complete, entry and amount
 * bounds, a points rate, and leaderboard and bonus XP multipliers. TimeToCompleteOrder and
 * MaxAmount default to int.MaxValue.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Utils.Extensions;

namespace Game.Data.Economy
{
	public class TimedModularOrderProgression : OrderProgression
	{
		public TokenCell ScoreTokenID { get; set; }

		public Token ScoreToken { get { return ScoreTokenID?.Data; } }
		public int TimeToCompleteOrder { get; set; } = int.MaxValue;

		public int NumTokens { get; set; } = 1;
		public int MinNumEntries { get; set; } = 2;
		public int MaxNumEntries { get; set; } = 4;
		public int MaxAmount { get; set; } = int.MaxValue;
		public float PointsPerHour { get; set; }
		public float LeaderboardMultiplier { get; set; }

		public float BonusXpMultiplier { get; set; } = 1f;
	}
}
