/*
 * Shows an on-screen race countdown of 3, 2, 1 and then a localized GO, each with a sound cue, and
 * raises OnCountdownDone when it ends. Two identical 400×400 text containers take turns: each step
 * writes into the current one, hides the other, and runs a chain of scale tweens and a delay whose
 * completion callbacks lead to the next step. _currentIndex, _currentText and _currentContainer
 * carry the state between callbacks. Init must run, on being added to the stage, before PlayAnim,
 * Pause or Resume are called.
 */
using Game;
using Game.Utils;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.VSS;
using UserInterface.Config;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Racing
{
	public class CountdownAnim : ContainerControl
	{
		public delegate void CountdownDone();
		/// <summary>
		/// Invoked once per PlayAnim, after the GO step finishes; a null handler is skipped.
		/// </summary>
		public CountdownDone OnCountdownDone;

		public ContainerControl _text1Container;
		public ContainerControl _text2Container;
		public TextBase _text1;
		public TextBase _text2;
		/// <summary>
		/// The pair being animated in the current step; OnAnimComplete swaps it to the other pair
		/// each step.
		/// </summary>
		public ContainerControl _currentContainer;
		public TextBase _currentText;

		TextBase _pausedLabel;

		public bool IsPlaying { get; private set; } = false;

		/// <summary>
		/// 3, 2 and 1 are shown as digits, 0 means GO, and reaching -1 ends the countdown.
		/// </summary>
		private int _currentIndex = 3;

		private AudioGlobalActorComponent _audioGlobalActorComponent;

		private Tween _currentTween;
		private Tween _prevTween;

		public CountdownAnim() : base()
		{
			// Child controls are built only once this control is on the stage, where Init reads
			// LocalViewport to place them.
			AddedToStage += Init;
		}

		private void Init(object sender, System.EventArgs e)
        {
			var vb = LocalViewport;

			_audioGlobalActorComponent = GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>();

			_text1Container = new ContainerControl();
			_text1Container.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 400, 400);
			AddChild(_text1Container);
			{
				_text1 = new TextBase
				{
					Name = "_text1",
					FontSize = 256,
					Width = _text1Container.AnchorBounds.Width,
					Height = _text1Container.AnchorBounds.Height,
					AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Squeeze,
					FontName = "SairaExtraCondensed-BoldItalic",
					TextColor = 0xffffff,
					Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
					VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center,
					MouseEnabled = false,
					Text = "3",
					Filters = TextColors.BlackShadowRace,
				};
				_text1Container.AddChild(_text1);
				// Centres the 400-wide box in the viewport, e.g. a viewport at X 0 and width 1920
				// gives 960 - 200 = 760.
				_text1Container.X = (vb.X + vb.Width * 0.5f) - (_text1Container.AnchorBounds.Width * 0.5f);
				_text1Container.Y = (vb.Y + vb.Height * 0.5f) - (_text1Container.AnchorBounds.Height * 0.5f);
				// Pivot at the box centre, so the scale tweens grow and shrink around the middle
				// instead of a corner.
				_text1Container.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
			}

			_text2Container = new ContainerControl();
			_text2Container.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 400, 400);
			AddChild(_text2Container);
			{
				_text2 = new TextBase
				{
					Name = "_text2",
					FontSize = 256,
					Width = _text2Container.AnchorBounds.Width,
					Height = _text2Container.AnchorBounds.Height,
					AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Squeeze,
					FontName = "SairaExtraCondensed-BoldItalic",
					TextColor = 0xffffff,
					Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
					VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center,
					MouseEnabled = false,
					Text = "3",
					Filters = TextColors.BlackShadowRace,
				};
				_text2Container.AddChild(_text2);
				// Starts hidden because the first step, 3, is shown in the first container.
				_text2Container.Alpha = 0f;
				_text2Container.X = (vb.X + vb.Width * 0.5f) - (_text2Container.AnchorBounds.Width * 0.5f);
				_text2Container.Y = (vb.Y + vb.Height * 0.5f) - (_text2Container.AnchorBounds.Height * 0.5f);
				_text2Container.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
			}

			_pausedLabel = new TextBase
			{
				Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
				VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center,
				FontName = "SairaExtraCondensed-BoldItalic",
				FontSize = 64,
				Width = 800,
				Height = 72,
				TextColor = 0xb8f1ff,
				Filters = TextColors.BlueShadow,
				Text = "menu.PAUSED".LocString()
			};
			AddChild(_pausedLabel);
			_pausedLabel.X = (vb.X + vb.Width * 0.5f) - (_pausedLabel.Width * 0.5f);
			// Puts the label its own height plus 400 above the second text's Y.
			_pausedLabel.Y = _text2.Y - _pausedLabel.Height - 400;
			_pausedLabel.Visible = false;
		}

		public void Resume()
		{
			IsPlaying = true;

			_pausedLabel.Visible = false;

			if (_prevTween != null)
				_prevTween.Resume();
			if (_currentTween != null)
				_currentTween.Resume();

		}

		/// <summary>
		/// Freezes whichever tween is running, including the hold delay, so the countdown continues
		/// from the same point on Resume.
		/// </summary>
		public void Pause()
		{
			IsPlaying = false;

			_pausedLabel.Visible = true;

			if (_prevTween != null)
				_prevTween.Pause();
			if (_currentTween != null)
				_currentTween.Pause();
		}

		/// <summary>
		/// Restarts from 3 in the first container; the rest of the sequence runs from tween
		/// callbacks.
		/// </summary>
		public void PlayAnim()
		{
			IsPlaying = true;
			_currentIndex = 3;

			_currentText = _text1;
			_currentContainer = _text1Container;

			StepDown();
		}

		private void StepDown()
		{
			// Index 0 is the GO step, with its own sound, a green colour and localized text
			// instead of a digit.
			if (_currentIndex > 0)
			{
				_audioGlobalActorComponent.StartAction("Play sfx_racing_countdown");
				_currentText.TextColor = 0xffffff;
				_currentText.Text = _currentIndex.ToString();

			}
			else
			{
				_audioGlobalActorComponent.StartAction("Play sfx_racing_countdown_go");
				_currentText.TextColor = 0x79f970;
				_currentText.Text = "menu.GO".LocString();
				// Recentres the text horizontally in the 400-wide container from its current
				// Width.
				_currentText.X = (_currentContainer.AnchorBounds.Width * 0.5f) - (_currentText.Width * 0.5f);
			}

			var vb = LocalViewport;
			var targetX = _currentText.X;

			// From the second step on, hides the container that showed the previous number; the
			// first step skips this.
			if (_currentIndex < 3)
			{
				if (_currentText == _text1)
					_text2Container.Alpha = 0f;
				else
					_text1Container.Alpha = 0f;
			}

			AddChild(_currentContainer);

			_currentContainer.Alpha = 1f;
			// Every step starts at half size and fully visible, whatever the last tween left
			// behind.
			_currentContainer.ScaleX = _currentContainer.ScaleY = 0.5f;

			// First of four chained stages: grow to 1.28 in 0.13 × 1000, settle to 0.96 in 0.26 ×
			// 1000, then 1.0 in 0.46 × 1000, then hold 0.15 × 1000, adding up to 1.0 × 1000 per
			// number.
			_currentTween = Tween.To(_currentContainer, 0.13f * 1000, new TweenProperties(
				 new
				 {
					 ScaleX = 1.28f,
					 ScaleY = 1.28f,
					 Alpha = 1f
				 }, 0f, Easing.Cubic.EaseInOut
				)
			{
				OnComplete = OnAnimPart2
			});
		}

		private void OnAnimPart2(object sender)
		{
			_currentTween = Tween.To(_currentContainer, 0.26f * 1000, new TweenProperties(
				 new
				 {
					 ScaleX = 0.96f,
					 ScaleY = 0.96f
				 }, 0f, Easing.Cubic.EaseInOut
				)
			{
				OnComplete = OnAnimPart3
			});
		}

		private void OnAnimPart3(object sender)
		{
			_currentTween = Tween.To(_currentContainer, 0.46f * 1000, new TweenProperties(
				 new
				 {
					 ScaleX = 1f,
					 ScaleY = 1f
				 }, 0f, Easing.Cubic.EaseInOut
				)
			{
				OnComplete = OnAnimPart4
			});
		}

		private void OnAnimPart4(object sender)
		{
			// The delay is kept in _currentTween too, so Pause and Resume also affect it.
			_currentTween = Tween.DelayedCall(0.15f * 1000, OnAnimComplete);
		}

		/// <summary>
		/// Trace: 3 in the first container, 2 in the second, 1 in the first, GO in the second, then
		/// the index reaches -1 and the countdown ends.
		/// </summary>
		private void OnAnimComplete(object sender)
		{
			if (_currentText == _text1)
			{
				_currentText = _text2;
				_currentContainer = _text2Container;
			}
			else
			{
				_currentText = _text1;
				_currentContainer = _text1Container;
			}

			_currentIndex--;

			if (_currentIndex > -1)
			{
				StepDown();
			}
			else
			{
				// IsPlaying is cleared before the callback, so a handler that calls PlayAnim again
				// sees a consistent state.
				IsPlaying = false;
				OnCountdownDone?.Invoke();
			}
		}
	}
}
