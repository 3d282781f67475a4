/*
 * Weighted competition difficulty row with quantity bounds and a duration range. CalcDuration
 * interpolates between the bounds by a random or given ratio, then pads the result by the cushion
 * fraction.
 */
using System;
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic.Cells;
using Game.Data.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;

namespace Game.Data.Economy
{
	public class CompetitionDifficulty : BaseData, IWeighted, GenericElement<string>
	{
		public string Id { get { return Name; } }
		
		public string Name { get; set; } = string.Empty;
		
		public int Weight { get; set; } = 1;

		public int MinQty { get; set; }
		
		public int MaxQty { get; set; }
        
		public TimeCell MinDuration { get; set; } = new TimeCell(1, TimeCell.ESpanType.Seconds);

		public TimeCell MaxDuration { get; set; } = new TimeCell(1, TimeCell.ESpanType.Seconds);
		
		public float DurationCushion { get; set; }

		public static readonly CompetitionDifficulty Empty = new CompetitionDifficulty();

		public TimeSpan CalcDuration(Random rng)
		{
			// A null rng is replaced by a fresh Random.
			return CalcDuration((rng ?? new Random()).NextDouble());
		}

		public TimeSpan CalcDuration(double ratio)
		{
			var baseVal = ratio.Lerp(MinDuration, MaxDuration);
			// The cushion is a fraction of the base: a 15-minute base with cushion 0.2 adds 3
			// minutes, giving 18. A zero or negative cushion adds nothing.
			return DurationCushion > 0
				? baseVal + TimeSpan.FromMilliseconds(baseVal.TotalMilliseconds * DurationCushion)
				: baseVal;
		}

		public override string ToString()
		{
			return $"Difficulty : {Id}";
		}
	}
}
