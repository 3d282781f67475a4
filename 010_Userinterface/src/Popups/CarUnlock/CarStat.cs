/*
 * Draws one car statistic row: a large number on the right half, a label that wipes in from left
 * to right, and a 0–100 progress bar along the bottom. SetValue writes the number at once.
 * TweenToValue starts the label, number and bar fade-ins and builds a clip sequence that waits out
 * the row's delay and then animates the bar. Advance plays that sequence each frame and turns off
 * NeedsAdvance when it ends, while StopAnim halts the fade-ins. The Stat kind set at construction
 * picks how the number is formatted.
 */
using System;

using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

using UserInterface.Animations;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Animation;
using Game.Motion;

namespace UserInterface.Popups.CarUnlock
{
	internal class CarStat : Control
	{
		private UserInterface.Widgets.ProgressBar _slider;
		private Textfield _value;
		private ClipSequence _sequence;
		private Tween _valueFadeIn;
		private Tween _sliderFadeIn;
		private FadeInLeftToRight _statFadeIn;
		private TimeSpan _fadeInDelay;
		/// <summary>
		/// Resting X of the number text; TweenToValue slides the text back to it from half the row
		/// width further left.
		/// </summary>
		private float _endPosX;
		private const float _barHeight = 10;

		public enum Stat
		{
			TopSpeed = 0,
			Acceleration = 1,
			Cornering = 2,
			Grip = 3
		}
		public Stat stat { get; private set; }
		public float value { get { return _slider.value; } }

		public CarStat(float width, float height, Stat stat, TimeSpan fadeInDelay)
		{
			_fadeInDelay = fadeInDelay;

			AnchorBounds = new Rectangle(0f, 0f, width, height);

			_value = new Textfield();
			_value.FontName = "rajdhani_semibold";
			_value.TextColor = 0xEAECF6;
			_value.AntiSpillType = AntiSpillType.None;
			_value.FontSize = 50;

			Textfield statTextField = new Textfield();
			statTextField.FontName = "rajdhani_semibold";
			statTextField.TextColor = 0x89E3F3;
			statTextField.AntiSpillType = AntiSpillType.None;
			statTextField.FontSize = 30;

			_value.X = width / 2f;
			_value.Width = width / 2f;
			_value.Height = height - _barHeight;
			_value.Align = TextFormatAlign.CENTER;
			_value.VAlign = TextFormatVAlign.CENTER;
			AddChild(_value);
			_endPosX = _value.X;


			statTextField.Width = width;
			statTextField.Height = height - _barHeight - 15;
			statTextField.Align = TextFormatAlign.LEFT;
			statTextField.VAlign = TextFormatVAlign.CENTER;
			_statFadeIn = new FadeInLeftToRight(statTextField, TimeSpan.FromSeconds(0.5), fadeInDelay, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone);
			AddChild(_statFadeIn);


			this.stat = stat;
			// The bar runs from 0 to 100, and TweenToValue measures its tween duration against
			// this span.
			float maxVal = 100;

			_slider = new UserInterface.Widgets.ProgressBar(width, _barHeight, 0, maxVal, "Menus/assets/png/" + UserInterface.Assets.unlock_popup.slider_fill, "Menus/assets/png/" + UserInterface.Assets.unlock_popup.slider_fill, "Menus/assets/png/" + UserInterface.Assets.unlock_popup.slider_glow, 0, 4 * 6);
			_slider.SetBgColor(0x2C7DBA);
			// Places the bar 5 units above the row's bottom edge.
			_slider.Y = height - _slider.AnchorBounds.Height - 5f;
			AddChild(_slider);
			// Fills the number text before any tween runs.
			SetValue(0);
		}

		public void StopAnim()
		{
			_statFadeIn.Stop();
			NeedsAdvance = false;
			if (_valueFadeIn != null)
			{
				_valueFadeIn.Stop();
			}

			if (_sliderFadeIn != null)
			{
				_sliderFadeIn.Stop();
			}
		}

		public void SetValue(float value)
		{
			// Dropping the sequence stops Advance from driving the bar any further.
			_sequence = null;
			UpdateValue(value);
		}

		public void TweenToValue(float value, float speed)
		{
			// Duration is the fraction of the bar range to cover, divided by speed. Going from 0
			// to 50 on the 0–100 bar at speed 0.5 gives 0.5 / 0.5 = 1 second. A zero speed gives
			// an infinite or NaN value, which TimeSpan.FromSeconds rejects.
			TimeSpan duration = TimeSpan.FromSeconds(Math.Abs((value - _slider.value) / (_slider.maxValue - _slider.minValue)) / speed);
			_sequence = new ClipSequence();
			// The silence holds the bar still for the same delay the label and number wait before
			// fading in.
			_sequence.Append(new Silence(_fadeInDelay));
			Tween<float> tween = new Tween<float>(duration, _slider.value, value, Interpolation.Lerp, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone);
			tween.OnUpdate += new Tween<float>.UpdateHandler(UpdateSlider);
			_sequence.Append(tween);

			_statFadeIn.Play();

			_value.X = _endPosX;
			// Start point for the slide: with width 400 the number rests at 200 and starts at 0.
			_value.X = _value.X - this.AnchorBounds.Width / 2;
			_value.Alpha = 0.00001f;
			_valueFadeIn = Ixtarex.Engine.UI.Animation.Tween.To(_value, 800f, new Ixtarex.Engine.UI.Animation.TweenProperties(new  { X = _endPosX, Alpha = 1f }, (float)_fadeInDelay.TotalMilliseconds, new Ixtarex.Engine.UI.Animation.Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut)), null);

			_slider.Alpha = 0.00001f;
			_sliderFadeIn = Ixtarex.Engine.UI.Animation.Tween.To(_slider, 800f, new Ixtarex.Engine.UI.Animation.TweenProperties(new  { Alpha = 1f }, (float)_fadeInDelay.TotalMilliseconds, new Ixtarex.Engine.UI.Animation.Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut)), null);

			// The text shows the target value at once; only the bar animates toward it.
			UpdateValue(value);
			NeedsAdvance = true;
		}

		/// <summary>
		/// Keeps requesting frames while a sequence is playing. Once Play reports it is done, the
		/// sequence is dropped and NeedsAdvance is cleared.
		/// </summary>
		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			NeedsAdvance = true;

			// Animation to display car stat
			if (_sequence != null && _sequence.Play(dt, false) == false)
			{
				_sequence = null;
				NeedsAdvance = false;
			}
		}

		private void UpdateValue(float value)
		{
			switch (this.stat)
			{
			case Stat.TopSpeed:
				_value.Text = string.Format("{0:0}", value);
				break;

			case Stat.Acceleration:
				// Shows 60 divided by the value, with one decimal: 6 shows 10.0 and 12 shows 5.0.
				_value.Text = string.Format("{0:0.0}", 60f / value);
				break;

			case Stat.Cornering:
				_value.Text = string.Format("{0:0.00}", value);
				break;

			case Stat.Grip:
				_value.Text = string.Format("{0:0.00}", value);
				break;
			}
		}

		private void UpdateSlider(float value, float progress)
		{
			_slider.value = value;

			// The glow fades only over the second half: progress 0.5 gives alpha 1, 0.75 gives 0.5
			// and 1 gives 0.
			if (progress >= 0.5f)
			{
				_slider.glow.Alpha = (1.0f - progress) * 2.0f;
			}
		}
	}
}
