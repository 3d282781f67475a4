/*
 * Turns UI menu and popup changes into named events that tutorial scripts can wait on, and gives
 * those scripts helpers to show prompts, bubbles, videos and highlights and to open or close
 * menus. While a tutorial runs, the component listens to Menu's popup-stack, menu-state, AI-friend
 * and missing-token notifications. OnMenuStateChanged maps each (MenusTypes, MenuStates) pair to
 * one of the events declared here. Popup helpers return a TaskCompletionSource that the popup
 * completes when it closes, so a script can await it. Text popups created by TutorialPopUp pass
 * through a queue so that only one is shown at a time. In placeholder mode, start-up also builds a
 * linked chain of screenshot displays and shows the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Sequences;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Settings;
using Game.Menus.Debug;
using UserInterface.Bridges;
using UserInterface.Components;
using UserInterface.Managers;
using UserInterface.Menus;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CareerMenu;
using UserInterface.Menus.Debug;
using UserInterface.Menus.Garage;
using UserInterface.Menus.LoginBonus;
using UserInterface.Popups;
using UserInterface.Utilities;
using Game.Data.Tutorial;
using Game.Data;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Util;
using UserInterface.Menus.Shop;
using Game.Components.Gameplay.Buildings.Generic;
using static UserInterface.Bridges.MenuInteractions;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;

namespace UserInterface.Tutorial
{
	/// <summary>
	/// Scriptable tutorial component that implements ITutorialUtils; tutorial scripts subscribe to
	/// its events and call its Scriptable methods.
	/// </summary>
	[Component("Tutorial/Utils", false), KeepInHeadlessMode(false), Scriptable]
	internal class TutorialUtilsComponent : TutorialFlowComponent, ITutorialUtils
	{
		/// <summary>
		/// Most events below are raised from OnMenuStateChanged when the matching MenusTypes
		/// reports Shown or Hidden; the comments on individual events note any other source or
		/// state.
		/// </summary>
		[Scriptable]
		public event EventHandler PopupStackEmpty;
		[Scriptable]
		public event EventHandler TutorialShopOpened;
		[Scriptable]
		public event EventHandler TutorialShopClosed;
		[Scriptable]
		public event EventHandler TutorialGarageOpened;
		/// <summary>
		/// Raised when the GARAGE menu reports the Service state, not on Shown or Hidden.
		/// </summary>
		[Scriptable]
		public event EventHandler TutorialGarageService;
		[Scriptable]
		public event EventHandler TutorialGarageClosed;
		[Scriptable]
		public event EventHandler GroundEditMenuOpened;
		[Scriptable]
		public event EventHandler GroundEditMenuClosed;
		/// <summary>
		/// Raised only when the HUD reports Shown; use IsHudInFocus to poll instead.
		/// </summary>
		[Scriptable]
		public event EventHandler OnHUDHasFocus;
		[Scriptable]
		public event EventHandler CarBodyShopOpened;
		[Scriptable]
		public event EventHandler CarBodyShopClosed;
		[Scriptable]
		public event EventHandler CollectionMenuOpened;
		[Scriptable]
		public event EventHandler CollectionMenuClosed;
		[Scriptable]
		public event EventHandler EventMenuOpened;
		[Scriptable]
		public event EventHandler EventMenuClosed;
		[Scriptable]
		public event EventHandler TrialsCarCampaignSelectionOpened;
		[Scriptable]
		public event EventHandler TrialsCarCampaignSelectionClosed;
		[Scriptable]
		public event EventHandler BlueprintShopMenuOpened;
		[Scriptable]
		public event EventHandler BlueprintShopMenuClosed;
		/// <summary>
		/// Driven by the BLUEPRINT_FOR_CASH_GFX menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler BlueprintBuyWindowOpened;
		[Scriptable]
		public event EventHandler BlueprintBuyWindowClosed;
		/// <summary>
		/// Driven by the CAR_UPGRADE_WINDOW menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler CarProjectUpgradePopupOpened;
		[Scriptable]
		public event EventHandler CarProjectUpgradePopupClosed;
		[Scriptable]
		public event EventHandler ToolTipOpened;
		[Scriptable]
		public event EventHandler ToolTipClosed;
		[Scriptable]
		public event EventHandler WhatsNewOpen;
		[Scriptable]
		public event EventHandler WhatsNewClosed;
		/// <summary>
		/// Driven by the TLE_UPGRADE menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler EventCarUpgradeOpen;
		[Scriptable]
		public event EventHandler EventCarUpgradeClosed;
		/// <summary>
		/// Driven by the TRACK_SELECTION menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler OnTLETrackSelectionOpen;
		[Scriptable]
		public event EventHandler OnTLETrackSelectionClosed;
		[Scriptable]
		public event EventHandler FuelDepotMenuOpened;
		[Scriptable]
		public event EventHandler FuelDepotMenuClosed;
		/// <summary>
		/// Driven by the PROGRESSION_REWARD_SCREEN menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler EventProgRewardsOpen;
		[Scriptable]
		public event EventHandler EventProgRewardsClosed;
		/// <summary>
		/// Driven by the NEWSPAPERMENU_PRODUCTION_COORDINATOR menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler ProductionCoordinatorMenuOpened;
		[Scriptable]
		public event EventHandler ProductionCoordinatorMenuClosed;
		[Scriptable]
		public event EventHandler TrialsRaceSelectionOpened;
		[Scriptable]
		public event EventHandler TrialsRaceSelectionClosed;
		/// <summary>
		/// Driven by TRIALS_MENU, the same type that IsMenuOpen checks against
		/// TrialsClassSelection.
		/// </summary>
		[Scriptable]
		public event EventHandler TrialsClassSelectionOpened;
		[Scriptable]
		public event EventHandler TrialsClassSelectionClosed;
		[Scriptable]
		public event EventHandler CareerRaceDetailOpened;
		[Scriptable]
		public event EventHandler CareerRaceDetailClosed;
		[Scriptable]
		public event EventHandler RaceCareerMenuOpened;
		[Scriptable]
		public event EventHandler RaceCareerMenuClosed;
		/// <summary>
		/// Raised when CAREER_MENU reports the Changed state.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceCareerMenuCarReachPoint;
		/// <summary>
		/// Raised when CAREER_MENU_CAR_SELECTION reports the Changed state.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceCareerCarSelectionStarttRace;
		[Scriptable]
		public event EventHandler RaceCareerCarSelectionOpened;
		[Scriptable]
		public event EventHandler RaceCareerCarSelectionClosed;
		[Scriptable]
		public event EventHandler CarProjectRankUpPopupOpened;
		[Scriptable]
		public event EventHandler CarProjectRankUpPopupClosed;
		[Scriptable]
		public event EventHandler NewsPaperMenuOpened;
		[Scriptable]
		public event EventHandler NewsPaperMenuClosed;
		/// <summary>
		/// Raised through OnRaceSelectionMenuOpened when TRIALS_MENU_RACE_SELECTION reports Shown.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceSelectionMenuOpened;
		[Scriptable]
		public event EventHandler RaceSelectionMenuClosed;
		/// <summary>
		/// Raised when TRIALS_MENU_RACE_SELECTION reports ButtonPressed.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceSelectionMenuRaceStarted;
		/// <summary>
		/// Raised when TRIALS_MENU_RACE_SELECTION reports Changed.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceSelectionMenuCupChanged;
		[Scriptable]
		public event EventHandler RaceSelectionNoHelmets;
		/// <summary>
		/// These four race-start events fire on any TLE_PLAY state change; the active RaceManager's
		/// racing mode picks which one.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceTickingClockStart;
		[Scriptable]
		public event EventHandler RaceDerbyStart;
		[Scriptable]
		public event EventHandler RaceDragRaceStart;
		[Scriptable]
		public event EventHandler RaceFaceoffStart;
		/// <summary>
		/// Raised when ACHIEVEMENT reports ButtonPressed.
		/// </summary>
		[Scriptable]
		public event EventHandler AchievementClaimed;
		[Scriptable]
		public event EventHandler AchievementMenuOpened;
		[Scriptable]
		public event EventHandler AchievementMenuClosed;
		/// <summary>
		/// Raised when ACHIEVEMENT reports the Ready state.
		/// </summary>
		[Scriptable]
		public event EventHandler AchievementMenuReady;
		[Scriptable]
		public event EventHandler LeaguesMenuOpened;
		[Scriptable]
		public event EventHandler LeaguesMenuClosed;
		/// <summary>
		/// Raised when CAR_CENTER_MENU reports ButtonPressed.
		/// </summary>
		[Scriptable]
		public event EventHandler CarProjectClaimed;
		[Scriptable]
		public event EventHandler CarProjectMenuOpened;
		[Scriptable]
		public event EventHandler CarProjectMenuClosed;
		[Scriptable]
		public event EventHandler CarProjectDetailOpened;
		[Scriptable]
		public event EventHandler CarProjectDetailClosed;
		[Scriptable]
		public event EventHandler TutorialSpecializationItemOpened;
		[Scriptable]
		public event EventHandler TutorialSpecializationItemClosed;
		[Scriptable]
		public event EventHandler TutorialSpecializationOpened;
		[Scriptable]
		public event EventHandler TutorialSpecializationClosed;
		[Scriptable]
		public event EventHandler BuildingProgressOpened;
		[Scriptable]
		public event EventHandler BuildingProgressClosed;
		/// <summary>
		/// Driven by the TRIALS_MENU_RACE_SELECTION_ARROW_BUTTON menu type.
		/// </summary>
		[Scriptable]
		public event EventHandler RaceMenuOpened;
		[Scriptable]
		public event EventHandler RaceMenuClosed;
		[Scriptable]
		public event EventHandler CraftingMenuOpened;
		[Scriptable]
		public event EventHandler CraftingMenuClosed;
		[Scriptable]
		public event EventHandler BoatOrderOpened;
		[Scriptable]
		public event EventHandler BoatOrderClosed;
		/// <summary>
		/// Raised when BUILDING_PRODUCTION_WINDOW reports ButtonPressed.
		/// </summary>
		[Scriptable]
		public event EventHandler TruckOrderCompleted;
		[Scriptable]
		public event EventHandler TruckOrderOpened;
		[Scriptable]
		public event EventHandler TruckOrderClosed;
		[Scriptable]
		public event EventHandler FriendsMenuOpened;
		[Scriptable]
		public event EventHandler FriendsMenuClosed;
		/// <summary>
		/// Re-raised from Menu.AiFriendVisited by OnAiFriendVisited.
		/// </summary>
		[Scriptable]
		public event EventHandler AiFriendVisited;
		/// <summary>
		/// Re-raised from Menu.OrderMissingTokens by OnOrderMissingTokens.
		/// </summary>
		[Scriptable]
		public event EventHandler OrderMissingTokens;
		[Scriptable]
		public event EventHandler MarketMenuOpened;
		[Scriptable]
		public event EventHandler MarketMenuClosed;
		/// <summary>
		/// The Closed event is raised from the PopupClose handler attached in
		/// ShowUWPControlSchemePopup.
		/// </summary>
		[Scriptable]
		public event EventHandler UWPControlSchemePopupOpened;
		[Scriptable]
		public event EventHandler UWPControlSchemePopupClosed;
		[Scriptable]
		public event EventHandler NameYourEmpireMenuOpened;
		[Scriptable]
		public event EventHandler NameYourEmpireMenuClosed;
		[Scriptable]
		public event EventHandler CreateEmpireLogoMenuOpened;
		[Scriptable]
		public event EventHandler CreateEmpireLogoMenuClosed;
		[Scriptable]
		public event EventHandler DailyLoginOpened;
		[Scriptable]
		public event EventHandler DailyLoginClosed;
		[Scriptable]
		public event EventHandler ClansMenuOpened;
		[Scriptable]
		public event EventHandler ClansMenuClosed;

		/// <summary>
		/// Reports false when Inputs is null, so scripts can poll it before any input object
		/// exists.
		/// </summary>
		[Scriptable]
		public bool IsBuildingInPreview => Inputs?.Preview ?? false;

		/// <summary>
		/// DebugMessage popups in the order they reached the stage. Only the head is shown, and
		/// each close removes the head and shows the next one.
		/// </summary>
		private Queue<DebugMessage> popupqueue = new Queue<DebugMessage>();

		/// <summary>
		/// Menu subscriptions are attached on TutorialStart and removed on TutorialStop, so they
		/// exist only while a tutorial is running.
		/// </summary>
		public TutorialUtilsComponent()
		{
			TutorialStart += OnTutorialStarted;
			TutorialStop += OnTutorialStopped;
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// Only the instance registered at TutorialComponent.UtilsPath stays enabled, unless
			// this is a placeholder tutorial, where every instance is enabled.
			Enabled = IsPlaceholderTutorial|| this == GameObject.FindComponent(TutorialComponent.UtilsPath);
		}

		private void OnTutorialStarted(object sender, EventArgs e)
		{
			// Placeholder runs offer Skip instead of Replay; OnTutorialStopped swaps the two back.
			if (IsPlaceholderTutorial)
			{
				SkipButton.Visible = true;
				ReplayButton.Visible = false;
			}

			// These handlers must be detached in OnTutorialStopped. Otherwise a second start would
			// attach them again and raise each event twice.
			if (Menu != null)
			{
				Menu.PopupStackState += OnPopupStateChanged;
				Menu.State += OnMenuStateChanged;
				Menu.AiFriendVisited += OnAiFriendVisited;
				Menu.OrderMissingTokens += OnOrderMissingTokens;
			}

			if (IsPlaceholderTutorial)
			{
				// Builds a doubly linked chain of screenshot displays from Placeholders.Table. For
				// entries A, B and C it sets A.Next = B, B.Previous = A, B.Next = C and C.Previous
				// = B, and records A as first.
				DebugImageDisplay first = null;
				DebugImageDisplay current = null, last = null;
				foreach (var screenshot in Placeholders.Table)
				{
					//display debug
					TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("OnTutorialStarted") + " " + screenshot?.Filepath, true);

					// Each new display links back to the one before it; the forward link is
					// patched onto the earlier one on the next line.
					last = new DebugImageDisplay(screenshot.TitleID, screenshot.MessageID, screenshot.Filepath, this) { Previous = current };
					if (current != null)
						current.Next = last;
					Root?.LayerTutorial?.AddChild(last);

					// The first pass is the only one where current is still null, so first ends up
					// holding the head of the chain.
					if (current == null)
						first = last;

					current = last;
				}

				// Falls back to 1 when the tutorial layer is missing, so the index computed below
				// is 0 rather than -1.
				var n = Root?.LayerTutorial?.NumChildren ?? 1;
				// Moves SkipButton to the last child index, after the image displays just added,
				// so it is not buried beneath them.
				Root?.LayerTutorial?.SetChildIndex(SkipButton, n - 1);
				// Only the head is shown here; the later displays are reached through their Next
				// and Previous links.
				first?.Show();
			}
		}

		/// <summary>
		/// Mirrors OnTutorialStarted: detaches the four Menu handlers and restores the Replay
		/// button in placeholder mode.
		/// </summary>
		private void OnTutorialStopped(object sender, EventArgs e)
		{
			if (Menu != null)
			{
				Menu.State -= OnMenuStateChanged;
				Menu.PopupStackState -= OnPopupStateChanged;
				Menu.AiFriendVisited -= OnAiFriendVisited;
				Menu.OrderMissingTokens -= OnOrderMissingTokens;
			}

			if (IsPlaceholderTutorial)
			{
				SkipButton.Visible = false;
				ReplayButton.Visible = true;
			}
		}

		/// <summary>
		/// Static debug command with no component instance, so it finds the stage root through the
		/// first SWFComponent among the level components.
		/// </summary>
		[Debug("Menus")]
		public static void DebugShowHud()
		{
			// FirstOrDefault picks whichever SWFComponent is listed first; the HUD of that stage
			// is the one shown.
			RootManager root = GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>().FirstOrDefault().Stage.GetRoot();
			MenuUtils.ShowHUD(root);
		}

		[Debug("Menus"), Scriptable]
		public static void DebugHideHud()
		{
			RootManager root = GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>().FirstOrDefault().Stage.GetRoot();
			MenuUtils.HideHUD(root);
		}

		/// <summary>
		/// Instance counterpart of DebugShowHud that uses this component's own Root.
		/// </summary>
		[Scriptable]
		public void ShowHud()
		{
			MenuUtils.ShowHUD(Root);
		}

		[Scriptable]
		public void HideHud()
		{
			MenuUtils.HideHUD(Root);
		}

		/// <summary>
		/// Only writes a log line of the form "Class : caller message timeout" through
		/// TutorialCheatComponent.Print.
		/// </summary>
		[Scriptable]
		public void DebugMessage(string message, GameObject target = null, int timeout = 10)
		{
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, string.Format("{0} : {1} {2} {3}", GetCallerClass(), GetCaller("DebugMessage"), message, timeout), true);
		}

		[Scriptable]
		public void DebugMessageWithTimeValue(string message, int seconds)
		{
			// Formats as days:hours:minutes:seconds:milliseconds, so 3725 seconds becomes
			// "0:01:02:05:000" before it is appended to the message.
			var timer = TimeSpan.FromSeconds(seconds);
			var sFORMAT = timer.ToString("d\\:hh\\:mm\\:ss\\:fff");
			Layer.ShowTimedMessage(message + " : " + sFORMAT);
		}
		
		/// <summary>
		/// Returns the bubble's own completion source, which ActorBubble also uses to know when to
		/// clean up.
		/// </summary>
		[Scriptable]
		public TaskCompletionSource<bool> TutorialActorBubble(string message, GameObject position, Vector3 offset)
		{
			return Root.TextBubble.Show(message, position, offset);
		}
		
		/// <summary>
		/// Shows a localised character dialog and returns a completion source that is set when the
		/// dialog closes.
		/// </summary>
		[Scriptable]
		public TaskCompletionSource<bool> TutorialCharPrompt(string title, string message, string image, string char3d, bool hasFollowup)
		{

			PopupData popupData = new PopupData(typeof(DialogPopup));
			popupData.title = title;
			popupData.desc = message;
			popupData.HasTemplate = true;
			popupData.IsDescLocalised = true;
			popupData.image = image;
			popupData.char3d = char3d;
			popupData.hasFollowup = hasFollowup;

			// Closed is created before the popup is shown so that the popup has something to
			// complete when it closes.
			popupData.Closed = new TaskCompletionSource<bool>();

			// If a DialogPopup is already on screen it is refilled with the new data instead of
			// being stacked. This lets a chain of prompts read as one dialog.
			if (Root.PopupManager.CurrentPopup != null && Root.PopupManager.CurrentPopup is DialogPopup)
			{
				if (Root != null)
				{
					// Skips the opening animation because the dialog is already visible.
					popupData.playInAnimation = false;
					(Root.PopupManager.CurrentPopup as UserInterface.Popups.DialogPopup).Show(popupData);
				}
			}
			else
			{
				if (Root != null)
				{
					// No dialog is open, so a fresh DialogPopup is pushed through the popup
					// manager.
					Root.PopupManager.ShowPopup(popupData);
				}
			}

			return popupData.Closed;
		}
		
		/// <summary>
		/// Wraps the file name and aspect ratio in PopupVideoArgs so the TutorialVideoPopup can
		/// size the video. The returned source completes when it closes.
		/// </summary>
		[Scriptable]
		public TaskCompletionSource<bool> TutorialVideoPopup(string title, string filename, float videoAspectRation)
		{
			PopupVideoArgs leaguesVideoPopupArgs = new PopupVideoArgs();
			leaguesVideoPopupArgs.videoFile = filename;
			leaguesVideoPopupArgs._videoAspectRatio = videoAspectRation;
			PopupData popupData = new PopupData(typeof(TutorialVideoPopup), leaguesVideoPopupArgs);
			popupData.title = title;
			popupData.Closed = new TaskCompletionSource<bool>();
			Root.PopupManager.ShowPopup(popupData);
			return popupData.Closed;
		}
		
		/// <summary>
		/// Shows the speed-control how-to popup without its buttons. The returned source completes
		/// when that popup closes.
		/// </summary>
		[Scriptable]
		public TaskCompletionSource<bool> SpeedControlHowToPopup(string title, string message, string image)
		{
			PopupData popupData = new PopupData(typeof(UserInterface.Popups.HowToPlay.PopupHowToPlaySpeedControl));
			popupData.showButtons = false;
			popupData.Closed = new TaskCompletionSource<bool>();
			if (Root != null)
			{
				Root.PopupManager.ShowPopup(popupData);
			}
			return popupData.Closed;
		}
		
		/// <summary>
		/// Creates a DebugMessage overlay on the tutorial layer rather than using the popup
		/// manager. Display order is handled by the queue through the three handlers attached here.
		/// </summary>
		[Scriptable]
		public TaskCompletionSource<bool> TutorialPopUp(string title, string message)
		{
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("TutorialPopUp"), true);
			DebugMessage dbug = new DebugMessage(title, message);
			dbug.AddedToStage += Popup_AddedToStage;
			dbug.ShowEndHandler += OnPopupOpened;
			dbug.HideEndHandler += OnPopupClosed;
			Root?.LayerTutorial?.AddChild(dbug);
			// The caller awaits this to know when the overlay was dismissed.
			return dbug.Closed;
		}

		/// <summary>
		/// Shows the head only if it is not already visible, so repeated calls do nothing while a
		/// popup is up, and later entries wait their turn.
		/// </summary>
		private void ShowFirstFromQueue()
		{
			if (popupqueue.Count > 0 && !popupqueue.First().Visible)
			{
				popupqueue.First().Show();
			}
		}

		/// <summary>
		/// Removes the head rather than searching for item, relying on the head being the popup
		/// that ShowFirstFromQueue displayed.
		/// </summary>
		private void RemoveFromQueue(DebugMessage item)
		{
			if (item != null)
			{
				DebugMessage dbug = popupqueue.Dequeue();
			}
		}

		/// <summary>
		/// Example: popups A and B are added in turn. A is enqueued and shown. B is enqueued but
		/// waits because A is visible. When A hides, OnPopupClosed dequeues A and shows B.
		/// </summary>
		private void Popup_AddedToStage(object sender, EventArgs e)
		{
			DebugMessage item = sender as DebugMessage;
			if (item != null)
			{
				TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, string.Format("{0} : {1} queued popup '{2}' \"{3}\" ", GetCallerClass(), GetCaller("Popup_AddedToStage"), item.Title, item.Message), true);
				popupqueue.Enqueue(item);
			}
			ShowFirstFromQueue();
		}

		/// <summary>
		/// Only logs; the queue is advanced on close, not on open.
		/// </summary>
		private void OnPopupOpened(object sender, EventArgs args)
		{
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("OnPopupOpened"), true);
		}

		/// <summary>
		/// Runs when a queued popup's hide animation ends. Dequeueing before ShowFirstFromQueue is
		/// what lets the next popup become the head.
		/// </summary>
		private void OnPopupClosed(object sender, EventArgs args)
		{
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("OnPopupClosed"), true);
			RemoveFromQueue(sender as DebugMessage);
			ShowFirstFromQueue();
		}

		/// <summary>
		/// Verb entry point that forwards to ToggleMenu with SHOP.
		/// </summary>
		[Verb]
		public void ToggleShop()
		{
			ToggleMenu(MenusTypes.SHOP);
		}

		/// <summary>
		/// Decides openness from the current popup or from the top of the menu stack only, so a
		/// menu covered by another menu counts as closed. Types without a case return false.
		/// </summary>
		[Scriptable]
		public bool IsMenuOpen(MenusTypes menu)
		{
			switch (menu)
			{
				case MenusTypes.CAR_RANK_UP_WINDOW:
					{
						// Rank-up and redirect are the same popup class. They are told apart by
						// Data.IsRedirect, and this case also requires Rank mode, so a tier-up
						// popup returns false.
						if (Root.PopupManager.CurrentPopup != null)
						{
							return Root.PopupManager.CurrentPopup is UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup
                                && !(Root.PopupManager.CurrentPopup as UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup).Data.IsRedirect
                                && (Root.PopupManager.CurrentPopup as UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup).Data.Mode == UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup.CarUpMode.Rank;
						}
						return false;
					}
				case MenusTypes.CAR_RANK_UP_WINDOW_REDIRECT_BUTTON:
					{
						if (Root.PopupManager.CurrentPopup != null)
						{
							return Root.PopupManager.CurrentPopup is UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup && (Root.PopupManager.CurrentPopup as UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup).Data.IsRedirect;
						}
						return false;
					}
				case MenusTypes.NAMEEMPIREMENU:
					{
						return Root.MenuStack.Top is UserInterface.Menus.EmpireName.NameYourEmpireMenu;
					}
				case MenusTypes.EMPIRE_LOGO_MENU:
					{
						return Root.MenuStack.Top is UserInterface.Menus.EmpireBrand.CreateEmpireLogoMenu;
					}
				case MenusTypes.CAR_CENTER_MENU:
					{
						return Root.MenuStack.Top is CarCenterV2;
					}
				case MenusTypes.CAR_DETAILS:
					{
						// Car details count as open only when CarCenterV2 is on top and its
						// CarDetails panel is visible.
						if (Root.MenuStack.Top is CarCenterV2)
						{
							return (Root.MenuStack.Top as CarCenterV2).CarDetails.Visible;
						}
						return false;
					}
				case MenusTypes.BUILDING_CRAFT_WINDOW:
					{
						return Root.MenuStack.Top is UserInterface.Menus.Buildings.RecipeSelector;
					}
				case MenusTypes.TRIALS_MENU:
					{
						return Root.MenuStack.Top is UserInterface.Menus.Racing.TrialsMenu.TrialsClassSelection;
					}
				case MenusTypes.CAREER_MENU:
					{
						// Either the career menu or its chapter menu on top counts as the career
						// menu being open.
						if (!(Root.MenuStack.Top is RaceCareerMenu || Root.MenuStack.Top is RaceCareerChapterMenu))
						{
							return false;
						}
						return true;
					}
				case MenusTypes.GARAGE:
					{
						return Root.MenuStack.Top is GarageMenu;
					}
				case MenusTypes.DAILY_LOGIN:
					{
						return Root.MenuStack.Top is LoginBonusMenu;
					}
				case MenusTypes.EVENT:
					{
						return Root.MenuStack.Top is UserInterface.Menus.EventMenu.EventMenu;
					}
				case MenusTypes.TRACK_SELECTION:
					{
						return Root.MenuStack.Top is UserInterface.Menus.EventMenu.TrackSelectionMenu;
					}
                    case MenusTypes.WHATS_NEW:
					{
						return Root.MenuStack.Top is UserInterface.Menus.WhatsNew.WhatsNewMenu;
					}
			}
			return false;
		}

		[Scriptable]
		public bool IsHudInFocus()
		{
			// Focus means the HUD is the top menu and no popup is showing over it.
			return Root.MenuStack.Top is UserInterface.Menus.HUD.HUD && Root.PopupManager.CurrentPopup == null;
		}

		/// <summary>
		/// Maps a menu type to a Menu call. Some types toggle, while CAREER_MENU, CAR_CENTER_MENU,
		/// BUILDING_MENU and RACE_MENU only close. Other types are logged and ignored.
		/// </summary>
		[Scriptable]
		public void ToggleMenu(MenusTypes menu)
		{
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("ToggleMenu") + " " + menu.ToString(), true);
			switch (menu)
			{
				case MenusTypes.LEAGUES:
					Menu?.ToggleCompetitionMenu();
					break;
				case MenusTypes.EVENT:
					Menu?.ToggleEventMenu();
					break;
				case MenusTypes.SHOP:
					Menu?.ToggleShop();
					break;
				case MenusTypes.SOCIAL:
					Menu?.ToggleSocial();
					break;
				case MenusTypes.CAREER_MENU:
					Menu?.CloseRaceCareerMenu();
					break;
				case MenusTypes.CAR_CENTER_MENU:
					Menu?.CloseCarProjects();
					break;
				case MenusTypes.BUILDING_MENU:
					Menu?.CloseBuildingMenu();
					break;
				case MenusTypes.RACE_MENU:
					Menu?.CloseRaceMenu();
					break;
				case MenusTypes.NAMEEMPIREMENU:
					Menu?.ToggleNameYourEmpireMenu();
					break;
				case MenusTypes.EMPIRE_LOGO_MENU:
					Menu?.ToggleCreateEmpireLogoMenu();
					break;
			}
		}

		[Scriptable]
		public void OpenBuildingMenu(GameObject go)
		{
			// bc is null when go is null or has no BuildingComponent, and that null is passed on
			// to Menu.OpenBuildingMenu.
			BuildingComponent bc = go?.GetComponent<BuildingComponent>();
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("OpenBuildingMenu") + " " + bc?.Name, true);
			Menu?.OpenBuildingMenu(bc);
		}
		[Scriptable]
		public bool IsPopupStackEmpty()
		{
			// A missing Root is treated as an empty popup stack.
			return (Root?.PopupManager.GetPopupState() ?? PopupStates.Empty) == PopupStates.Empty;
		}
		
		/// <summary>
		/// Besides answering, this writes UseMouseKeyboardControl from the detected device type and
		/// saves the settings file on every call.
		/// </summary>
		[Scriptable]
		public bool IsUWPPlatformWithTwoControls()
		{
			var settingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			var deviceInteractionType = GameApplication.Instance.GetSystem<InputManager>().GetDeviceInteractionType();

			// NoTouch and TouchAndMouseKeyboard enable mouse and keyboard control, and TouchOnly
			// disables it. Other values leave the setting as it was, but the file is still saved.
			switch (deviceInteractionType)
			{
				case InputManager.DeviceInteractionType.NoTouch:
					settingsComponent.SavedSettings.UseMouseKeyboardControl = true;
					break;
				case InputManager.DeviceInteractionType.TouchOnly:
					settingsComponent.SavedSettings.UseMouseKeyboardControl = false;
					break;
				case InputManager.DeviceInteractionType.TouchAndMouseKeyboard:
					settingsComponent.SavedSettings.UseMouseKeyboardControl = true;
					break;
			}
			settingsComponent.SaveToFile();
			// True only on Win32 with both touch and mouse/keyboard input, the case where the
			// player has two control schemes to choose from.
			return PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32 && deviceInteractionType == InputManager.DeviceInteractionType.TouchAndMouseKeyboard;
		}
        
		[Scriptable]
		public void ShowUWPControlSchemePopup()
		{
			PopupData popupData = new PopupData(typeof(UserInterface.Popups.UWPControlSchemePopup));
			// Back cannot dismiss this popup; it must be closed through its own controls.
			popupData.closeOnBackButton = false;

			Root.PopupManager.ShowPopup(popupData);
			// The handler is attached to whatever CurrentPopup is once ShowPopup returns. This
			// relies on the new popup becoming current at once.
			Root.PopupManager.CurrentPopup.PopupClose += OnCloseUWPControlSchemePopup;
		}

		private void OnCloseUWPControlSchemePopup(PopupBase popup)
		{
			UWPControlSchemePopupClosed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Shows the keyboard shortcut hint on Win32 only; other platforms get nothing.
		/// </summary>
		[Scriptable]
		public void ShowUWPShortKeysHint()
		{
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
			{
				Layer.ShowShortKeysHint();
			}
		}

		[Scriptable]
		public bool IsRecipeSelectorOpen()
		{
			return Root.MenuStack.Top is UserInterface.Menus.Buildings.RecipeSelector;
		}

        /// <summary>
        /// Forwards to the GarageMenu when it is the top menu. Otherwise it returns false with slot
        /// -1, state Vacant and a null order.
        /// </summary>
        [Scriptable]
        public bool GetCurrentOrder(out int currentSlotIndex, out OrderComponent.EOrderState currentOrderState, out OrderComponent.IOrder currentOrder)
        {
            GarageMenu menu = (Root.MenuStack.Top as GarageMenu);
            if (menu != null)
            {
                menu.GetCurrentOrder(out currentSlotIndex, out currentOrderState, out currentOrder);
                return true;
            }
            else
            {
                currentSlotIndex = -1;
                currentOrderState = OrderComponent.EOrderState.Vacant;
                currentOrder = null;
                return false;
            }
            
        }

        /// <summary>
        /// Only the Empty state is forwarded; other popup-stack states are ignored.
        /// </summary>
        private void OnPopupStateChanged(object sender, PopupStateEventArgs e)
		{
			if (e.state == PopupStates.Empty)
			{
				PopupStackEmpty?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// With invokeOpen false it raises nothing, which lets the Changed path share this call
		/// without signalling an open.
		/// </summary>
		private void OnRaceSelectionMenuOpened(object sender, bool invokeOpen = true)
		{
			if (invokeOpen)
			{
				RaceSelectionMenuOpened?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Central dispatcher for Menu.State. Logs every change, then raises the event that matches
		/// the menu type and state. Pairs without a branch are dropped.
		/// </summary>
		private void OnMenuStateChanged(object sender, MenuStateEventArgs e)
		{
			TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, GetCallerClass() + " : " + GetCaller("OnMenuStateChanged") + " " + e.menu.ToString() + " " + e.state.ToString(), true);

			switch (e.menu)
			{
				case MenusTypes.HUD:
					{
						if (e.state == MenuStates.Shown)
						{
							OnHUDHasFocus?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TLE_PLAY:
					{	
						// Reads the mode from the first active RaceManager, so a race must already
						// be running when TLE_PLAY reports.
						var rm = World.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
						switch (rm.RacingModeRules.racingMode)
						{
							case RacingMode.TickingClock:
								RaceTickingClockStart?.Invoke(this, EventArgs.Empty);
								break;
							case RacingMode.Derby:
								RaceDerbyStart?.Invoke(this, EventArgs.Empty);
								break;
							case RacingMode.DragRace:
								RaceDragRaceStart?.Invoke(this, EventArgs.Empty);
								break;
							// Faceoff and DIRT_TRACK share one event; modes other than the ones
							// listed raise nothing.
							case RacingMode.Faceoff:
							case RacingMode.DIRT_TRACK:
								RaceFaceoffStart?.Invoke(this, EventArgs.Empty);
								break;
						}
					}
					break;
				case MenusTypes.TLE_UPGRADE:
					{
						if (e.state == MenuStates.Shown)
						{
							EventCarUpgradeOpen?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							EventCarUpgradeClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.WHATS_NEW:
					{
						if (e.state == MenuStates.Shown)
						{
							WhatsNewOpen?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							WhatsNewClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.FUEL_DEPOT:
					{
						if (e.state == MenuStates.Shown)
						{
							FuelDepotMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							FuelDepotMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TRACK_SELECTION:
					{
						if (e.state == MenuStates.Shown)
						{
							OnTLETrackSelectionOpen?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							OnTLETrackSelectionClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.PROGRESSION_REWARD_SCREEN:
					{
						if (e.state == MenuStates.Shown)
						{
							EventProgRewardsOpen?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							EventProgRewardsClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TOOLTIP:
					{
						if (e.state == MenuStates.Shown)
						{
							ToolTipOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							ToolTipClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.NEWSPAPERMENU_PRODUCTION_COORDINATOR:
					{
						if (e.state == MenuStates.Shown)
						{
							ProductionCoordinatorMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							ProductionCoordinatorMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAR_UPGRADE_WINDOW:
					{
						if (e.state == MenuStates.Shown)
						{
							CarProjectUpgradePopupOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CarProjectUpgradePopupClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TRIALS_RACE_SELECTION:
					{
						if (e.state == MenuStates.Shown)
						{
							TrialsRaceSelectionOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TrialsRaceSelectionClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TRIALS_MENU_CAMPAIGN_SELECTION:
					{
						if (e.state == MenuStates.Shown)
						{
							TrialsCarCampaignSelectionOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TrialsCarCampaignSelectionClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TRIALS_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							TrialsClassSelectionOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TrialsClassSelectionClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAREER_MENU_RACE_DETAIL:
					{
						if (e.state == MenuStates.Shown)
						{
							CareerRaceDetailOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CareerRaceDetailClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAREER_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							RaceCareerMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Changed)
						{
							RaceCareerMenuCarReachPoint?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							RaceCareerMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAREER_MENU_CAR_SELECTION:
					{
						if (e.state == MenuStates.Shown)
						{
							RaceCareerCarSelectionOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Changed)
						{
							RaceCareerCarSelectionStarttRace?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							RaceCareerCarSelectionClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAR_RANK_UP_WINDOW:
					{
						if (e.state == MenuStates.Shown)
						{
							CarProjectRankUpPopupOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CarProjectRankUpPopupClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.EVENT:
					{
						if (e.state == MenuStates.Shown)
						{
							EventMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							EventMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.NEWSPAPERMENU:
					{
						if (e.state == MenuStates.Shown)
						{
							NewsPaperMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							NewsPaperMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TRIALS_MENU_RACE_SELECTION:
					{

						// A cup change raises CupChanged but not Opened, because invokeOpen is
						// false.
						if (e.state == MenuStates.Changed)
						{
							RaceSelectionMenuCupChanged?.Invoke(this, EventArgs.Empty);
							OnRaceSelectionMenuOpened(sender, false);
						}
						else if (e.state == MenuStates.Shown)
						{
							OnRaceSelectionMenuOpened(sender);
						}
						else if (e.state == MenuStates.ButtonPressed)
						{
							RaceSelectionMenuRaceStarted?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							RaceSelectionMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.ACHIEVEMENT:
					{
						// Achievements use four states: ButtonPressed for a claim, Shown, Hidden
						// and Ready.
						if (e.state == MenuStates.ButtonPressed)
						{
							AchievementClaimed?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Shown)
						{
							AchievementMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							AchievementMenuClosed?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Ready)
						{
							AchievementMenuReady?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.LEAGUES_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							LeaguesMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							LeaguesMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.COLLECTION:
					{
						if (e.state == MenuStates.Shown)
						{
							CollectionMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CollectionMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAR_CENTER_BODY_SHOP:
					{
						if (e.state == MenuStates.Shown)
						{
							CarBodyShopOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CarBodyShopClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAR_CENTER_MENU:
					{
						// On the car center, ButtonPressed signals a claimed car project.
						if (e.state == MenuStates.ButtonPressed)
						{
							CarProjectClaimed?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Shown)
						{
							CarProjectMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CarProjectMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CAR_DETAILS:
					{
						if (e.state == MenuStates.Shown)
						{
							CarProjectDetailOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CarProjectDetailClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.GROUND_EDIT:
					{
						if (e.state == MenuStates.Shown)
						{
							GroundEditMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							GroundEditMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TUTORIAL_SPECIALIZATION_ITEM:
					{
						if (e.state == MenuStates.Shown)
						{
							TutorialSpecializationItemOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TutorialSpecializationItemClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TUTORIAL_SPECIALIZATION_SELECTION:
					{
						if (e.state == MenuStates.Shown)
						{
							TutorialSpecializationOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TutorialSpecializationClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.GARAGE:
					{
						// Service is checked first; it is a garage-specific state alongside Shown
						// and Hidden.
						if (e.state == MenuStates.Service)
						{
							TutorialGarageService?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Shown)
						{
							TutorialGarageOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TutorialGarageClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.SHOP:
					{
						if (e.state == MenuStates.Shown)
						{
							TutorialShopOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TutorialShopClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.BUILDING_CRAFT_WINDOW:
					{
						if (e.state == MenuStates.Shown)
						{
							CraftingMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CraftingMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.BUILDING_PRODUCTION_WINDOW_BOAT:
					{
						if (e.state == MenuStates.Shown)
						{
							BoatOrderOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							BoatOrderClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.BUILDING_PRODUCTION_WINDOW:
					{
						// ButtonPressed in the production window is reported as a completed truck
						// order.
						if (e.state == MenuStates.ButtonPressed)
						{
							TruckOrderCompleted?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Shown)
						{
							TruckOrderOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							TruckOrderClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.TRIALS_MENU_RACE_SELECTION_ARROW_BUTTON:
					{
						if (e.state == MenuStates.Shown)
						{
							RaceMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							RaceMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.BUILDING_PROGRESS_WINDOW:
					{
						if (e.state == MenuStates.Shown)
						{
							BuildingProgressOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							BuildingProgressClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.FRIENDS_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							FriendsMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							FriendsMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.MARKET_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							MarketMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							MarketMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.BLUEPRINT_FOR_CASH_GFX:
					{
						if (e.state == MenuStates.Shown)
						{
							BlueprintBuyWindowOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							BlueprintBuyWindowClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.BLUEPRINT_SHOP_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							BlueprintShopMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							BlueprintShopMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.NAMEEMPIREMENU:
					{
						if (e.state == MenuStates.Shown)
						{
							NameYourEmpireMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							NameYourEmpireMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.EMPIRE_LOGO_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							CreateEmpireLogoMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							CreateEmpireLogoMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.DAILY_LOGIN:
					{
						if (e.state == MenuStates.Shown)
						{
							DailyLoginOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							DailyLoginClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
				case MenusTypes.CLANS_MENU:
					{
						if (e.state == MenuStates.Shown)
						{
							ClansMenuOpened?.Invoke(this, EventArgs.Empty);
						}
						else if (e.state == MenuStates.Hidden)
						{
							ClansMenuClosed?.Invoke(this, EventArgs.Empty);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Re-raises with this component as sender and empty args, so scripts see one source for
		/// all tutorial events.
		/// </summary>
		private void OnAiFriendVisited(object sender, EventArgs e)
		{
			AiFriendVisited?.Invoke(this, EventArgs.Empty);
		}

		private void OnOrderMissingTokens(object sender, EventArgs e)
		{
			OrderMissingTokens?.Invoke(this, EventArgs.Empty);
		}

		#region ITutorialUtils

		/// <summary>
		/// Highlights a UI control at tutorial priority; filter narrows which instance of the
		/// control is highlighted and defaults to empty.
		/// </summary>
		[Scriptable]
		public void UI_Highlight(MenusTypes type, bool enable, string filter = "")
		{
			Menu?.Highlight(type, enable, HighlightPriority.prio_tutorial, filter);
		}

		/// <summary>
		/// Highlights a world object at tutorial priority through Menu.
		/// </summary>
		[Scriptable]
		public void Game_Highlight(GameObject go, bool enable)
		{
			Menu?.Highlight(go, enable, HighlightPriority.prio_tutorial);
		}

		void ITutorialUtils.Notify(string message, int timeout, GameObject go)
		{
			// A negative timeout selects DebugMessage's default of 10. For example, -1 becomes 10,
			// while 0 and larger values are passed through unchanged.
			if (timeout < 0)
			{
				DebugMessage(message, go);
			}
			else
			{
				DebugMessage(message, go, timeout);
			}
		}

		void ITutorialUtils.Highlight(GameObject target, bool enable)
		{
			Game_Highlight(target, enable);
		}

		TaskCompletionSource<bool> ITutorialUtils.PopUp(string title, string message)
		{
			return TutorialPopUp(title, message);
		}

		TaskCompletionSource<bool> ITutorialUtils.CharPrompt(string title, string message, string imageId, string char3d, bool hasFollowup)
		{
			return TutorialCharPrompt(title, message, imageId, char3d, hasFollowup);
		}

		TaskCompletionSource<bool> ITutorialUtils.TutorialVideoPopup(string title, string filename, float vdoAspect)
		{
			return TutorialVideoPopup(title, filename, vdoAspect);
		}

		TaskCompletionSource<bool> ITutorialUtils.SpeedControlHowToPopupShow(string title, string message, string imageId)
		{
			return SpeedControlHowToPopup(title, message, imageId);
		}

		/// <summary>
		/// Shows the text bubble, spawns the template object at the target position plus offset,
		/// and removes that object once the bubble's task ends.
		/// </summary>
		TaskCompletionSource<bool> ITutorialUtils.ActorBubble(string message, string template, GameObject position, Vector3 offset)
		{
			TaskCompletionSource<bool> result = TutorialActorBubble(message, position, offset);

			GameObject owner = World.Root.AddGameObjectFromFile(template, "ActorBubble", position.WorldPosition + offset);
			if (owner != null)
			{
				// The spawned bubble object is marked not to be saved.
				owner.CanSave = false;
				// Started without awaiting, so the caller gets the bubble's completion source
				// immediately, while cleanup waits in the background.
				MoreAsync.FireAndForgetTask(CancelActorBubble(result, owner));
			}

			return result;
		}

		/// <summary>
		/// Plays a video file in a VideoPopup; the returned source completes when the popup closes.
		/// </summary>
		TaskCompletionSource<bool> ITutorialUtils.PlayVideo(string filename)
		{
			PopupData popupData = new PopupData(typeof(VideoPopup), filename);
			popupData.Closed = new TaskCompletionSource<bool>();
			Root.PopupManager.ShowPopup(popupData);
			return popupData.Closed;
		}

		/// <summary>
		/// Waits for the bubble to finish and then destroys its world object. The finally block
		/// runs whether the task completes, faults or is cancelled.
		/// </summary>
		private async Task CancelActorBubble(TaskCompletionSource<bool> result, GameObject go)
		{
			try
			{
				await result.Task;
			}
			finally
			{
				go.Destroy();
			}
		}

		/// <summary>
		/// Interface form of UI_Highlight with the arguments in a different order.
		/// </summary>
		void ITutorialUtils.Highlight(MenusTypes control, string filter, bool enable)
		{
			UI_Highlight(control, enable, filter);
		}

		bool ITutorialUtils.IsMenuOpen(MenusTypes menu)
		{
			return IsMenuOpen(menu);
		}

		/// <summary>
		/// Only CAREER_MENU is handled, and it locks the chapter menu wherever it sits in the menu
		/// stack. Nothing happens if that menu is absent or the type is another one.
		/// </summary>
		void ITutorialUtils.LockMenu(MenusTypes menu)
		{
			switch (menu)
			{
				case MenusTypes.CAREER_MENU:
					{
						RaceCareerChapterMenu chap = Root.MenuStack.GetMenuByType(typeof(RaceCareerChapterMenu)) as RaceCareerChapterMenu;
						if (chap != null)
							chap.LockInteraction();
						break;
					}
			}
		}

		/// <summary>
		/// Reverses LockMenu for the career chapter menu and has the same no-op cases.
		/// </summary>
		void ITutorialUtils.UnlockMenu(MenusTypes menu)
		{
			switch (menu)
			{
				case MenusTypes.CAREER_MENU:
					{
						RaceCareerChapterMenu chap = Root.MenuStack.GetMenuByType(typeof(RaceCareerChapterMenu)) as RaceCareerChapterMenu;
						if (chap != null)
							chap.UnlockInteraction();
						break;
					}
			}
		}

		/// <summary>
		/// For BUILDING_CRAFT_WINDOW the target's building menu is opened. Every other type falls
		/// back to the one-argument ToggleMenu and ignores target.
		/// </summary>
		void ITutorialUtils.ToggleMenu(MenusTypes menu, GameObject target)
		{
			switch (menu)
			{
				case MenusTypes.BUILDING_CRAFT_WINDOW:
					{
						OpenBuildingMenu(target);
						break;
					}
				default:
					{
						ToggleMenu(menu);
						break;
					}
			}
		}

		#endregion ITutorialUtils

		/// <summary>
		/// Brings a shop entry into view when filter holds a building id and control is BUILD,
		/// UPGRADE or BUY. An empty or whitespace filter, or an unknown id, does nothing.
		/// </summary>
		public void TryMakeVisible(MenusTypes control, string filter)
		{
			bool bShopTarget = !string.IsNullOrWhiteSpace(filter);
			if (control == MenusTypes.BUILD || control == MenusTypes.UPGRADE || control == MenusTypes.BUY)
			{
				if (bShopTarget)
				{
					var building = Buildings.Table.FirstOrDefault(x => x.Id == filter);
                    if (building != null)
                    {
                        // If the shop is already on top it switches to the building's tab and
                        // jumps to the building. Otherwise a new ShopMenu is pushed with only the
                        // tab selected.
                        if (this.Layer.MenuStack.Top is ShopMenu)
                        {
                            (this.Layer.MenuStack.Top as ShopMenu).GotoTab(building.MenuTypeID);
#pragma warning disable CS0618 // Type or member is obsolete
                            (this.Layer.MenuStack.Top as ShopMenu).GotoBuilding(building.Id);
#pragma warning restore CS0618 // Type or member is obsolete
                        }
                        else
                        {
                            var shopMenuArgs = new ShopMenuArg();
                            shopMenuArgs.tabID = building.MenuTypeID;
                            this.Layer.MenuStack.Push(typeof(ShopMenu), shopMenuArgs);
                        }
                    }
                }
            }
		}
	}
}
