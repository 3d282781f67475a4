/*
 * Plays the looping "brake" demo on a race tutorial slide when the saved settings select touch
 * control. A hand and its shadow grow in two tween stages, then both move down and the shadow also
 * drifts left and fades. After RepeatDelayTime, the positions, scales and alpha recorded in Init
 * are restored and the cycle repeats. Init must run before StartAnim. In keyboard and mouse mode
 * only that image shows and nothing animates.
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
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\RaceTutorial\\Slides\\BrakeSlide.cs", "", 12), UIAsset("Menus/UITemplates/race_tutorial/brake_slide.ui")]
	public class BrakeSlide : BaseSlide, IFastAccess
	{
		public int HandAnimDuration = 489;

		public int RepeatDelayTime = 1250;

		public int AnimDelay = 100;

		/// <summary>
		/// Total scale added during a cycle. The first stage adds 75% of it (0.3 with 0.4), and the
		/// second stage reaches the full 0.4.
		/// </summary>
		public float HandScaleVariation = 0.4f;

		private Tween _handAnimation;

		private Tween _handShadowAnimation;

		private Tween _repeatDelay;

		private float _handOScale;

		private Vector2 _handOPos;

		private Vector2 _handShadowOPos;

		private float _handShadowOScale;

		private GreaseSettingsComponent _greaseSettings;

		private TextBase Label;

		private BitmapBase Phone;

		private BitmapBase KeyboardMouse;

		private BitmapBase ShadowHand;

		private BitmapBase Hand;

		protected override void Init(object sender, EventArgs e)
		{
			base.Init(sender, e);
			_greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			KeyboardMouse.Visible = _greaseSettings.SavedSettings.UseMouseKeyboardControl;
			Phone.Visible = (Hand.Visible = (ShadowHand.Visible = !_greaseSettings.SavedSettings.UseMouseKeyboardControl));
			// The pivot is centred so scaling grows from the middle. It is set before the
			// positions below are recorded, so later resets use the same pivot.
			Hand.NormalizedPivot = new Vector2(0.5f, 0.5f);
			ShadowHand.NormalizedPivot = new Vector2(0.5f, 0.5f);
			_handOScale = Hand.ScaleX;
			_handShadowOScale = ShadowHand.ScaleX;
			_handOPos = new Vector2(Hand.X, Hand.Y);
			_handShadowOPos = new Vector2(ShadowHand.X, ShadowHand.Y);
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
			// These resets are needed because the previous cycle left both images enlarged and
			// moved 40 down, with the shadow also shifted 20 left and faded.
			Hand.ScaleX = (Hand.ScaleY = _handOScale);
			Hand.X = _handOPos.X;
			Hand.Y = _handOPos.Y;
			ShadowHand.X = _handShadowOPos.X;
			ShadowHand.Y = _handShadowOPos.Y;
			ShadowHand.ScaleX = (ShadowHand.ScaleY = _handShadowOScale);
			ShadowHand.Alpha = 1f;
			// Both tweens wait AnimDelay and then run for 366.75 (489 × 0.75). Only the hand tween
			// carries the callback, so the shadow simply runs alongside it.
			_handAnimation = Tween.To(Hand, HandAnimDuration * 0.75f, new TweenProperties(new { ScaleX = _handOScale + HandScaleVariation * 0.75f, ScaleY = _handOScale + HandScaleVariation * 0.75f }, AnimDelay, Back.EaseIn)
			{
				OnComplete = OnHandUpAnimDone
			});
			_handShadowAnimation = Tween.To(ShadowHand, HandAnimDuration * 0.75f, new TweenProperties(new { Alpha = 0.8f, ScaleX = _handShadowOScale + HandScaleVariation * 0.75f, ScaleY = _handShadowOScale + HandScaleVariation * 0.75f }, AnimDelay, Back.EaseIn));
		}

		private void OnHandUpAnimDone(object sender)
		{
			// Second stage runs for 317.85 (489 × 0.65) and pushes the hand 40 below its recorded
			// Y.
			_handAnimation = Tween.To(Hand, HandAnimDuration * 0.65f, new TweenProperties(new { ScaleX = _handOScale + HandScaleVariation, ScaleY = _handOScale + HandScaleVariation, Y = _handOPos.Y + 40f }, 0f, Exponential.EaseOut)
			{
				OnComplete = OnStartOver
			});
			_handShadowAnimation = Tween.To(ShadowHand, HandAnimDuration * 0.65f, new TweenProperties(new { ScaleX = _handShadowOScale + HandScaleVariation, ScaleY = _handShadowOScale + HandScaleVariation, Alpha = 0.5f, Y = _handShadowOPos.Y + 40f, X = _handShadowOPos.X - 20f }, 0f, Exponential.EaseOut));
		}

		private void OnStartOver(object sender)
		{
			// Pause between the end of the push and the next cycle.
			_repeatDelay = Tween.DelayedCall(RepeatDelayTime, OnRepeat, null);
		}

		private void OnRepeat(object sender)
		{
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
				// These fields stay null until a cycle has run, so each one is checked before it
				// is stopped.
				if (_handAnimation != null)
				{
					_handAnimation.Stop();
				}
				if (_repeatDelay != null)
				{
					_repeatDelay.Stop();
				}
			}
		}

		private void InitializeEvents()
		{
		}
	}
}
