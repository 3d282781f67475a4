/*
 * Keeps up to MaxSize recent (delta, value) samples and overwrites the oldest once full. It
 * reports a delta-weighted average of the values and the mean delta.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
	public class CircularBuffered
	{
		protected int MaxSize;

		List<Tuple<float, float>> buffer = new List<Tuple<float, float>>();

		protected int CurPos = 0;

		public CircularBuffered(int maxSize = 5)
		{
			MaxSize = maxSize;
		}

		public void Reset()
		{
			buffer.Clear();
		}

		public bool Empty()
		{
			return buffer.Count == 0;
		}

		/// <summary>
		/// While the buffer fills, entries are appended and CurPos moves along with them. Once
		/// full, CurPos points at the oldest slot, so with MaxSize 3 the fourth Add overwrites
		/// index 0.
		/// </summary>
		public void Add(float dt, float b)
		{
			if (buffer.Count < MaxSize)
			{
				buffer.Add(new Tuple<float, float>(dt, b));
			}
			else
			{
				buffer[CurPos] = new Tuple<float, float>(dt, b);
			}

			CurPos = ++CurPos % MaxSize;
		}

		/// <summary>
		/// Each value is weighted by its delta: samples (0.1, 10) and (0.3, 20) give (1 + 6) / 0.4
		/// = 17.5. When all values are identical, that value is returned without dividing.
		/// </summary>
		public float GetPonderedAvg()
		{
			float totalWeight = 0f;
			float weightSum = 0f;
			bool allValuesAreTheSame = true;
			float firstValue = buffer.Count > 0 ? buffer[0].Item2 : 0f;

			foreach (Tuple<float, float> t in buffer)
			{
				totalWeight += t.Item1;
				weightSum += t.Item2 * t.Item1;

				if (firstValue != t.Item2)
				{
					allValuesAreTheSame = false;
				}
			}

			if (allValuesAreTheSame)
			{
				return firstValue;
			}
			
			return weightSum / totalWeight;
		}

		public float GetAvgDeltaSec()
		{
			if (buffer.Count <= 0) return 0f;

			float sum = buffer.Select(t => t.Item1).Sum();

			return sum / buffer.Count;
		}
	}
}
