/*
 * Stores 2D keys sorted by X and evaluates them as a function of X, mapping arguments outside the
 * key range by the before and after wrap modes. Every edit re-sorts through InsertKey, then raises
 * its specific event and Changed, which also marks the cached argument range for recomputing.
 * Evaluate wraps the argument, asks GetKeyPair for the keys around it, turns the position between
 * them into a 0–1 factor, and lets the reused CurveCursor interpolate Y. Equality and hashing use
 * only key values and interpolation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public class Curve : IEnumerable<CurveKey>
	{
		[TemplateIgnore(false)]
		List<CurveKey> keys = new List<CurveKey>();
		Range<float> argumentRange;
		CurveCursor evaluationCursor = new CurveCursor();
		bool argumentRangeDirty = true;

		public event EventHandler Changed;

		public event ItemEventHandler<CurveKey> KeyAdded;
		public event ItemEventHandler<CurveKey> KeyRemoved;
		public event ValueChangedEventHandler<CurveKey> KeyChanged;

		public Curve()
		{
			BeforeWrapMode = CurveWrapMode.Clamp;
			AfterWrapMode = CurveWrapMode.Clamp;
		}

		/// <summary>
		/// Keys are re-added through Add, so the copy gets fresh Ids 0, 1, 2… in the source order,
		/// not the source's Ids.
		/// </summary>
		public Curve(Curve other)
		{
			BeforeWrapMode = other.BeforeWrapMode;
			AfterWrapMode = other.AfterWrapMode;

			foreach (var key in other)
			{
				Add(key.Value, key.Interpolation);
			}
		}

		public void Add(Vector2 value, CurveInterpolation interpolation = CurveInterpolation.Cubic)
		{
			// Picks the smallest non-negative Id not in use: with Ids {0, 1, 3} the new key gets
			// 2.
			int newId = Enumerable.Range(0, int.MaxValue).Except(Keys.Select(x => x.Id)).FirstOrDefault();

			Add(new CurveKey() {Value = value, Interpolation = interpolation, Id = newId});
		}
		private void Add(CurveKey key)
		{
			InsertKey(key);

			OnKeyAdded(key);
		}

		/// <summary>
		/// Finds the stored key by fromKey's Id (First throws if none matches) and replaces it with
		/// toKey, which keeps its own Id; KeyChanged reports the stored key as the old value.
		/// </summary>
		public void SetKey(CurveKey fromKey, CurveKey toKey)
		{
			var sourceKey = keys.First(x => x.Id == fromKey.Id);
			keys.Remove(sourceKey);
			InsertKey(toKey);

			OnKeyChanged(sourceKey, toKey);
		}

		void InsertKey(CurveKey key)
		{
			keys.Add(key);
			keys = keys.OrderBy(x => x.Value.X).ThenBy(x => x.Id).ToList();
		}

		public void RemoveKey(CurveKey key)
		{
			// Removes every key with that Id; KeyRemoved and Changed are raised even when nothing
			// matched.
			keys.RemoveAll(x => x.Id == key.Id);

			OnKeyRemoved(key);
		}

		public float this[float argument] => Evaluate(argument);

		public float Evaluate(float argument)
		{
			if (keys.Count == 0)
				throw new InvalidOperationException("Can't evaluate an emptry curve");

			argument = WrapArgument(argument);

			GetCursor(argument, ref evaluationCursor);
			return evaluationCursor.EvaluatedValue;
		}

		private float WrapArgument(float argument)
		{
			// With keys spanning 0 to 10: Clamp maps -3 to 0 and 13 to 10; Loop maps -3 to 7 and
			// 23 to 3; Mirror maps -3 to 3, -13 to 7, 13 to 7 and 23 to 3. Float % keeps the sign
			// of its left operand, which is why the before-range Loop branch adds rangeSize back.
			var range = ArgumentRange;
			float rangeSize = range.Max - range.Min;

			if (argument < range.Min)
			{
				if (BeforeWrapMode == CurveWrapMode.Clamp)
				{
					argument = range.Min;
				}
				else if (BeforeWrapMode == CurveWrapMode.Loop)
				{
					argument = ((argument - range.Min) % rangeSize) + rangeSize + range.Min;
				}
				else if (BeforeWrapMode == CurveWrapMode.Mirror)
				{
					argument = ((int)((argument - range.Min) / rangeSize) % 2 != 0)
						? ((argument - range.Min) % rangeSize) + rangeSize + range.Min
						: (-(argument - range.Min) % rangeSize) + range.Min;
				}
			}
			else if (argument > range.Max)
			{
				if (AfterWrapMode == CurveWrapMode.Clamp)
				{
					argument = range.Max;
				}
				else if (AfterWrapMode == CurveWrapMode.Loop)
				{
					argument = ((argument - range.Min) % rangeSize) + range.Min;
				}
				else if (AfterWrapMode == CurveWrapMode.Mirror)
				{
					argument = ((int)((argument - range.Min) / rangeSize) % 2 == 0)
						? ((argument - range.Min) % rangeSize) + range.Min : rangeSize - (argument - range.Min) % rangeSize + range.Min;
				}
			}
			return argument;
		}

		protected void OnChanged()
		{
			argumentRangeDirty = true;

			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		protected void OnKeyAdded(CurveKey key)
		{
			if (KeyAdded != null)
			{
				KeyAdded(this, new ItemEventArgs<CurveKey>(key));
			}

			OnChanged();
		}

		protected void OnKeyRemoved(CurveKey key)
		{
			if (KeyRemoved != null)
			{
				KeyRemoved(this, new ItemEventArgs<CurveKey>(key));
			}

			OnChanged();
		}

		protected void OnKeyChanged(CurveKey oldKey, CurveKey newKey)
		{
			if (KeyChanged != null)
			{
				KeyChanged(this, new ValueChangedEventArgs<CurveKey>(oldKey, newKey));
			}

			OnChanged();
		}

		void GetCursor(float argument, ref CurveCursor curveCursor)
		{
			// Calculate keys and factor

			GetKeyPair(argument, out curveCursor.Key1, out curveCursor.KeyIndex1, out curveCursor.Key2, out curveCursor.KeyIndex2);

			var key0 = curveCursor.Key1;
			var key1 = curveCursor.Key2;

			// When both keys share an X (either end of the curve, or duplicate X values) the
			// factor is 0 instead of a division by zero. Example: keys at X 5 and 10 with argument
			// 7 give 0.4.
			float factor = (key0.Value.X == key1.Value.X) ? 0 : (argument - key0.Value.X) / (key1.Value.X - key0.Value.X);

			factor = GameMath.Clamp01(factor);

			curveCursor.Factor = factor;
			curveCursor.Curve = this;
		}

		void GetKeyPair(float argument, out CurveKey firstKey, out int firstKeyIndex, out CurveKey secondKey, out int secondKeyIndex)
		{
			if (keys.Count == 0)
			{
				firstKey = null;
				secondKey = null;
				firstKeyIndex = secondKeyIndex = -1;
				return;
			}

			int index = -1;

			// Scans from the end for the last key at or below the argument, so among keys with
			// equal X the last in sort order is chosen.
			for (int k = keys.Count - 1; k >= 0; k--)
			{
				if (keys[k].Value.X <= argument)
				{
					index = k;
					break;
				}
			}

			// 1st key in the curve
			if (index == -1)
			{
				firstKey = secondKey = keys[0];
				firstKeyIndex = secondKeyIndex = 0;
			}
			// Last key in the curve
			else if (index == keys.Count - 1)
			{
				int key = keys.Count - 1;

				firstKey = secondKey = keys[key];

				firstKeyIndex = secondKeyIndex = key;
			}
			// Key in the middle of the curve
			else
			{
				firstKey = keys[index];
				firstKeyIndex = index;
				secondKey = keys[index + 1];
				secondKeyIndex = index + 1;
			}
		}

		public CurveKey GetKey(int keyIndex)
		{
			// Clamping means the cubic interpolation's neighbour lookups at index -1 or Count get
			// the end keys back.
			return keys[GameMath.Clamp(keyIndex, 0, keys.Count - 1)];
		}

		public CurveKey GetPreviousKey(CurveKey key)
		{
			int keyIndex = keys.IndexOf(key);

			if (keyIndex > 0)
			{
				keyIndex--;
			}

			return keys[keyIndex];
		}

		public CurveKey GetNextKey(CurveKey key)
		{
			int keyIndex = keys.IndexOf(key);

			if (keyIndex < keys.Count - 1)
			{
				keyIndex++;
			}

			return keys[keyIndex];
		}

		public Range<float> ArgumentRange
		{
			get
			{
				// Recomputed only after an edit; the first and last keys give Min and Max because
				// the list is sorted. An empty curve reports 0 to 0.
				if (argumentRangeDirty)
				{
					if (keys.Count > 0)
					{
						argumentRange = new Range<float>(keys[0].Value.X, keys[keys.Count - 1].Value.X);
					}
					else
					{
						argumentRange = new Range<float>(0, 0);
					}

					argumentRangeDirty = false;
				}

				return argumentRange;
			}
		}

		public IEnumerable<CurveKey> Keys => keys;

		public CurveWrapMode BeforeWrapMode { get; set; }
		public CurveWrapMode AfterWrapMode { get; set; }

		public int KeyCount => keys.Count;

		public bool Empty => keys.Count == 0;

		IEnumerator<CurveKey> IEnumerable<CurveKey>.GetEnumerator()
		{
			return keys.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return keys.GetEnumerator();
		}

		public Curve Copy()
		{
			// The new list holds the same CurveKey objects; the copy keeps the default Clamp wrap
			// modes and raises no events.
			return new Curve {keys = keys.ToList()};
		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is Curve && Equals((Curve)obj);
		}

		/// <summary>
		/// Folds the key count and each key's X, Y and interpolation, the fields Equals compares;
		/// unchecked lets the multiplications wrap.
		/// </summary>
		public override int GetHashCode() => keys.Aggregate((17 * 23) + keys.Count, (h, k) => unchecked((((h * 23) + k.Value.X.GetHashCode()) * 23 + k.Value.Y.GetHashCode()) * 23 + k.Interpolation.GetHashCode()));

		public bool Equals(Curve other)
		{
			// Different number of vertices
			if (other.keys.Count != keys.Count)
			{
				return false;
			}

			// Key values are diferent
			for (int k = 0; k < keys.Count; k++)
			{
				if (other.keys[k].Value != keys[k].Value || other.keys[k].Interpolation != keys[k].Interpolation)
				{
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Value.X is the argument and Value.Y the result at that point; Id identifies the key for
	/// SetKey and RemoveKey and orders keys sharing an X.
	/// </summary>
	public class CurveKey
	{
		public Vector2 Value;
		public CurveInterpolation Interpolation;
		public int Id;
	}
}
