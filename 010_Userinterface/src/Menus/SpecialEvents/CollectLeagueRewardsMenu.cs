/*
 * Shows the end-of-event flow as a dimmed full-screen menu. A window shows the player's final rank
 * or a no-rank message, followed by the event leaderboard, then a reward box, and the menu pops
 * itself once rewards are collected. On push it takes the ended event from the push parameter,
 * subscribes to the social component's leaderboard-refresh and error events, and requests a
 * refresh, while a spinner runs until one of those callbacks arrives. The single continue button
 * is rewired at each press so it steps through the stages. The reward box's buttons end the flow,
 * and the social subscriptions are dropped when the menu leaves the stage.
 */
using Game.Components.Gameplay.MiniGames.Events;
using Game.Social;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation.Easing;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System.Collections.Generic;
using System;
using System.Linq;
using UserInterface;
using UserInterface.Animations;
using UserInterface.Controls;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.HUD;
using UserInterface.Popups.LevelUp;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets;
using EngineOnline.Engine;
using Game.Utils;

namespace UserInterface.Menus.SpecialEvents
{
	internal class CollectLeagueRewardsMenu : MenuBase, IFastAccess
	{
		[FastAccess]
		private GameSocialComponent _social;
		[FastAccess]
		private EventComponent _currentEvent;
		[FastAccess]
		private ContainerControl _window;
		[FastAccess]
		private ContainerControl _myEntryContainer;
		[FastAccess]
		private EventLeaderboardEntryView _myEntry;
		[FastAccess]
		private Textfield _rank;
		[FastAccess]
		private Textfield _noRank;
		[FastAccess]
		private FancyButton _continueButton;
		[FastAccess]
		private LevelUpUnlockBox _levelUpUnlockBox;
		[FastAccess]
		private ContainerControl _contextualMenuAnchor;
		[FastAccess]
		private EventLeaderboardView _leaderboardView;
		[FastAccess]
		private ContainerControl _spinner;
		[FastAccess]
		private ITokenTable _rewards;

		/// <summary>
		/// Used as both the width and height of the spinner box and of its bitmap.
		/// </summary>
		const float _spinnerSize = 100;

		public CollectLeagueRewardsMenu()
		{
			IsKeepingBelowVisible = true;
			EnableBackButton = false;
			// Unsubscribing here stops the social component from calling back into a menu that is
			// no longer on stage.
			RemovedFromStage += OnRemoved;
		}

		protected override void Init()
		{
			base.Init();
			// Every layout value below is derived from this viewport rectangle.
			Rectangle r = LocalViewport;


			Sprite s = new Sprite();
			AddChild(s);
			Draw.DrawRectangle(r, 0x152E43, s);
			// A half-transparent backdrop over the whole viewport dims whatever stays visible
			// below this menu.
			s.Alpha = 0.5f;

			ContainerControl menuCont = new ContainerControl();
			// Starts below the HUD top bar, and its height is reduced by that bar so it fills only
			// the remaining area.
			menuCont.AnchorBounds = new Rectangle(0, 0, r.Width, r.Height - HUD.HUD.topBarHeight);
			menuCont.X = r.X;
			menuCont.Y = r.Y + HUD.HUD.topBarHeight;
			menuCont.MouseEnabled = false;
			AddChild(menuCont);

			Vector2 size = MenuUtils.GetMenuSize(r);
			BitmapBase popupBg = new BitmapBase(Assets.tle.bg_calendar, false, 50, 50);
			popupBg.Width = size.X;
			popupBg.Height = size.Y;
			menuCont.AddChild(popupBg);

			_window = new ContainerControl();
			_window.AnchorBounds = new Rectangle(0, 0, size.X, size.Y);
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Middle;
			menuCont.AddChild(_window);

			// Copies the window's position onto the background so the two overlap.
			popupBg.X = _window.X;
			popupBg.Y = _window.Y;

			Textfield title = new Textfield();
			title.Width = _window.AnchorBounds.Width;
			title.Height = 130;
			title.Y = 60;
			title.FontSize = 120;
			title.FontName = "Raleway_SemiBoldItalic";
			title.TextColor = 0xB0FFFC;
			title.AntiSpillType = AntiSpillType.None;
			title.Align = TextFormatAlign.Center;
			title.VAlign = TextFormatVAlign.Bottom;
			title.Text = "event.EVENT_FINISHED_TITLE".LocString();
			_window.AddChild(title);

			GlowFilter glow = new GlowFilter(new Color32(25, 76, 190, 255), 6, 6, 2, false);
			glow.BlurX = 15;
			glow.BlurY = 15;
			glow.Strength = 2;
			title.Filters = new Filter[] { glow };

			_myEntryContainer = new ContainerControl();
			_myEntryContainer.AnchorBounds = new Rectangle(0, 0, _window.AnchorBounds.Width, 460);
			// Stacks the rank block right under the title: 60 + 130 = 190.
			_myEntryContainer.Y = title.Y + title.Height;
			// Stays hidden until a leaderboard refresh finds the player's entry.
			_myEntryContainer.Visible = false;
			_window.AddChild(_myEntryContainer);

			Textfield rankTitle = new Textfield();
			rankTitle.Width = _myEntryContainer.AnchorBounds.Width;
			rankTitle.Height = 60;
			rankTitle.Y = 10;
			rankTitle.Align = TextFormatAlign.Center;
			rankTitle.VAlign = TextFormatVAlign.Bottom;
			rankTitle.FontSize = 45;
			rankTitle.FontName = "rajdhani_semibold";
			rankTitle.TextColor = 0xFFFFFF;
			rankTitle.AntiSpillType = AntiSpillType.None;
			rankTitle.Multiline = false;
			rankTitle.Text = "event.EVENT_FINISHED_RANK".LocString();
			_myEntryContainer.AddChild(rankTitle);

			_rank = new Textfield();
			_rank.Width = _window.AnchorBounds.Width;
			_rank.Height = 150;
			// Rank number sits under its caption: 10 + 60 = 70.
			_rank.Y = rankTitle.Y + rankTitle.Height;
			_rank.FontSize = 150;
			_rank.FontName = "rajdhani_semibold";
			_rank.TextColor = 0xFFFFFF;
			_rank.AntiSpillType = AntiSpillType.None;
			_rank.Align = TextFormatAlign.Center;
			_rank.VAlign = TextFormatVAlign.Bottom;
			_myEntryContainer.AddChild(_rank);


			GlowFilter glowRank = new GlowFilter(new Color32(25, 76, 190, 255), 6, 6, 2);
			glowRank.BlurX = 30;
			glowRank.BlurY = 30;
			glowRank.Strength = 2;
			_rank.Filters = new Filter[] { glowRank };

			_myEntry = new EventLeaderboardEntryView();
			_myEntryContainer.AddChild(_myEntry);
			_myEntry.ScaleX = _myEntry.ScaleY = 1.15f;
			// Centering and bottom offset are computed after the 1.15 scale is set, leaving 80 px
			// below the entry.
			_myEntry.X = (_myEntryContainer.AnchorBounds.Width - _myEntry.Width) / 2;
			_myEntry.Y = _myEntryContainer.AnchorBounds.Height - _myEntry.Height - 80;

			_noRank = new Textfield();
			_noRank.Width = _myEntryContainer.AnchorBounds.Width;
			_noRank.Height = _myEntryContainer.AnchorBounds.Height;
			// Takes the same rectangle as the rank block, so the two messages share one slot and
			// only one is made visible.
			_noRank.X = _myEntryContainer.X;
			_noRank.Y = _myEntryContainer.Y;
			_noRank.Align = TextFormatAlign.Center;
			_noRank.VAlign = TextFormatVAlign.Bottom;
			_noRank.FontSize = 50;
			_noRank.FontName = "rajdhani_semibold";
			_noRank.TextColor = 0xFFFFFF;
			_noRank.AntiSpillType = AntiSpillType.None;
			_noRank.Multiline = true;
			_noRank.Text = "event.EVENT_FINISHED_NO_RANK".LocString();
			_noRank.Visible = false;
			_window.AddChild(_noRank);

			_continueButton = MenuUtils.CreateNineSliceButton(390, 80, "Menus/assets/png/" + Assets.common.btn_generique_green,
				"menu.continue".LocString(), 51, 0x3A3532, TextFormatAlign.Center, null, 0, 0, 20,
				false, true, "", "rajdhani_semibold", 0);
			_continueButton.X = (_window.AnchorBounds.Width - _continueButton.AnchorBounds.Width) / 2;
			_continueButton.Y = _window.AnchorBounds.Height - _continueButton.AnchorBounds.Height - 60;
			_continueButton.onClick += Continue;
			menuCont.AddChild(_continueButton);

			// These values replace the ones set just above: the button is centered on the
			// background and sits 10 px above its bottom edge.
			_continueButton.X = popupBg.X + popupBg.Width * 0.5f - _continueButton.AnchorBounds.Width * 0.5f;
			_continueButton.Y = popupBg.Y + popupBg.Height - _continueButton.AnchorBounds.Height - 10;

			_levelUpUnlockBox = new LevelUpUnlockBox(LevelUpUnlockBox.RecapBoxMode.levelUp);
			_levelUpUnlockBox.Visible = false;
			menuCont.AddChild(_levelUpUnlockBox);
			_levelUpUnlockBox.AnchorReference = AnchorReference.Parent;
			_levelUpUnlockBox.HAnchor = HorizontalAnchor.Center;
			_levelUpUnlockBox.VAnchor = VerticalAnchor.Middle;
			// Both the continue and close buttons lead to collection, so closing the box also
			// collects the rewards.
			_levelUpUnlockBox.ContinueButton.TouchTap += OnClaimRewards;
			_levelUpUnlockBox.CloseButton.TouchTap += OnClaimRewards;

			_contextualMenuAnchor = new ContainerControl();
			_contextualMenuAnchor.AnchorBounds = new Rectangle(0, 0, r.Width, r.Height);
			_contextualMenuAnchor.X = r.X;
			_contextualMenuAnchor.Y = r.Y;
			// Added to this menu rather than menuCont so it covers the full viewport, and it is
			// handed to the leaderboard view.
			AddChild(_contextualMenuAnchor);

			// The leaderboard view gets the reward box's size and position, so both occupy one
			// area and are shown one at a time.
			_leaderboardView = new EventLeaderboardView(_levelUpUnlockBox.AnchorBounds.Width, _levelUpUnlockBox.AnchorBounds.Height, _contextualMenuAnchor);
			menuCont.AddChild(_leaderboardView);
			_leaderboardView.CollectLeagueRewardScreen = true;

			_leaderboardView.X = _levelUpUnlockBox.X;
			_leaderboardView.Y = _levelUpUnlockBox.Y;
			_leaderboardView.Visible = false;

			// Runs last because the spinner is positioned from _myEntryContainer and added to
			// _window.
			CreateSpinner();
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);

			// The push parameter must be the ended event's EventComponent, because later steps
			// read it without checks.
			_currentEvent = e.Param as EventComponent;

			_social = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
			// Without a social component or with leaderboards disabled, no refresh callback will
			// come, so the no-rank state is shown at once.
			if (_social != null && _currentEvent.LeaderboardsEnabled)
			{
				_social.OnLeaderboardsRefreshed += RefreshLeaderboardEntry;
				_social.OnError += ShowErrorPrompt;
				// Not awaited: the result arrives through OnLeaderboardsRefreshed or OnError.
				_social.RefreshLeaderboard(_currentEvent.Data.RankLeaderboardId, _social.maxLeaderBoardEntries).FireAndForgetTask();
			}
			else
			{
				_noRank.Visible = true;
				_spinner.Visible = false;
			}
		}

		void OnRemoved(object sender, EventArgs e)
		{
			if (_social != null)
			{
				_social.OnLeaderboardsRefreshed -= RefreshLeaderboardEntry;
				_social.OnError -= ShowErrorPrompt;
			}
		}

		/// <summary>
		/// Runs on every leaderboard refresh. It reads the cache rather than the event payload,
		/// passes the same list twice, and loads the ranked rewards before choosing between rank
		/// and no-rank display.
		/// </summary>
		async void RefreshLeaderboardEntry()
		{
			_spinner.Visible = false;
			var entries = GetCachedEntries();
			_leaderboardView.RefreshLeaderboard(entries, entries, _currentEvent.Data.RankedRewards.ToList());
			var rewards = await _currentEvent.GetRankedRewards();
			_levelUpUnlockBox.SetContent(rewards);

			if (entries != null)
			{
				// The player's own row is picked by its isMe flag.
				var me = entries.Find(e => e.isMe);
				if (me != null)
				{
					_myEntry.SetContent(new EventLeaderboardEntry()
					{
						Player = me,
						Rank = me.leaderboardRank
					}, -1);
					_rank.Text = me.leaderboardRank.ToString();
					_myEntryContainer.Visible = true;
				}
				else
				{
					// If the player is absent from the fetched entries, the ranked rewards are
					// collected here and the no-rank text is shown.
					await _currentEvent.CollectRankedRewards();
					_noRank.Visible = true;
				}
			}
			else
			{
				_noRank.Visible = true;
			}
		}
		/// <summary>
		/// First press hides the rank window and swaps the handler, so the next press reaches
		/// OnLeaderBoardContinue. Players outside the ranking leaderboard skip straight to rewards.
		/// </summary>
		private void Continue()
		{
			_continueButton.onClick -= Continue;
			_window.Visible = false;
			_continueButton.onClick += OnLeaderBoardContinue;
			if (_currentEvent.IsInRankingLeaderboard)
			{
				_leaderboardView.Visible = true;
			}
			else
			{
				ShowRewards(null);
			}
		}

		private void OnLeaderBoardContinue()
		{
			// Unhooked and hidden so the button cannot advance the flow a second time.
			_continueButton.onClick -= OnLeaderBoardContinue;
			_continueButton.Visible = false;
			ShowRewards(null);
		}

		private void ShowRewards(object sender)
		{
			_leaderboardView.Visible = false;
			_levelUpUnlockBox.Visible = true;
			// The box must be visible before its animation starts.
			_levelUpUnlockBox.StartAnimation();
		}

		private void OnClaimRewards(object sender, TouchEventArgs touchEvent)
		{
			_levelUpUnlockBox.Visible = false;
			CollectRewards();
		}

		async void CollectRewards()
		{
			// The RewardsPending check prevents a second collection when the no-rank path in
			// RefreshLeaderboardEntry already collected.
			if (_currentEvent.RewardsPending)
			{
				await _currentEvent.CollectRankedRewards();
			}
			// Held in a local before Pop so the follow-up push goes to the same stack.
			MenuStack menuStack = MenuStack;
			menuStack.Pop();

			if (_currentEvent.SavedData.HasCleanUpToCollect)
			{
				// The same event is passed on, so the compensations menu works on the event this
				// menu showed.
				menuStack.Push(typeof(CollectCompensationsMenu), _currentEvent);
			}
		}

		/// <summary>
		/// The error key is a prefix. For example, "err.X" yields "err.X_TITLE", "err.X_SUBTITLE"
		/// and "err.X_DESC".
		/// </summary>
		private void ShowErrorPrompt(string errorLocKey)
		{
			_spinner.Visible = false;
			PromptData prompt = new PromptData();
			prompt.title = (errorLocKey + "_TITLE").LocString();
			prompt.subtitle = (errorLocKey + "_SUBTITLE").LocString();
			prompt.desc = (errorLocKey + "_DESC").LocString();
			prompt.promptType = PromptType.Alert;
			prompt.buttons.Add(new PromptData.ButtonData { name = "menu.OK".LocString(), img = ("Menus/assets/png/" + Assets.common.btn_generique_green), callback = null });
			Root.PromptManager.ShowPrompt(prompt);
		}

		private List<Player> GetCachedEntries()
		{
			// Uses the same leaderboard id and entry count as the refresh request, so it finds
			// that request's data. It returns null when nothing is cached, and otherwise a new
			// list from ToList.
			var cachedLBData = _social.Leaderboards.FindLeaderboard(_currentEvent.Data.RankLeaderboardId, _social.maxLeaderBoardEntries);
			return cachedLBData == null ? null : cachedLBData.entries.ToList();
		}

		/// <summary>
		/// Centers a 100 px spinner in the rank block: X = container X + (width − 100) / 2. It is
		/// added to _window, the same parent as the rank block, so those coordinates line up. It
		/// starts spinning immediately and is hidden by the refresh or error handler.
		/// </summary>
		private void CreateSpinner()
		{
			_spinner = new ContainerControl();
			_spinner.AnchorBounds = new Rectangle(0, 0, _spinnerSize, _spinnerSize);
			_spinner.X = _myEntryContainer.X + (_myEntryContainer.AnchorBounds.Width - _spinnerSize) / 2;
			_spinner.Y = _myEntryContainer.Y + (_myEntryContainer.AnchorBounds.Height - _spinnerSize) / 2;

			Spin spinner = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
			spinner.X = (_spinner.AnchorBounds.Width - spinner.AnchorBounds.Width) / 2;
			spinner.Y = (_spinner.AnchorBounds.Height - spinner.AnchorBounds.Height) / 2;

			spinner.Start();
			_spinner.AddChild(spinner);

			BitmapBase spinnerBmp = new BitmapBase(Assets.common.spinner, false, 50, 50);

			spinnerBmp.Width = _spinnerSize;
			spinnerBmp.Height = _spinnerSize;

			spinner.spinnyContainer.AddChild(spinnerBmp);
			_window.AddChild(_spinner);
		}
	}
}
