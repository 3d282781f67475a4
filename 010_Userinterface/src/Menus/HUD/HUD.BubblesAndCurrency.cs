/*
 * Keeps the HUD's world-space notification bubbles in step with game events, animates and
 * refreshes the currency, keys and XP buttons, and runs the end-of-event reward flow. Bubbles live
 * in the shared _bubbles list, keyed by anchor object plus a tutorial flag, so ShowBubble updates
 * an existing entry in place and HideBubble removes it from both the list and the background
 * layer. Event-end menus are pushed straight onto the menu stack when the HUD is on top and
 * nothing is loading; otherwise they go into _synchMenuQueue. Stage touches close open traffic
 * bubbles and tooltips, and the back key is routed to the top-most prompt, popup or menu.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;


using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Buildings;
using UserInterface.Menus.FuelDepot;
using UserInterface.Menus.Garage;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.Leaderboards;
using UserInterface.Popups;
using UserInterface.Popups.Params;
using UserInterface.Menus.Store;
using UserInterface.Widgets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using Game.Components.Graphics;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.SemEvents;
using Game.Online;
using Game.Components.PlayerProfile;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Events;
using Game.UI;
using Ixtarex.Util;
using UserInterface.Menus.EventMenu;
using UserInterface.Components;
using UserInterface.Menus.TLEProgressiveRewards;
using UserInterface.Bridges.PlayerProfile;
using Ixtarex.Cinematic.Player;
using Ixtarex.Logs;
using Ixtarex.DeltaDNA;
using Game.Tutorial;
using Game.Components.Gameplay;
using UserInterface.Menus.PlayerProfile;
using UserInterface.Menus.SpecialEvents;
using UserInterface.Menus.SpecialEvents.Racing;
using VisualFilter = Game.Components.Graphics.VisualStateOwnerComponent.VisualFilter;
using Key = Ixtarex.Engine.Keyboard.Key;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Menus.Inventory.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.HUD
{
	partial class HUD : TycoonHUDBase, IFastAccess
	{
       
		#region Events

        /// <summary>
        /// Tutorial highlights get their own bubble, separate from any normal bubble on the same
        /// object, and each highlighted component is recorded once in _tutorialHighlight.
        /// </summary>
        private void OnTutorialHighlight(VisualStateOwnerComponent visualState, bool enable)
		{
            if (enable)
            {
                Vector3 offset = Vector3.Zero;
                BuildingComponent buildingComp = visualState.GameObject.GetComponent<BuildingComponent>();
                if (buildingComp != null)
                {
                    // For buildings the bubble sits at the building's bubble anchor, expressed
                    // relative to the object's own position; other objects use a zero offset.
                    offset = buildingComp.BubbleAnchor.WorldPosition - buildingComp.GameObject.WorldPosition;
                }
                ShowBubble(visualState.GameObject, offset, BubbleType.Tutorial, null, false, true);
                // The Contains check keeps a repeated enable call from adding the same component
                // twice.
                if (!_tutorialHighlight.Contains(visualState))
                {
                    _tutorialHighlight.Add(visualState);
                }
            }
            else
            {
                // Passing true removes only the tutorial bubble, so a regular bubble on the same
                // object stays visible.
                HideBubble(visualState.GameObject, true);
                if (_tutorialHighlight.Contains(visualState))
                {
                    _tutorialHighlight.Remove(visualState);
                }
            }
		}

        private void ShowCarBubble(GameObject anchor, Vector3 offset)
        {
            ShowBubble(anchor, offset, BubbleType.Car, null);
        }

        /// <summary>
        /// Maps a bubble description to a bubble type, plus optional custom content. A null bubble,
        /// or one with no elements, hides the anchor's regular bubble. If a non-empty bubble
        /// matches no branch, nothing is changed.
        /// </summary>
        private void OnBubble(GameObject anchor, Vector3 position, IBubble bubble)
        {
            // Emote bubbles are placed at the bubble's own Position rather than the position
            // argument, and they accept mouse input so the interaction content can be clicked.
            if (bubble is EmoteBubble emote)
            {
                TrafficInteractionBubble trafficInteractionBubble = DisplayObject.Create<TrafficInteractionBubble>();
                trafficInteractionBubble.SetData(bubble, anchor);

                ShowBubble(anchor, bubble.Position, BubbleType.Traffic, trafficInteractionBubble, false, false, true);
            }
            else if (bubble != null && bubble.ElementCount > 0)
            {
                // Only the first element's type is tested here, so a bubble whose first element
                // is, for example, NewElement shows as New whatever follows it.
                IBubbleElement firstElement = bubble.Elements.First();
                if (firstElement is MissingPowerElement)
                {
                    MandatoryRoadBubble missingPowerBubble = new MandatoryRoadBubble();
                    ShowBubble(anchor, position, BubbleType.Mandatory, missingPowerBubble, false, false, true);
                }
                else if (firstElement is InactiveElement)
                {
                    SleepingBuildingBubble sleepingBuildingBubble = new SleepingBuildingBubble();
                    ShowBubble(anchor, position, BubbleType.Sleeping, sleepingBuildingBubble, false, false, true);
                }
                else if (firstElement is NewElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.New);
                }
                else if (firstElement is RewardsElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Achievement);
                }
                else if (firstElement is UpgradesElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Upgrade);
                }
                else if (firstElement is OrderCollectAvailable)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Fuel);
                }
                else if (firstElement is CarRaceElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Race, null, true);
                }
                else if (firstElement is ActionsElement)
                {
                    var building = anchor.GetBuilding();
                    // This one building ID sets the isEvent flag on the Complete bubble; every
                    // other building with an actions element gets the plain Complete bubble.
                    if (building != null && building.BuildingID == "atomic_event_faceoff_shop")
                    {
                        ShowBubble(anchor, Vector3.Zero, BubbleType.Complete, null, true);
                    }
                    else
                    {
                        ShowBubble(anchor, Vector3.Zero, BubbleType.Complete);
                    }
                }
                else if (firstElement is CarRankUpElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Achievement);
                }
                else if (firstElement is CarUnlockElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Car);
                }
                else if (firstElement is CarUpgradeElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Upgrade);
                }
                else if (firstElement is SoftCurrencyElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Market);
                }
                else if (firstElement is AdsAvailableElement)
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Ads);
                }
                else if (bubble.Elements.All(e => e is TokenBubbleElement))
                {
                    // These whole-list checks run only when the first element matched none of the
                    // types above. If every element is a token element, their tokens are collected
                    // in order into one ticket notification.
                    List<Token> tickets = bubble.Elements.OfType<TokenBubbleElement>().Select(e => e.Token).ToList();

                    TicketNotification ticketBubble = new TicketNotification(tickets);
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Mandatory, ticketBubble);
                }
                else if (bubble.Elements.All(e => e is RacingAvailableElement))
                {
                    ShowBubble(anchor, Vector3.Zero, BubbleType.Race);
                }
            }
            else
            {
                // Reached when the bubble is null or has zero elements. The one-argument overload
                // removes only a non-tutorial bubble.
                HideBubble(anchor);
            }
        }

        /// <summary>
        /// At most one bubble exists per anchor and tutorial-flag pair. A second call for the same
        /// pair replaces that bubble's content, type and offset instead of stacking a new one.
        /// </summary>
        private void ShowBubble(GameObject anchor, Vector3 offset, BubbleType type, DisplayObject content = null, bool isEvent = false, bool isTutorial = false, bool mouseEnabled = false)
        {
            // Null or disabled anchors are ignored, so no bubble is created for objects that are
            // not active.
            if (anchor == null || !anchor.Enabled) return;

            // Matching on both anchor and isTutorial lets a tutorial bubble and a regular bubble
            // share one anchor as separate entries.
            NotificationBubble bubble = _bubbles.Find((b) => b.anchor == anchor && b.isTutorial == isTutorial);

            if (bubble != null)
            {
                bubble.SetContent(anchor, offset, type, content, isEvent, isTutorial, mouseEnabled);
            }
            else
            {
                bubble = DisplayObject.Create<NotificationBubble>();
                bubble.SetContent(anchor, offset, type, content, isEvent, isTutorial, mouseEnabled);

                _bubbles.Add(bubble);
                // New bubbles are attached to the background layer, the same layer HideBubble
                // detaches them from.
                Root.LayerBackground.AddChild(bubble);
            }
        }

        private void HideBubble(GameObject anchor)
        {
            HideBubble(anchor, false);
        }

        /// <summary>
        /// If no bubble matches the pair, nothing happens, so hiding an anchor that has no bubble
        /// is harmless.
        /// </summary>
        private void HideBubble(GameObject anchor, bool isTutorial)
        {
            NotificationBubble bubble = _bubbles.Find((b) => b.anchor == anchor && b.isTutorial == isTutorial);

            if (bubble != null)
            {
                Root.LayerBackground.RemoveChild(bubble);
                _bubbles.Remove(bubble);
            }
        }

		private void ShowEventProgress()
        {
            if (visitPlayer)
                return;

			EventManagerComponent.SafeLoader.OnClientLoad((evMgr) =>
            {

            });
        }

        private void ShowEventRewards(int level, ITokenTable rewards)
        {
            Root.PopupManager.ShowPopup(new PopupData(typeof(UserInterface.Popups.TLERewardsPopup), rewards));
        }

        private void ShowEndOfEventStep()
        {
			// Runs once the event manager has loaded on the client. It first clears leftover event
			// tokens, then stops early when there is no reward to hand out.
			EventManagerComponent.SafeLoader.OnClientLoad((evMgr) =>
			{
				#region temp
				MiniGameEvent ev = evMgr.ActiveEvent?.Data;
				// Some instabilities, If for any reason we find a harsh end
				if (ev?.SaveEvent != null && ev.SaveEvent.NeedToBeClean)
				{
					// When the saved event is flagged as needing cleanup, its tokens are taken out
					// of the player inventory before any reward menu is considered.
					ev.SaveEvent.RemoveTokens(this.Inventory.Inventory);
				}
				// If we don't have any reward to give, like, crashing mid race while player had no rank
				// We do not open anything.
				if (!(ev?.HasRewardToGive ?? false))
				{
					return;
                }
				#endregion temp
				// Event-related menus and the how-to-play popup are closed first, so the reward
				// menu opens directly above the HUD.
				CloseEventMenus();

				// A pending leaderboard takes precedence: when both a leaderboard and a cleanup
				// are pending, only the league-rewards menu is opened here.
				if (evMgr.ActiveEvent.SavedData.HasLeaderboardToShow)
                {
                    // The menu is pushed only when the HUD is the top menu and nothing is loading.
                    // Otherwise the menu type and event are queued in _synchMenuQueue as a pair.
                    if (MenuStack.Top is HUD && !_isLoading)
                    {
                        MenuStack.Push(typeof(CollectLeagueRewardsMenu), evMgr.ActiveEvent);
                    }
                    else
                    {
                        _synchMenuQueue.Enqueue(new Tuple<Type, object>(typeof(CollectLeagueRewardsMenu), evMgr.ActiveEvent));
                    }
                }
                else if (evMgr.ActiveEvent.SavedData.HasCleanUpToCollect)
                {
                    if (MenuStack.Top is HUD && !_isLoading)
                    {
                        MenuStack.Push(typeof(CollectCompensationsMenu), evMgr.ActiveEvent);
                    }
                    else
                    {
                        _synchMenuQueue.Enqueue(new Tuple<Type, object>(typeof(CollectCompensationsMenu), evMgr.ActiveEvent));
                    }
                }
            });
        }

        private void CloseEventMenus()
		{
            // Pops back to the HUD only when one of these event-related menus is on top; a
            // different top menu leaves the stack unchanged.
            if (MenuStack.Top is EventMenu.EventMenu ||
                    MenuStack.Top is FuelDepotMenu ||
                    MenuStack.Top is CompetitionMenu ||
                    MenuStack.Top is TLEProgressiveRewards.TLEProgressiveRewardsMenu ||
                    MenuStack.Top is TrackSelectionMenu ||
                    MenuStack.Top is EventCarUpgradeMenu)
            {
                MenuStack.PopAllAbove(typeof(HUD));
            }

            if (Root.PopupManager.CurrentPopup is HowToPlayPopup)
            {
                Root.PopupManager.CurrentPopup.Hide();
            }
        }

        private void OnEventOverDialogClosed(PopupEventArgs e)
		{
            // Unsubscribing first means a later popup close does not run the end-of-event step
            // again.
            Root.PopupManager.CurrentPopupClose -= OnEventOverDialogClosed;
            ShowEndOfEventStep();
        }

		/// <summary>
		/// Play the bounce animation
		/// </summary>
		public void PlayShopAnim()
		{
			// The icon jumps to its resting scale plus 0.4 and then eases back. With a stored
			// scale of 1, it goes to 1.4 and returns to 1 over a 475 tween duration with
			// exponential ease-out.
			var originScale = _shopButtonIcoScale;
			_shopButtonIco.ScaleX = _shopButtonIco.ScaleY = originScale + 0.4f;

			Tween.To(_shopButtonIco, 475f,
				properties: new TweenProperties(new { ScaleX = originScale, ScaleY = originScale }, 0f, Easing.Exponential.EaseOut));
		}

		/// <summary>
		/// Animate keys button
		/// </summary>
		/// <param name="value">Update the text field with the given value before playing the bump.</param>
		/// <param name="contextAllowOverflow">Passed on to the keys button bump.</param>
		public void PlayKeysButtonAnimation(int value = 0, bool contextAllowOverflow = false)
		{
            _keysButton.Bump(value, contextAllowOverflow);
		}

		/// <summary>
		/// Animate coins button
		/// </summary>
		/// <param name="value">Update the text field with the given value before playing the bump.</param>
		public void PlayCoinsButtonAnimation(int value = 0)
		{
            _coinButton.Bump(value);
		}

		/// <summary>
		/// Animate HC button
		/// </summary>
		/// <param name="value">Update the text field with the given value before playing the bump.</param>
		public void PlayHCButtonAnimation(int value = 0)
		{
            _gemsButton.Bump(value);
		}

        public void PlayXpButtonAnimation(int xpAmount)
        {
            _xpButton.Bump(xpAmount);
        }

		// Event Handler
		private void OnXpTapped(object sender, TouchEventArgs touchEvent)
		{
			// The profile menu opens only from the bare HUD, never over another menu or an open
			// popup.
			bool hasPopup = Root.PopupManager.CurrentPopup != null;
			if (MenuStack.Top is HUD && !hasPopup)
			{
				MenuStack.Push(typeof(PlayerProfileMenu));
			}
		}

		private void OnCurrencyTapped(object sender, TouchEventArgs args)
		{
			// Secondary touches and touches on a tooltip hit zone do nothing, so only a primary
			// tap on the button itself opens the store.
			if (!args.PrimaryTouch)
				return;

			if (sender is ToolTipHitZone)
				return;

            // While IAP removal is active, a coming-soon popup with a zero-height footer is shown
            // instead of the store.
            if (GameUtils.IsRemovingIAP)
            {
                GenericPopupData popupData = new GenericPopupData();
                popupData.descFontSize = 60;
                popupData.footerHeight = 0;
                var data = new PopupData(typeof(GenericPopup), popupData);
                data.title = "menu.STORE".LocString();
                data.desc = "menu.STORE_COMING_SOON".LocString();
                Root.PopupManager.ShowPopup(data);
                return;
            }

            // Any currency button other than the coin button opens the HardCurrency tab; the coin
            // button selects HcShop.
            StoreMenu.EStoreSection section = StoreMenu.EStoreSection.HardCurrency;
			if (args.CurrentTarget == _coinButton)
			{
				section = StoreMenu.EStoreSection.HcShop;
			}

            var currencyButton = args.CurrentTarget as CurrencyButton;
            // Bumps the tapped button's background before pushing the store menu with the chosen
            // tab.
            currencyButton.BumpBg();
            MenuStack.Push(typeof(StoreMenu), new StoreMenuArgs
            {
                SelectedTab = section
            });
		}

        private void OnLevelUp(int previousLevel, int newLevel)
		{
			// Keys visibility is checked again on every level-up against the inventory and
			// progression, so the button appears on the level that unlocks it.
			_keysButton.Visible = Token.AreKeysUnlocked(this.Stage.World.GetInventoryProfile(), this.Stage.World.GetPlayerProgression());
			_xpButton.refreshData(this._playerBridgeInstance.GetPlayerInfos());

            UpdateShopNotification();

			_dailyQuestButton.Visible = !visitPlayer && IsDailyQuestUnlock(true);
            _clansButton.Visible = !visitPlayer && IsClansUnlock();

            // The container layout is recomputed after the visibility changes so that shown or
            // hidden buttons are reflowed.
            _bottomRightContainer.UpdateLayout();

            if (_dailyQuestButton.Visible)
            {
                UpdateDailyQuestNotification();
            }

        }

        private bool IsDailyQuestUnlock(bool checkReset = false)
        {
            PlayerProfileComponent pp = Game.GameDll.World.GetPlayerProfile();
            Token token = Constants.TOKEN_UNLOCK_DAILYQUEST_FEATURE.ToToken();

            if (pp != null && token != null)
            {
                // Unlocked once the profile level reaches the unlock token's level. A missing
                // profile or token counts as locked.
                if (pp.Level >= token.UnlockLevel)
                {
                    // With checkReset, reaching exactly the unlock level also resets daily quests.
                    // For an unlock level of 10: level 10 resets and returns true, level 11
                    // returns true without a reset, level 9 returns false.
                    if (checkReset && pp.Level == token.UnlockLevel)
                    {
                        ResetDailyQuests();
                    }

                    return true;
                }
            }
            return false;
        }

        private bool IsClansUnlock()
        {
            bool clansDisabled = true;
            if (clansDisabled)
                return false;

            var clanButton = Root.Stage.World.GetMap()?.GetBuildings().Where(b => b.BuildingID == "menu_clans").FirstOrDefault();
            return clanButton?.IsUnlocked ?? false;
        }

        public void ResetClans()
        {
            ClansButton.Visible = !visitPlayer && IsClansUnlock();
        }

        private void ResetDailyQuests()
        {
            PlayerProgressionComponent progression = Game.GameDll.World.GetPlayerProgression();
            if (progression != null)
            {
                // Sets the update timestamp to the earliest value DateTime can hold, then raises
                // the daily-quests-changed notification.
                progression.TimeUpdated = new DateTime(1, 1, 1);
                progression._RaiseDailyQuestsChanged();
            }
        }

        private void InventoryComponent_OnTokenListChanged(object sender, EventArgs args)
        {
        }

        private void InventoryComponent_OnTokenChanged(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
        {
            if (token.Type == Token.EType.Currency && token.Id != "playerxp_xp")
            {
                // Labels are forced to refresh when a currency decreases, or when the
                // deposit/withdraw displayer is not active. Going from 100 to 80 refreshes; going
                // from 80 to 100 while the displayer is active does not refresh here.
                RefreshInventoryLabels((oldQuantity > newQuantity || !(Root as RootAction).DepositWidthdrawDisplayer.Active));
            }
            else if(token.Id == "playerxp_xp" )
            {
                // XP has the Currency type too, so it is excluded above and handled separately by
                // refreshing the XP button from the player infos.
                _xpButton.refreshData(this._playerBridgeInstance.GetPlayerInfos());
            }
        }

        private void OnVisitPlayerEvent(object sender, GameClientComponent.VisitPlayerArgs args)
        {
			visitPlayer = args.VisitPlayer;
			_isLoading = true;
            Root.TextBubble.Hide();
            // The loop ends only when _tutorialHighlight becomes empty. The body does not remove
            // entries itself; OnTutorialHighlight removes a component when called with enable
            // false.
            while (_tutorialHighlight.Count > 0)
            {
                _tutorialHighlight[0].ResetVisualFilter(VisualFilter.TutorialHighlight);
            }
        }

        #endregion Events

		#region Label update

        private void RefreshInventoryLabels(bool forceUpdate = false)
        {
			// The inventory is used only as a presence check. The displayed values are read from
			// the player bridge, and nothing changes unless forceUpdate is true.
			var inventory = Root?.GetBridge<InventoryBridge>().Inventory;

			if (forceUpdate)
			{
				if (inventory != null)
				{
					_gemsButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.CURRENCYID_HARD); 
					_coinButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.CURRENCYID_SOFT); 
					_keysButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.CURRENCYID_KEYS); 
					_xpButton.refreshData(this._playerBridgeInstance.GetPlayerInfos());
                }
            }
        }

        #endregion Label update

        private void StageTouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            // Ignore touch if it's from the debug console (location X and Y are set to -1)
            if (touchEvent.GlobalPos.X < 0 && touchEvent.GlobalPos.Y < 0)
                return;

			// Each open traffic-interaction bubble closes unless the touch falls inside its own
			// interaction content.
			if (_bubbles != null && _bubbles.Count > 0)
			{
				for (int i = 0; i < _bubbles.Count; i++)
				{
					if (_bubbles[i].isTrafficInteraction)
					{
						// A sender that is neither an interaction bubble nor a FancyButton closes
						// the bubble unless it is nested inside some interaction bubble.
						if (sender.GetType() != typeof(TrafficInteractionBubble) && !(sender.GetType() == typeof(FancyButton)))
						{
							if ((sender as DisplayObject).GetParentOfType(typeof(TrafficInteractionBubble)) == null)
								_bubbles[i].CloseTrafficInteractionBubble();
						}
						else
						{
							// An interaction bubble or FancyButton that belongs to a different
							// bubble's content also closes this one.
							if (sender != _bubbles[i]._content)
							{
								var parent = (sender as DisplayObject).GetParentOfType(typeof(TrafficInteractionBubble));
								if (parent == null || parent != _bubbles[i]._content)
								{
									_bubbles[i].CloseTrafficInteractionBubble();
								}
							}
						}
						
					}
				}
				// Touches on an interaction bubble stop here, after the other bubbles have had
				// their chance to close, so they never reach the tooltip handling.
				if (sender.GetType() == typeof(TrafficInteractionBubble))
				{
					return;
				}
			}

            // List of objects that don't close the FTE tooltipss
            if (sender.GetType() != typeof(FloatingTextBubble) &&
                sender.GetType() != typeof(Stage) &&
                sender.GetType() != typeof(TokenDisplayerAnimated)
                && sender.GetType() != typeof(FloatingText)
                && sender.GetType() != typeof(RootAction)
                && sender.GetType() != typeof(EditBuildingMenu)
                && sender.GetType() != typeof(NotificationBubble)
                && sender.GetType() != typeof(TrafficInteractionBubble)
                && sender.GetType() != typeof(SleepingBuildingBubble))
                return;

            // Keep the FTE tooltips open while another menu or a popup is on top of the HUD
            if (sender.GetType() == typeof(TokenDisplayerAnimated) && (!(MenuStack.Top is HUD) || Root.PopupManager.CurrentPopup != null || Root.PopupManager.CurrentOverlayPopup != null))
                return;

            if (sender.GetType() == typeof(FloatingText) && (!(MenuStack.Top is HUD) || Root.PopupManager.CurrentPopup != null || Root.PopupManager.CurrentOverlayPopup != null))
                return;

            // Close the tip regardless
            Root.UITouchManager.CallOnTouchBegin();
        }

        public bool HasTrafficBubbleOpen()
        {
			// Only trade interaction bubbles are considered. Returns true as soon as one of them
			// is open, and false when the list is empty.
			foreach (NotificationBubble bubble in _bubbles.Where(b => b.isTrafficInteraction && b._content is TrafficInteractionBubble && (b._content as TrafficInteractionBubble).IsTrade).ToList())
			{
                if ((bubble._content as TrafficInteractionBubble).isOpen)
                    return true;
			}
            return false;
        }

        #region Key Input Management
        void OnKeyPressed(Key key)
        {
            // The back key is handled in priority order: store menu, prompt, popup, overlay popup,
            // loading state, then the top menu. It is ignored completely while the loading screen
            // is showing.
            if (key == Key.Back && !LoadingScreenIsShowing)
            {
                // If StoreMenu is currently displayed
                if (MenuStack.Top is StoreMenu)
                {
					(MenuStack.Top as MenuBase).OnBackKeyPress();
                }
                // If Prompt is currently displayed
                else if (Root.PromptManager.CurrentPrompt != null)
                {
                    // Prompts, popups and overlay popups that disallow closing with the back
                    // button show the disabled-back-button prompt instead.
                    if (Root.PromptManager.CurrentPrompt.data.closeOnBackButton)
                    {
                        Root.PromptManager.ClosePrompt();
                    }
                    else
                    {
                        Root.PromptManager.ShowBackButtonDisabledPrompt();
                    }
                }
                // Popups 
                else if (Root.PopupManager.CurrentPopup != null)
                {
                    if (Root.PopupManager.CurrentPopup.data.closeOnBackButton)
                    {
                        Root.PopupManager.CurrentPopup.OnBackKeyPress();
                    }
                    else
                    {
                        Root.PromptManager.ShowBackButtonDisabledPrompt();
                    }
                }
                else if (Root.PopupManager.CurrentOverlayPopup != null)
                {
                    if (Root.PopupManager.CurrentOverlayPopup.data.closeOnBackButton)
                    {
                        Root.PopupManager.CurrentOverlayPopup.OnBackKeyPress();
                    }
                    else
                    {
                        Root.PromptManager.ShowBackButtonDisabledPrompt();
                    }
                }
                // The loading screen is currently displayed
                else if (_isLoading)
                {
                    Root.PromptManager.ShowBackButtonDisabledPrompt();
                }
                // Let the top menu handle the back key if it allows it.
                else if (MenuStack != null && MenuStack.Count > 0 && (MenuStack.Top as MenuBase).EnableBackButton)
                {
                    (MenuStack.Top as MenuBase).OnBackKeyPress();
                }
                // Otherwise, tell the player the back button is disabled.
                else
                {
                    Root.PromptManager.ShowBackButtonDisabledPrompt();
                }
            }
            //CTRL key
            if (key == Key.LeftControl || key == Key.RightControl)
            {
                // Pressing Ctrl hides the shortcut-keys hint, but only on Win32 and only when the
                // hint container exists.
                if (_shortKeysHintContainer != null && PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
                {
                    HideShortKeysHint();
                }
            }
        }
		#endregion
	}
}
