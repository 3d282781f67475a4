/*
 * Runs the HUD top bar: currency and XP widgets, frame tinting, and a back button that trades
 * places with the news and settings buttons. Init stores the three buttons' layout translations
 * when the bar joins the stage. ToggleBackButton animates from those stored home positions, so it
 * must run after Init. The back click handler is attached only when the show animation finishes,
 * and it is detached on every toggle and on removal from the stage.
 */
namespace UserInterface.Menus.HUD.Controls
{
	using System;
	using System.ComponentModel;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Sprites;
	using UserInterface.Controls;
	using UserInterface.Managers;
	using UserInterface.Menus.Store;
	using UserInterface.Utilities;
	using UserInterface.Widgets;
	using Ixtarex.Engine.UI.Animation;

	[UIAsset("Menus/UITemplates/top_bar/top_bar.ui")]
	public class TopBar : ContainerControl
	{
		[Category("Sprites")]
		public CurrencyButton KeyBox { get; set; }

		[Category("Sprites")]
		public CurrencyButton CoinBox { get; set; }

		[Category("Sprites")]
		public CurrencyButton CashBox { get; set; }

		[Category("Sprites")]
		public CurrencyButton BlueprintBox { get; set; }

		[Category("Sprites")]
		public CurrencyButton PartsBox { get; set; }

		[Category("Sprites")]
		public XpGaugeBtn XpBar { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated NewsButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated SettingsButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated BackButton { get; set; }

		[Category("Sprites")]
		public NineSliceSprite XpFrame { get; set; }

		[Category("Sprites")]
		public NineSliceSprite CurrencyFrame { get; set; }

		/// <summary>
		/// Current animation sequence. Each toggle kills the previous one before building a new
		/// one, so an older sequence stops before the next starts.
		/// </summary>
		private TweenSequence tweens;

		/// <summary>
		/// Home translations recorded in Init. Toggle targets are offsets from these, not from the
		/// buttons' current positions, which may be mid-tween.
		/// </summary>
		private Vector3 NewsButtonPosition;
		private Vector3 SettingsButtonPosition;
		private Vector3 BackButtonPosition;

		public TopBar()
		{
			this.AddedToStage += Init;
			this.RemovedFromStage += DeInit;
		}

		private void Init(object sender, EventArgs e)
		{
			NewsButtonPosition = NewsButton.Translation;
			SettingsButtonPosition = SettingsButton.Translation;
			BackButtonPosition = BackButton.Translation;
		}

		private void DeInit(object sender, EventArgs e)
		{
			// Undoes the subscription made at the end of the show animation.
			BackButton.onClick -= OnBackButton;
		}

		private void OnBackButton()
		{
			RootManager root = this.Stage.GetRoot();

			MenuStack menuStack = root.GetMenusStack();

			// The order of these checks sets priority. A store menu on top handles back before any
			// prompt or popup, and a prompt outranks both popup kinds.
			if (menuStack.Top is StoreMenu)
			{
				(menuStack.Top as MenuBase).OnBackKeyPress();
			}
			else if (root.PromptManager.CurrentPrompt != null)
			{
				// A layer that opts out of closing on back shows the disabled-back prompt instead
				// of being closed.
				if (root.PromptManager.CurrentPrompt.data.closeOnBackButton)
				{
					root.PromptManager.ClosePrompt();
				}
				else
				{
					root.PromptManager.ShowBackButtonDisabledPrompt();
				}
			}
			else if (root.PopupManager.CurrentPopup != null)
			{
				if (root.PopupManager.CurrentPopup.data.closeOnBackButton)
				{
					root.PopupManager.CurrentPopup.OnBackKeyPress();
				}
				else
				{
					root.PromptManager.ShowBackButtonDisabledPrompt();
				}
			}
			else if (root.PopupManager.CurrentOverlayPopup != null)
			{
				if (root.PopupManager.CurrentOverlayPopup.data.closeOnBackButton)
				{
					root.PopupManager.CurrentOverlayPopup.OnBackKeyPress();
				}
				else
				{
					root.PromptManager.ShowBackButtonDisabledPrompt();
				}
			}
			else if (menuStack != null && menuStack.Count > 0 && (menuStack.Top as MenuBase).EnableBackButton == true)
			{
				(menuStack.Top as MenuBase).OnBackKeyPress();
			}
			else
			{
				root.PromptManager.ShowBackButtonDisabledPrompt();
			}
		}

		public void ChangeFrameColor(uint color)
		{
			// Tints only when both frames exist; if either is missing, neither changes.
			if (XpFrame != null && CurrencyFrame != null)
			{
				Colorize.Tint(XpFrame, color, 100);
				Colorize.Tint(CurrencyFrame, color, 100);
				XpFrame.Alpha = CurrencyFrame.Alpha = 0.8f;
			}
		}

		public void ToggleBackButton(bool visible)
		{
			if (tweens != null)
				tweens.Kill(false);

			tweens = new TweenSequence();

			// Removing the handler first stops it from being attached twice and leaves clicks
			// ignored while the buttons move. Only the show path attaches it again.
			BackButton.onClick -= OnBackButton;

			if (visible == true)
			{
				BackButton.Visible = true;

				// For example, a home position of (500, 20) sends the news button to (575, -60).
				tweens.Add(Tween.To(NewsButton, 200, new TweenProperties(new
				{
					x = NewsButtonPosition.X + 75,
					y = NewsButtonPosition.Y - 80
				})));

				tweens.Add(Tween.To(SettingsButton, 200, new TweenProperties(new
				{
					x = SettingsButtonPosition.X + 75,
					y = SettingsButtonPosition.Y - 80
				})
				{
					// Hides both buttons and enables back clicks once the slide ends. If the
					// sequence is killed before then, the handler stays detached.
					OnComplete = o =>
					{
						SettingsButton.Visible = false;
						NewsButton.Visible = false;
						BackButton.onClick += OnBackButton;
					}
				}));

				tweens.Add(Tween.To(BackButton, 200, new TweenProperties(new
				{
					x = BackButtonPosition.X
				})
				{
					// The delay equals the other tweens' 200 duration, so the back button slides
					// in after they have moved away.
					Delay = 200
				}));

				tweens.Play();
			}
			else
			{
				NewsButton.Visible = true;
				SettingsButton.Visible = true;

				// Slides the back button from its home x to 400 left of it, then hides it.
				tweens.Add(Tween.FromTo(BackButton, 200, new TweenProperties(null)
				{
					OnComplete = o =>
					{
						BackButton.Visible = false;
					}
				}, new
				{
					x = BackButtonPosition.X
				}, new
				{
					x = BackButtonPosition.X - 400
				}));

				tweens.Add(Tween.To(NewsButton, 200, new TweenProperties(new
				{
					x = NewsButtonPosition.X,
					y = NewsButtonPosition.Y
				})
				{
					// The delay lets the back button leave before this button returns home.
					Delay = 200
				}));

				tweens.Add(Tween.To(SettingsButton, 200, new TweenProperties(new
				{
					x = SettingsButtonPosition.X,
					y = SettingsButtonPosition.Y
				})
				{
					Delay = 200
				}));

				tweens.Play();
			}
		}
	}
}
