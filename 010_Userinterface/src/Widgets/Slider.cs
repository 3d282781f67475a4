/*
 * Implements a horizontal slider whose value is clamped to a min-max range and optionally rounded
 * to whole numbers. Every change goes through the value setter, which clamps, rounds, redraws the
 * fill and knob, and notifies listeners. A tap on the background jumps to the tapped position.
 * Dragging starts on the knob and is tracked by handlers attached to the stage only while the
 * slider is on stage.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Widgets
{
	class Slider : Control, Ixtarex.Aspects.IFastAccess
	{
		public delegate void OnValueChanged(float value);
		public OnValueChanged onValueChanged;

		public bool interactable { get; set; } = true;

		/// <summary>
		/// Reassigning the current value reapplies rounding when the flag is switched on, and it
		/// fires onValueChanged.
		/// </summary>
		public bool wholeNumbers { get { return _wholeNumbers; } set { _wholeNumbers = value; this.value = _value; } }
		public float value
		{
			get
			{
				return _value;
			}
			set
			{
				// With wholeNumbers, rounding happens after clamping, so a whole-number range
				// keeps the result in range.
				_value = GameMath.Clamp(value, _minValue, _maxValue);
				if (_wholeNumbers)
				{
					_value = (float)Math.Round(_value);
				}
				UpdateVisuals();
				// Listeners are notified on every assignment, even when the stored value is
				// unchanged.
				onValueChanged?.Invoke(_value);
			}
		}
		public float minValue
		{
			get { return _minValue; }
			set
			{
				_minValue = value;
				// Unlike the value setter, this re-clamps without rounding or invoking
				// onValueChanged.
				_value = GameMath.Clamp(_value, _minValue, _maxValue);
				UpdateVisuals();
			}
		}
		public float maxValue
		{
			get { return _maxValue; }
			set
			{
				_maxValue = value;
				_value = GameMath.Clamp(_value, _minValue, _maxValue);
				UpdateVisuals();
			}
		}

		public NineSliceSprite bg { get; private set; }
		public NineSliceSprite fill { get; private set; }
		public Control knob { get; private set; }

		float _value;
		float _minValue;
		float _maxValue;
		float _fillMargins;
		bool _wholeNumbers;
		bool _grabbedKnob;
		/// <summary>
		/// Value and local touch position captured when the knob is grabbed; dragging adds an
		/// offset to these, not an absolute position.
		/// </summary>
		float _originalValue;
		Ixtarex.Engine.Vector2 _grabKnobPosition;

		public Slider(float width, float height, float minValue, float maxValue, bool wholeNumbers, string bgImg, string fillImg, Control knob, float fillMargins = 0)
		{
			_fillMargins = fillMargins;

			_minValue = minValue;
			_maxValue = maxValue;
			_wholeNumbers = wholeNumbers;

			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);
			if (String.IsNullOrEmpty(bgImg))
			{
				bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, width, height, 0, 0, 0, 0);
				bg.Alpha = 0.00001f;
				AddChild(bg);
			}
			else
			{
				bg = new NineSliceSprite(bgImg, width, height, 0, 0, 0, 0);
				AddChild(bg);
			}
			bg.Name = "SliderBG";

			if (String.IsNullOrEmpty(fillImg))
			{
				fill = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, 1, height - fillMargins * 2, 0, 0, 0, 0);
				fill.X = _fillMargins;
				fill.Y = _fillMargins;
				fill.Alpha = 0.00001f;
				AddChild(fill);
			}
			else
			{
				fill = new NineSliceSprite(fillImg, 1, height - fillMargins * 2, 0, 0, 0, 0);
				fill.X = _fillMargins;
				fill.Y = _fillMargins;
				AddChild(fill);
			}

			if (knob != null)
			{
				this.knob = knob;
				// Centres the knob vertically: a height of 40 with a knob 20 high gives Y = 10.
				this.knob.Y = (height - knob.AnchorBounds.Height) / 2;
				this.knob.TouchBegin += GrabKnob;
				AddChild(this.knob);
			}

			fill.MouseEnabled = fill.MouseChildren = false;
			bg.TouchTap += TapSlider;

			UpdateVisuals();

			AddedToStage += OnAdded;
			RemovedFromStage += OnRemoved;
		}

		void OnAdded(System.Object sender, System.EventArgs e)
		{
			// These handlers are on the Stage rather than the knob, so moves and releases keep
			// arriving while the finger is outside the slider; OnRemoved detaches them again.
			Stage.CaptureTouchMove += MoveKnob;
			Stage.CaptureTouchEnd += ReleaseKnob;
		}

		void OnRemoved(System.Object sender, System.EventArgs e)
		{
			Stage.CaptureTouchMove -= MoveKnob;
			Stage.CaptureTouchEnd -= ReleaseKnob;
		}

		void TapSlider(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			if (interactable)
			{
				// Maps the local X linearly onto the range: width 200, range 0..10 and a tap at x
				// 50 give 2.5, which Math.Round turns into 2 when wholeNumbers is set.
				value = (touchEvent.LocalPos.X / AnchorBounds.Width) * (_maxValue - _minValue) + _minValue;
			}
		}

		void GrabKnob(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			if (interactable)
			{
				_grabKnobPosition = GlobalToLocal(touchEvent.GlobalPos);
				_originalValue = value;
				_grabbedKnob = true;
			}
		}

		void MoveKnob(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			if (_grabbedKnob)
			{
				Vector2 evtPos = GlobalToLocal(touchEvent.GlobalPos);
				float knobPosDiff = evtPos.X - _grabKnobPosition.X;
				// The change is relative to the grab point, so the knob does not jump under the
				// finger: original 4, a 40 px drag on a 200 px track with range 10 gives 4 + 2 =
				// 6.
				value = _originalValue + (knobPosDiff / AnchorBounds.Width) * (_maxValue - _minValue);
			}
		}

		void ReleaseKnob(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			_grabbedKnob = false;
		}

		void UpdateVisuals()
		{
			// Fraction of the range, 0 at min and 1 at max.
			float visualPos = (_value - _minValue) / (_maxValue - _minValue);
			// Example: width 200, margins 5 and a fraction of 0.25 give (200 - 10) * 0.25 = 47.5.
			float fillTargetWidth = (AnchorBounds.Width - _fillMargins * 2) * visualPos;
			fill.Width = fillTargetWidth;
			fill.Visible = visualPos > 0;
			if (knob != null)
			{
				knob.X = fillTargetWidth - knob.AnchorBounds.Width / 2;
			}
		}
	}
}
