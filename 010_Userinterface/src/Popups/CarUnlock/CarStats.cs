/*
 * Stacks one CarStat row per Stat value down a fixed-height area, each row 105 tall, with the
 * leftover height split evenly around the rows. Fade-in delays are staggered by 0.1 s per row.
 * Rows are stored by enum value, so GetStat can index them directly.
 */
using System;
using System.Collections;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

using Game.Data.Cars;

using UserInterface.Bridges;
using Ixtarex.Aspects;

namespace UserInterface.Popups.CarUnlock
{
	internal class CarStats : Control
	{
		public IEnumerable stats
		{
			get { return _stats; }
		}

		private CarStat[] _stats = new CarStat[Enum.GetNames(typeof(CarStat.Stat)).Length];
		private const float _statHeight = 105;
		private const float _spacing = 0;

		public CarStats(float width, float height)
		{
			AnchorBounds = new Rectangle(0f, 0f, width, height);
			// Height 500 gives (500 − 420) / 4 = 20 per row, half above and half below, so row i
			// sits at i × 125 + 10.
			float spacing = (height - _spacing - _statHeight * _stats.Length) / _stats.Length;

			for (int i = 0; i < _stats.Length; i++)
			{
				CarStat stat = new CarStat(width, _statHeight, (CarStat.Stat)i, TimeSpan.FromSeconds(0.1f * i));
				stat.Y = _spacing + i * (spacing + _statHeight) + spacing / 2f;
				AddChild(stat);
				_stats[i] = stat;
			}
		}

		public CarStat GetStat(CarStat.Stat stat)
		{
			return _stats[(int)stat];
		}

		public void SetContent(Car car, int level, float tweenSpeed)
		{
		}

		public void StopAnim()
		{
			_stats[0].StopAnim();
			_stats[1].StopAnim();
			_stats[2].StopAnim();
			_stats[3].StopAnim();
		}
	}
}
