/*
 * Displays one daily quest row with its description, its progress count and its reward token, in
 * one of three looks: in progress, completed but unclaimed (an active claim button), or claimed.
 * SetContent rebuilds the row from quest info on each refresh. When a refresh finds the quest
 * newly claimed, BumpAnim plays a timed animation across the row's sprites. While that animation
 * runs, _claimAnimationPlaying stops SetContent from overwriting the text, colors and alphas the
 * tweens control. Touch handlers are attached when the row is added to the stage; they are
 * detached, and the claim animation cancelled, when it is removed.
 */
using Ixtarex.Aspects;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets;

namespace UserInterface.Menus.DailyQuest.Component {
	[FastAspect]
	public class DailyQuestEntry : ContainerControl {
		private int _currentState = -1;
		private int _currentIndex = -1;
		private PlayerProgressionComponent.DailyQuestInfo _data;
		/// <summary>
		/// Records that an earlier SetContent already showed the claimed look, so the bump
		/// animation plays only on the transition into that state.
		/// </summary>
		private bool _wasClaimed = false;
		/// <summary>
		/// Set by BumpAnim and cleared when the button sequence completes.
		/// </summary>
		private bool _claimAnimationPlaying = false;
		/// <summary>
		/// Shared by all eight claim sequences, so one Invoke cancels them together.
		/// </summary>
		private TweenCancellationToken _claimSequenceCancellationToken;
		/// <summary>
		/// Holds the current press or release fade, which is stopped before a new one starts so the
		/// two never run at once.
		/// </summary>
		private Tween _expositionAssetAnim;

		[Category("Sprites")]
		public IAPTokenView TokenContainer { get; set; }
		[Category("Sprites")]
		public TextBase TaskDesc { get; set; }
		[Category("Sprites")]
		public TextBase TaskCount { get; set; }
		[Category("Sprites")]
		public BitmapBase Checkmark { get; set; }
		[Category("Sprites")]
		public NineSliceSprite ExpositionEffectAsset { get; set; }
		[Category("Sprites")]
		public NineSliceSprite BgClaimed { get; set; }
		[Category("Sprites")]
		public NineSliceSprite BgClaimHighlight { get; set; }
		[Category("Sprites")]
		public NineSliceSprite BgClaimHighlightColor { get; set; }
		[Category("Sprites")]
		public FancyButtonAnimated Button { get; set; }
		[Category("Sprites")]
		public NineSliceSprite BgOngoing { get; set; }
		[Category("Sprites")]
		public NineSliceSprite TokenClaimed { get; set; }
		[Category("Sprites")]
		public TextBase TaskCountClaimed { get; set; }

		public int CurrentState => this._currentState;

		public int CurrentIndex => this._currentIndex;

		public PlayerProgressionComponent.DailyQuestInfo Data => this._data;

		/// <summary>
		/// Touch handlers are not wired here but in Init, once the row is on the stage.
		/// </summary>
		public DailyQuestEntry() {
			this.AddedToStage += this.Init;
			this.RemovedFromStage += this.Destroy;
		}

		private void Init(object sender, EventArgs e) {
			// Init unsubscribes itself, so it runs only on the first AddedToStage.
			this.AddedToStage -= this.Init;
			this.TouchEnd += this.OnTouchEnd;
			this.TouchBegin += this.OnTouchBegin;
		}

		private void Destroy(object sender, EventArgs e) {
			this.RemovedFromStage -= this.Destroy;
			this.TouchEnd -= this.OnTouchEnd;
			this.TouchBegin -= this.OnTouchBegin;
			// Cancels any running claim animation so its tweens stop when the row leaves the
			// stage.
			this.KillAnim();
		}

		private void OnTouchBegin(object sender, TouchEventArgs touchEvent) {
			// The highlight fades in only while the button is interactable, which SetContent
			// allows only in the completed-but-unclaimed state.
			if (this.ExpositionEffectAsset != null && this.Button != null && this.Button.interactable) {
				this._expositionAssetAnim?.Stop();
				this._expositionAssetAnim = Tween.To(this.ExpositionEffectAsset, 330f, new TweenProperties(1f.For(), 0f, Easing.Quartic.EaseOut));
			}
		}

		private void OnTouchEnd(object sender, TouchEventArgs touchEvent) {
			// The release fade has no interactable check, so a highlight shown by an earlier press
			// still fades to 0 even if the button was disabled in between.
			if (this.ExpositionEffectAsset != null) {
				this._expositionAssetAnim?.Stop();
				this._expositionAssetAnim = Tween.To(this.ExpositionEffectAsset, 330f, new TweenProperties(0f.For(), 0f, Easing.Quartic.EaseOut));
			}
		}

		private void KillAnim() {
			// Null when BumpAnim never ran, which the ?. covers.
			this._claimSequenceCancellationToken?.Invoke();
		}

		public void SetContent(PlayerProgressionComponent.DailyQuestInfo data, bool fromInit = true) {
			bool resetsDisplay = true;
			this._data = data;
			if (!this._claimAnimationPlaying)
				this.TaskDesc.Text = this._data.Task.Message;
			// Both count texts show "current/total", for example 3 of 5 gives "3/5".
			this.TaskCount.Text = this.TaskCountClaimed.Text = this._data.Task.CurrentAmount.ToString() + "/" + this._data.Task.TotalAmount.ToString();
			// Only the first RewardTable1 entry is shown, with its amount scaled through
			// GetTokenAmountScaled.
			int totalTokenAmount = data.GetTokenAmountScaled(this._data.Data.RewardTable1[0].Token, this._data.Data.RewardTable1[0].Amount);
			this.TokenContainer.SetContent(this._data.Data.RewardTable1[0].Token, totalTokenAmount);
			// The reset is skipped only on a live transition into claimed. This keeps the claim
			// button's border, focus animation and highlight visible while the bump animation
			// plays, instead of hiding them first.
			if (this._data.Task.IsCompleted && this._data.Task.IsClaimed && !this._wasClaimed && !fromInit)
				resetsDisplay = false;
			if (resetsDisplay) {
				this.Checkmark.Visible = false;
				this.BgClaimed.Visible = false;
				this.BgOngoing.Visible = false;
				this.Button.Border.Visible = false;
				this.Button.StateContainer.Visible = false;
				this.Button.StartFocusAnimation(false);
				this.Button.interactable = false;
				this.ExpositionEffectAsset.Alpha = 0.0f;
				this.ExpositionEffectAsset.Visible = false;
				// The default font size and count color come back only when no claim animation
				// controls them.
				if (!this._claimAnimationPlaying) {
					this.TaskCount.TextColor = 16777215U;
					this.TaskDesc.FontSize = 24;
				}
			}
			if (this._data.Task.IsCompleted && !this._data.Task.IsClaimed) {
				this.Button.StateContainer.Visible = true;
				this.Button.Border.Visible = true;
				this.Button.interactable = true;
				this.Button.StartFocusAnimation(true);
				this.ExpositionEffectAsset.Visible = true;
				if (!this._claimAnimationPlaying)
					this.SetClaimText();
			} else if (this._data.Task.IsCompleted && this._data.Task.IsClaimed) {
				this.BgOngoing.Visible = true;
				this.BgClaimed.Visible = true;
				this.Checkmark.Visible = true;
				// The bump plays only when a refresh turns an unclaimed row into a claimed one,
				// never on the initial fill.
				if (!fromInit && !this._wasClaimed)
					this.BumpAnim();
				// Without an animation, the final claimed look is set at once. During the
				// animation, the tweens in BumpAnim reach the same values: token alpha 0.7 and
				// count alpha 0.
				if (!this._claimAnimationPlaying) {
					this.SetCompletedText();
					this.TokenClaimed.Alpha = 0.7f;
					this.TaskCountClaimed.Visible = true;
					this.TaskCount.Alpha = 0.0f;
				}
				this._wasClaimed = true;
			} else {
				this.BgOngoing.Visible = true;
				if (!this._claimAnimationPlaying)
					this.TaskDesc.TextColor = 16777215U;
			}
		}

		private void SetClaimText() {
			uint claimColor;
			this.TaskDesc.TextColor = claimColor = 2825216U;
			this.TaskCount.TextColor = claimColor;
			this.TaskDesc.Text = LocStringExtensions.LocString("menu.CLAIM");
			this.TaskDesc.FontSize = 32;
		}

		/// <summary>
		/// The unused sender parameter lets this method serve as the Action&lt;object&gt;
		/// OnComplete callback in BumpAnim.
		/// </summary>
		private void SetCompletedText(object sender = null) {
			this.TaskDesc.TextColor = 6151271U;
			this.TaskDesc.Text = LocStringExtensions.LocString("menu.COMPLETED");
			this.TaskDesc.FontSize = 32;
		}

		private void BumpAnim() {
			this._claimAnimationPlaying = true;
			this._claimSequenceCancellationToken = new TweenCancellationToken();
			TweenProperties tweenProperties = new TweenProperties() {
				Ease = Easing.Quartic.EaseInOut
			};
			TweenSequence tweenSequence1 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			// The button scales 1 → 0.94 → 1.02 → 1, holds for 400, pops to 1.08 and settles at 1.
			// That totals 200+200+200+400+160+500 = 1660.
			tweenSequence1.Chain(Tween.FromTo(this.Button, 200f, tweenProperties, 1f.For(1f), 0.94f.For(0.94f), null));
			tweenSequence1.Chain(Tween.FromTo(this.Button, 200f, tweenProperties, 0.94f.For(0.94f), 1.02f.For(1.02f), null));
			tweenSequence1.Chain(Tween.FromTo(this.Button, 200f, tweenProperties, 1.02f.For(1.02f), 1f.For(1f), null));
			tweenSequence1.Chain(Tween.FromTo(this.Button, 400f, null, 1f.For(1f), 1f.For(1f), null));
			tweenSequence1.Chain(Tween.FromTo(this.Button, 160f, tweenProperties, 1f.For(1f), 1.08f.For(1.08f), null));
			tweenSequence1.Chain(Tween.FromTo(this.Button, 500f, tweenProperties, 1.08f.For(1.08f), 1f.For(1f), null));
			TweenSequence tweenSequence2 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			// The highlight holds for 600 and then fades to 0 over 400.
			tweenSequence2.Chain(Tween.FromTo(this.BgClaimHighlight, 600f, null, 1f.For(), 1f.For(), null));
			tweenSequence2.Chain(Tween.FromTo(this.BgClaimHighlight, 400f, null, 1f.For(), 0.0f.For(), null));
			TweenSequence tweenSequence3 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			tweenSequence3.Chain(Tween.FromTo(this.BgClaimHighlightColor, 200f, tweenProperties, 0.0f.For(), 1f.For(), null));
			tweenSequence3.Chain(Tween.FromTo(this.BgClaimHighlightColor, 400f, tweenProperties, 1f.For(), 0.0f.For(), null));
			this.TaskCountClaimed.Visible = true;
			TweenSequence tweenSequence4 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			// The claimed token stays hidden for 600, then fades to its resting alpha of 0.7.
			tweenSequence4.Chain(Tween.FromTo(this.TokenClaimed, 600f, null, 0f.For(), 0f.For(), null));
			tweenSequence4.Chain(Tween.FromTo(this.TokenClaimed, 400f, null, 0f.For(), 0.7f.For(), null));
			TweenSequence tweenSequence5 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			tweenSequence5.Chain(Tween.FromTo(this.TaskCount, 600f, null, 1f.For(), 1f.For(), null));
			tweenSequence5.Chain(Tween.FromTo(this.TaskCount, 400f, null, 1f.For(), 0.0f.For(), null));
			// The resting scale is read before any tween changes it. The checkmark then overshoots
			// by 0.12 and returns; for example 1 goes to 1.12 and then back to 1.
			float scaleX = this.Checkmark.ScaleX;
			float s = scaleX + 0.12f;
			TweenSequence tweenSequence6 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			// A hold of 1000 keeps the checkmark at 0 until the other fades end. 1000+330+330 =
			// 1660 matches the button sequence.
			tweenSequence6.Chain(Tween.FromTo(this.Checkmark, 1000f, null, 0.0f.For(0.0f), 0.0f.For(0.0f), null));
			tweenSequence6.Chain(Tween.FromTo(this.Checkmark, 330f, tweenProperties, 0.0f.For(0.0f), s.For(s), null));
			tweenSequence6.Chain(Tween.FromTo(this.Checkmark, 330f, tweenProperties, s.For(s), scaleX.For(scaleX), null));
			// The claim text is set first so the description fades out from the claim look.
			this.SetClaimText();
			TweenSequence tweenSequence7 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			tweenSequence7.Chain(Tween.FromTo(this.TaskDesc, 600f, null, 1f.For(), 1f.For(), null));
			tweenSequence7.Chain(Tween.FromTo(this.TaskDesc, 400f, new TweenProperties() {
				OnComplete = new Action<object>(this.SetCompletedText)
			}, 1f.For(), 0.0f.For(), null));
			tweenSequence7.Chain(Tween.FromTo(this.TaskDesc, 660f, null, 0.0f.For(), 1f.For(), null));
			TweenSequence tweenSequence8 = new TweenSequence(cancellationToken: this._claimSequenceCancellationToken);
			tweenSequence8.Chain(Tween.FromTo(this.TaskCount, 600f, null, 1f.For(), 1f.For(), null));
			tweenSequence8.Chain(Tween.FromTo(this.TaskCount, 400f, null, 1f.For(), 0.0f.For(), null));
			// Only the button sequence clears the flag. It ends at 1660, together with the
			// description and checkmark sequences, after all the other sequences.
			tweenSequence1.OnComplete = (Action<object>) (_ => this._claimAnimationPlaying = false);
			tweenSequence1.Play();
			tweenSequence2.Play();
			tweenSequence3.Play();
			tweenSequence4.Play();
			tweenSequence5.Play();
			tweenSequence6.Play();
			tweenSequence7.Play();
			tweenSequence8.Play();
		}
	}
}
