/*
 * Animates a text field glyph by glyph, easing each numeric field of a per-glyph transform from a
 * begin value to an end value. SetAnimation stores the begin and end transforms and the timing,
 * and each non-empty text change refills one transform per character with the begin value.
 * StartAnimating hooks the shared ticker, and every tick advances a counter, tweens the glyphs
 * whose window is open, pushes the array to SetGlyphTransforms and raises Complete once all glyphs
 * are past their window. The IFastAccess members read and write the animation state by integer
 * token, and forward tokens on other levels to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Text;

using Ixtarex.Engine.UI.Animation.Easing;
using System.Globalization;

namespace Ixtarex.Engine.UI.Controls
{
	public class TextAnimated : Textfield, IFastAccess
	{
		public enum SplitType
		{
			Letter,
		}

		public delegate double TweeningFunctionDelegate (double t, double b, double c, double d);

		public TweeningFunctionDelegate TweeningFunction;

		public delegate void CompleteDelegate(object sender);

		public event CompleteDelegate Complete;

		protected int delayBetweenAnimationsStart;
		protected int animationLength;

		int currentUpdate = 0;

		protected GlyphTransform beginObj;
		protected GlyphTransform endObj;

		protected GlyphTransform[] tweenedObjects;

		public TextAnimated () : base ()
		{
			TweeningFunction = Quadratic.EaseOut;
			TextChanged += TextAnimated_TextChanged;
		}

		public override void Dispose ()
		{
			Ticker.Instance.Tick -= AnimateGlyphHandler;
			TextChanged -= TextAnimated_TextChanged;
			base.Dispose ();
		}

		public void SetAnimation (GlyphTransform begin, GlyphTransform end, int length, int delay)
		{
			beginObj = begin;
			endObj = end;
			animationLength = length;
			// The delay is kept at 1 or more because the tick handler divides by it.
			delayBetweenAnimationsStart = Math.Max(delay, 1);
		}

		public void StartAnimating ()
		{
			currentUpdate = 0;
			Ticker.Instance.Tick += new Ticker.TickEventHandler(AnimateGlyphHandler);
		}

		public void GoToEnd () {
			Ticker.Instance.Tick -= new Ticker.TickEventHandler(AnimateGlyphHandler);
			currentUpdate = 0;
			// This needs text to have been set non-empty first, since that is what creates
			// tweenedObjects.
			for (var i = 0; i < tweenedObjects.Length; i++) {
				tweenedObjects[i] = endObj;
			}
			SetGlyphTransforms(tweenedObjects);
		}

		void AnimateGlyphHandler (object sender, EventArgs e)
		{
			// Glyph i starts at tick i*delay and runs for animationLength ticks. With delay 2,
			// length 10 and currentUpdate 15, startIndex is (15-1-10)/2 = 2 and endIndex is 15/2 =
			// 7, so glyphs 2 to 7 are updated. Negative results truncate toward zero and are
			// clamped to 0 below.
			var startIndex = (currentUpdate-1-animationLength)/delayBetweenAnimationsStart;
			var endIndex = currentUpdate/delayBetweenAnimationsStart;
			var index = 0;
			startIndex = Math.Max (startIndex, 0);
			endIndex = Math.Min (endIndex, tweenedObjects.Length-1);
			if (startIndex > tweenedObjects.Length)
			{
				Ticker.Instance.Tick -= new Ticker.TickEventHandler(AnimateGlyphHandler);
				Complete?.Invoke (this);
				return;
			}
			for (index=startIndex; index <=endIndex; index++)
			{
				// For the example, glyph 2 gets step 15-4 = 11 and glyph 7 gets step 1.
				int step = currentUpdate - index * delayBetweenAnimationsStart;
				GlyphTransform target = tweenedObjects[index];
				System.Reflection.FieldInfo[] targetFields = target.GetType().GetFields();

				foreach (var field in targetFields)
				{
					string fieldName = field.Name;

					// Each field is looked up by name on the begin and end objects, converted to
					// the target field's type and then to double. Every field therefore has to
					// exist on both objects and be numeric.
					float beginValue = (float)Convert.ToDouble(
						Convert.ChangeType(beginObj.GetType().GetField(field.Name).GetValue(beginObj), field.FieldType),
						CultureInfo.InvariantCulture);
					float finalValue = (float)Convert.ToDouble(
						Convert.ChangeType(endObj.GetType().GetField(field.Name).GetValue(endObj), field.FieldType),
						CultureInfo.InvariantCulture);

					// The arguments are elapsed ticks, start value, total change and duration.
					float current = (float)TweeningFunction(step,
						beginValue,
						finalValue - beginValue,
						animationLength);

					// The transform goes through an object reference so SetValue changes the
					// instance that is cast back and stored.
					object targetObj = target;
					field.SetValue (targetObj, current);
					target = (GlyphTransform)targetObj;
					tweenedObjects[index] = target;
				}
				// A step past the length would overshoot the curve, so the glyph is snapped to the
				// exact end transform.
				if (step >= animationLength) {
					tweenedObjects[index] = endObj;
				}

			}
			SetGlyphTransforms(tweenedObjects);
			currentUpdate++;
		}

		void TextAnimated_TextChanged (object sender, EventArgs args)
		{
			// An empty text keeps the previous array. SetAnimation should run before the text is
			// set so that glyphs start from the intended begin transform.
			if (Text != "")
			{
				SetTweenedObjects();
			}
		}

		void SetTweenedObjects()
		{
			tweenedObjects = new GlyphTransform[Text.Length];
			for(int i = 0 ; i < Text.Length ; ++i)
				tweenedObjects[i] = beginObj;
			SetGlyphTransforms (tweenedObjects);
		}
		void IFastAccess.SetFastValue (int token, int level, object value)
		{
			// A nonzero level belongs to an ancestor class, so it is passed on with the level
			// reduced by one.
			if (level != 0) {
				base.SetFastValueAtLevel (token, level-1, value);
			} else {
				switch(token) {
					case 1:
						TweeningFunction = (TweeningFunctionDelegate)value;
						break;
					case 2:
						Complete = (CompleteDelegate)value;
						break;
					case 3:
						delayBetweenAnimationsStart = (Int32)value;
						break;
					case 4:
						animationLength = (Int32)value;
						break;
					case 5:
						currentUpdate = (Int32)value;
						break;
					case 6:
						beginObj = (GlyphTransform)value;
						break;
					case 7:
						endObj = (GlyphTransform)value;
						break;
					default:
						 throw new FastAccessException(token);
				}
			}
		}

		object IFastAccess.GetFastValue (int token, int level)
		{
			if (level != 0) {
				return base.GetFastValueAtLevel (token, level-1);
			} else {
				switch(token) {
					case 1:
						return TweeningFunction;
					case 2:
						return Complete;
					case 3:
						return delayBetweenAnimationsStart;
					case 4:
						return animationLength;
					case 5:
						return currentUpdate;
					case 6:
						return beginObj;
					case 7:
						return endObj;
					default:
						 throw new FastAccessException(token);
				}
			}
		}

		static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// The lock makes the lazy creation of the shared map happen only once when several threads
		/// call at the same time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int cue (FastTokenKey fastTokenKey, int level)
		{
			if (TextAnimated.__FastAccessMap == null) {
				TextAnimated.__FastAccessMap = new Dictionary<FastTokenKey, int>{
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "TweeningFunction"), 1},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "Complete"), 2},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "delayBetweenAnimationsStart"), 3},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "animationLength"), 4},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "currentUpdate"), 5},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "beginObj"), 6},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.TextAnimated", "endObj"), 7},
				};
			}
			int fieldId;
			if (!(TextAnimated.__FastAccessMap.TryGetValue (fastTokenKey, out fieldId))) {
				// was not found in the dictionary, maybe it is public
				fieldId = Textfield.GetFastTokenAtLevel (fastTokenKey, level+1);
			} else {
				// The level is packed into the bits from 24 upward, above the token number.
				fieldId |= (level << 24);
			}
			return fieldId;
		}

	}

}
