/*
 * Plays the looping "tap to accelerate" demo on a race tutorial slide, but only when the saved
 * settings select touch control. Otherwise only the keyboard and mouse art is shown and no tweens
 * start. Init must run before StartAnim: it loads the settings that every later step rechecks and
 * records the resting scales that every tween returns to. Each cycle shrinks the hand down to
 * rest, pops the primary pulse, then runs a delayed secondary pulse. That pulse's completion
 * starts a looping copy of it and schedules the restart of the whole cycle.
 */
using Game.Components.Settings;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface.Controls;

namespace UserInterface.Popups.RaceTutorial.Slides
{
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\RaceTutorial\\Slides\\AccelerateSlide.cs", "", 14), UIAsset("Menus/UITemplates/race_tutorial/accelerate_slide.ui")]
	public class AccelerateSlide : BaseSlide, IFastAccess
	{
		/// <summary>
		/// Wait before the next cycle, counted from the end of the first secondary pulse. It runs
		/// alongside the looping pulse, not after it.
		/// </summary>
		public int DelayRestartTime = 2750;

		/// <summary>
		/// Base length that every tween time here is scaled from. With 489, the hand takes 366.75,
		/// the primary pulse 244.5, and each secondary pulse 1222.5. The secondary pulse waits
		/// 195.6 the first time and 586.8 when looping.
		/// </summary>
		public int HandAnimDuration = 489;

		private BitmapBase Phone;

		private BitmapBase PulseCircle;

		private BitmapBase SecondaryPulseCircle;

		private BitmapBase Hand;

		private BitmapBase Road;

		private TextBase Label;

		private Tween _handAnim;

		private Tween _primaryPulseAnim;

		private Tween _secondaryPulseAnim;

		private Tween _delayRestart;

		private float _handOScale;

		private float _primaryPulseOScale;

		private float _secondaryPulseOScale;

		private GreaseSettingsComponent _greaseSettings;

		/// <summary>
		/// Looked up by name on every read and may be null, which is why Init checks it before use.
		/// </summary>
		private BitmapBase KeyboardMouse
		{
			get
			{
				return GetChildByName("KeyboardMouse") as BitmapBase;
			}
		}

		private TextBase LabelKeyboardMouse
		{
			get
			{
				return GetChildByName("LabelKeyboardMouse") as TextBase;
			}
		}

		private void InitializeEvents()
		{
		}

		protected override void Init(object sender, EventArgs e)
		{
			base.Init(sender, e);
			_greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			Phone.Visible = (Label.Visible = (Hand.Visible = (PulseCircle.Visible = (SecondaryPulseCircle.Visible = !_greaseSettings.SavedSettings.UseMouseKeyboardControl))));
			if (KeyboardMouse != null)
			{
				KeyboardMouse.Visible = _greaseSettings.SavedSettings.UseMouseKeyboardControl;
			}
			if (LabelKeyboardMouse != null)
			{
				LabelKeyboardMouse.Visible = _greaseSettings.SavedSettings.UseMouseKeyboardControl;
			}
			// Only ScaleX is recorded, and it is later applied to both axes. It is read before any
			// tween runs, so resets do not drift.
			_handOScale = Hand.ScaleX;
			_primaryPulseOScale = PulseCircle.ScaleX;
			_secondaryPulseOScale = SecondaryPulseCircle.ScaleX;
		}

		public override void StartAnim()
		{
			base.StartAnim();
			if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
			{
				AnimPart1();
			}
		}

		private void AnimPart1()
		{
			PulseCircle.Visible = false;
			SecondaryPulseCircle.Visible = false;
			// The hand starts 0.4 above its resting scale and eases back down. The previous
			// cycle's looping secondary pulse is stopped first, or two pulses would overlap.
			Hand.ScaleX = (Hand.ScaleY = _handOScale + 0.4f);
			if (_secondaryPulseAnim != null)
			{
				_secondaryPulseAnim.Stop();
			}
			_handAnim = Tween.To(Hand, HandAnimDuration * 0.75f, new TweenProperties(new { ScaleX = _handOScale, ScaleY = _handOScale }, 0f, Back.EaseIn)
			{
				OnComplete = OnHandDownAnimDone
			});
		}

		private void OnHandDownAnimDone(object sender)
		{
			PulseCircle.Visible = true;
			// Starts 0.5 below the resting scale and grows back with an overshoot.
			PulseCircle.ScaleX = (PulseCircle.ScaleY = _primaryPulseOScale - 0.5f);
			_primaryPulseAnim = Tween.To(PulseCircle, HandAnimDuration * 0.5f, new TweenProperties(new { ScaleX = _primaryPulseOScale, ScaleY = _primaryPulseOScale }, 0f, Back.EaseOut));
			SecondaryPulseCircle.ScaleX = (SecondaryPulseCircle.ScaleY = _secondaryPulseOScale);
			SecondaryPulseCircle.Alpha = 1f;
			// AnimPart1 hid this circle, so OnStart shows it only once the tween's delay has
			// passed.
			_secondaryPulseAnim = Tween.To(SecondaryPulseCircle, HandAnimDuration * 2.5f, new TweenProperties(new { ScaleX = _secondaryPulseOScale + 0.5f, ScaleY = _secondaryPulseOScale + 0.5f, Alpha = 0f }, HandAnimDuration * 0.4f, Quartic.EaseOut)
			{
				OnStart = OnStartSecondaryPulse,
				OnComplete = OnPulseAnimDone
			});
		}

		private void OnStartSecondaryPulse(object sender)
		{
			SecondaryPulseCircle.Visible = true;
		}

		private void OnPulseAnimDone(object sender)
		{
			SecondaryPulseCircle.ScaleX = (SecondaryPulseCircle.ScaleY = _secondaryPulseOScale);
			SecondaryPulseCircle.Alpha = 1f;
			// This replacement has no OnComplete, so it loops until stopped. Only the delayed call
			// below restarts the cycle.
			_secondaryPulseAnim = Tween.To(SecondaryPulseCircle, HandAnimDuration * 2.5f, new TweenProperties(new { ScaleX = _secondaryPulseOScale + 0.5f, ScaleY = _secondaryPulseOScale + 0.5f, Alpha = 0f }, HandAnimDuration * 1.2f, Quartic.EaseOut));
			_secondaryPulseAnim.Loop = true;
			_delayRestart = Tween.DelayedCall(DelayRestartTime, OnRestartAnim, null);
		}

		private void OnRestartAnim(object sender)
		{
			// The settings are checked again because they can change during the wait.
			if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
			{
				AnimPart1();
			}
		}

		public override void StopAnim()
		{
			base.StopAnim();
			if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
			{
				// Each tween stays null until its step first runs, so each one is checked before
				// it is stopped.
				if (_primaryPulseAnim != null)
				{
					_primaryPulseAnim.Stop();
				}
				if (_secondaryPulseAnim != null)
				{
					_secondaryPulseAnim.Stop();
				}
				if (_delayRestart != null)
				{
					_delayRestart.Stop();
				}
				if (_handAnim != null)
				{
					_handAnim.Stop();
				}
			}
		}
	}
}
