/*
 * Keeps the HUD in step with social, inventory, progression, event, ads and input state by
 * subscribing handlers to many components and refreshing its buttons and notification badges when
 * they fire. RegisterBaseListeners wires up every source, deferring some through SafeLoader
 * callbacks until that component loads on the client. The handlers then update badge values, show
 * alert prompts or toggle overlays. The visitPlayer flag gates much of this: while another
 * player's base is visited, the player's own controls are hidden and only the visit-specific bar
 * and home button show.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using Game;
using UserInterface.Config;
using UserInterface.Prompts;
using static UserInterface.Assets.common;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Bridges;
using UserInterface.Popups;
using UserInterface.Widgets;
using UserInterface.Bridges.Layout;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Menus.HUD.Controls;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Data;
using Game.Tutorial;
using Game.Components;
using Game.Components.CustomerCare;
using Game.Components.PlayerProfile;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.Utils;
using Game.Components.Graphics;
using Game.Online;
using Game.Social;

using AuthenticationExtensions = EngineOnline.Engine.AuthenticationExtensions;
using SocialManagerExtensions = EngineOnline.Engine.SocialManagerExtensions;

using static Ixtarex.Engine.Keyboard;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Assets;

namespace UserInterface.Menus.HUD
{
    internal partial class HUD : TycoonHUDBase, IFastAccess
    {
        /// <summary>
        /// Shows an alert for a social error only while another player (not an AI) is visited and
        /// the HUD is the top menu; otherwise the error is dropped without a prompt.
        /// </summary>
        private void OnSocialError(string errorLocKey)
        {
            if (ClientComponent.VisitedPlayer && !ClientComponent.VisitAI)
            {
                if (MenuStack?.Top is HUD)
                {
                    // Title, subtitle and description come from three keys built by suffixing the
                    // given key, so an error key "K" reads "K_TITLE", "K_SUBTITLE" and "K_DESC".
                    var promptData = new PromptData
                    {
                        title = (errorLocKey + "_TITLE").LocString(),
                        subtitle = (errorLocKey + "_SUBTITLE").LocString(),
                        desc = (errorLocKey + "_DESC").LocString(),
                        promptType = PromptType.Alert
                    };
                    // The single OK button has no callback.
                    promptData.buttons.Add(new PromptData.ButtonData
                    {
                        name = "menu.OK".LocString(),
                        img = "Menus/assets/png/" + common.btn_generique_green,
                        callback = null
                    });
                    Root.PromptManager.ShowPrompt(promptData);
                }
            }
        }

        /// <summary>
        /// Same alert as OnSocialError, but the description's localized text is a format string
        /// that receives the remaining time. The visit test reads the visitPlayer field here, not
        /// ClientComponent.VisitedPlayer.
        /// </summary>
        private void OnSocialTimeError(string errorLocKey, TimeSpan time)
        {
            if (visitPlayer && !ClientComponent.VisitAI)
            {
                if (MenuStack?.Top is HUD)
                {
                    var promptData = new PromptData
                    {
                        title = (errorLocKey + "_TITLE").LocString(),
                        subtitle = (errorLocKey + "_SUBTITLE").LocString(),
                        desc = string.Format((errorLocKey + "_DESC").LocString(), TextUtilities.FormatTime(time)),
                        promptType = PromptType.Alert
                    };

                    promptData.buttons.Add(new PromptData.ButtonData
                    {
                        name = "menu.OK".LocString(),
                        img = "Menus/assets/png/" + common.btn_generique_green,
                        callback = null
                    });
                    Root.PromptManager.ShowPrompt(promptData);
                }
            }
        }

        /// <summary>
        /// Sets the daily quest badge to "!" as soon as one quest's task is completed but not yet
        /// claimed. If no quest matches, or progression is not available, the badge is cleared.
        /// </summary>
        private void UpdateDailyQuestNotification()
        {
            var playerProgression = GameDll.World.GetPlayerProgression();
            if(playerProgression != null)
            {
                for (int i = 0; i < playerProgression.DailyQuests.Count(); i++)
                {
                    // A quest whose reward was already claimed no longer counts, so claiming every
                    // completed task clears the badge on the next update.
                    if (playerProgression.DailyQuests.ElementAt(i).Task.IsCompleted && !playerProgression.DailyQuests.ElementAt(i).Task.IsClaimed)
                    {
                        _dailyQuestNotif.SetValue("!");
                        return;
                    }
                }
            }
            _dailyQuestNotif.SetValue("");
        }

        /// <summary>
        /// Starts the async refresh without awaiting it, so the social event that triggered it
        /// returns at once and the badge updates later.
        /// </summary>
        private void UpdateClansNotification()
        {
            MoreAsync.FireAndForgetTask(UpdateClansNotificationAsync());
        }

        /// <summary>
        /// Picks the list by clan membership: a member sees pending requests to their clan, a
        /// player outside a clan sees invitations received. Any non-empty list shows "!".
        /// </summary>
        private async Task UpdateClansNotificationAsync()
        {
            if(_social != null)
            {
                bool inClan = _social.PlayerClan != null;
                var requests = inClan ?
                    (await _social.GetClanRequestsAsync()).Result :
                    (await _social.GetClanInvitationsAsync()).Result;

                _clansNotif.SetValue(requests.Count > 0 ? "!" : string.Empty);
                return;
            }
            // With no social component the badge is cleared rather than left stale.
            _clansNotif.SetValue(string.Empty);
        }

        /// <summary>
        /// Badge shows the sum of new friends and new friend requests, e.g. 2 new friends and 3
        /// requests display 5. Without a badge it returns early, and without a player profile the
        /// old value stays.
        /// </summary>
        private void UpdateSocialNotifications()
        {   
            if(_newFriends == null) return;

            var ppc = GameDll.World.GetPlayerProfile();

            if (ppc != null)
            {
                _newFriends.SetValue(ppc.NewFriends.Count + ppc.NewFriendRequests.Count);
            }
        }

        /// <summary>
        /// Sets every HUD control's visibility for the current mode (own base, visiting, showroom)
        /// and loads the currency and XP values from the player bridge.
        /// </summary>
        private void InitLayout()
        {
            _homeButton.Visible = visitPlayer;
            _homeFromShowroomButton.Visible = MenuUtils.IsInShowroom();

            _xpButton.refreshData(_playerBridgeInstance.GetPlayerInfos());
            _coinButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.CURRENCYID_SOFT);
            _gemsButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.CURRENCYID_HARD);
            _keysButton.CurrencyValue = _playerBridgeInstance.GetCurrencyValue(Constants.CURRENCYID_KEYS);
            // Keys are shown only once they are unlocked for the current inventory and
            // progression.
            _keysButton.Visible = Token.AreKeysUnlocked(Stage.World.GetInventoryProfile(), Stage.World.GetPlayerProgression());

            _playerTopBar.Visible = !visitPlayer;
            if (_xpButton != null)
                _xpButton.MouseChildren = _xpButton.MouseEnabled = !visitPlayer;
            _playerVisitedTopBar.Visible = visitPlayer;
            _shopButton.Visible = !visitPlayer;
            _editButton.Visible = !visitPlayer;
            _offerCaroussel.Visible = !visitPlayer;
            // Feature buttons need both the own-base mode and their unlock; the competition button
            // also needs the bridge to report it available, with a missing Root counting as
            // unavailable.
            _dailyQuestButton.Visible = !visitPlayer && IsDailyQuestUnlock(false);
            _clansButton.Visible = !visitPlayer && IsClansUnlock();
            _competitionButton.Visible = !visitPlayer && Root?.GetBridge<ClanCompetitionBridge>().IsAvailable() == true;
            // Both black overlays start hidden; the ads and popup handlers turn them on later.
            _blackBg.Visible = false;
            _blackBgPPMT.Visible = false;

            // Relayout comes last so the container arranges itself around the buttons just shown
            // or hidden.
            _bottomRightContainer.UpdateLayout();
        }

        /// <summary>
        /// When an SNS login is pending on connection, its credential is linked to the account and
        /// the pending value is reset to default, so a later reconnect does not link it a second
        /// time.
        /// </summary>
        private void OnConnectedToServer(object sender, EventArgs args)
        {
            if (_social != null && _social.snsLogged != default(EngineOnline.Engine.SnsBridge))
            {
                _social.EnsureLinkCredential(_social.snsLogged);
                _social.snsLogged = default(EngineOnline.Engine.SnsBridge);
            }
        }

        /// <summary>
        /// Base listeners are registered first. Social and cheat-detection handlers need a valid
        /// federated id, while most other sources are subscribed unconditionally or once their
        /// component loads.
        /// </summary>
        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            var authentication = AuthenticationExtensions.GetAuthentication(Stage.World);
            var fedId = authentication.FedId;
            if (fedId.IsValid)
            {
                _social = SocialManagerExtensions.GetSocial(Root.Stage.World).GetUserComponent<GameSocialComponent>(fedId);
                if (_social != null)
                {
                    _social.OnFriendsRefreshed += OnFriendsRefreshed;
                    _social.OnNotification += OnSocialNotification;
                    _social.OnError += OnSocialError;
                    _social.OnTimeError += OnSocialTimeError;
                    _social.OnChangedProfile += RequireResetGame;

                    // Account-conflict handling and SNS login events are wired only when the legal
                    // manager has not force-disabled SNS conflict resolution.
                    if (!Game.Components.Legal.LegalManagerComponent.ForceDisableSNSConflictResolution)
                    {
                        _social.OnConflictAccount += DisplayConflictSolution;
                        _social.RegisterLoginSNSEvent();
                    }

                    // Clan request refreshes drive the clan badge through the fire-and-forget
                    // update.
                    _social.OnClanRequestsRefreshed += UpdateClansNotification;
                }

                var carWasherComponent = Root.Stage.World.GetCarWasherAT();
                if (carWasherComponent != null)
                {
                    carWasherComponent.OnDetectionTriggered += ShowCheatDetected;
                }
            }

            var crm = EngineOnline.Engine.CRMExtensions.GetCRM(GameDll.World);
            var popupComponent = crm.GetUserComponent<GamePopUpsComponent>();
            if (popupComponent != null)
            {
                popupComponent.OnPopupShown += GamePopupsComponent_OnPopupShown;
                popupComponent.OnPopupClosed += GamePopupsComponent_OnPopupClosed;
            }

            Game.UI.BubbleManager.OnBubble += OnBubble;

            var layoutManagement = Root.Stage.World.GetLayoutManagement();
            if (layoutManagement != null)
            {
                layoutManagement.OnExitEditMode += OnExitLayout;
            }

            // The first active IAP store component, if any, feeds store refreshes and offline
            // purchases to the HUD.
            _store = Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();
            if (_store != null)
            {
                _store.StoreRefreshed += OnStoreRefreshed;
                _store.OnOfflinePurchaseSucceed += OnUpdateHCShopToaster;
            }

            VisualStateOwnerComponent.OnTutorialHighlight += OnTutorialHighlight;

            Root?.GetBridge<LayoutBridge>()?.RegisterMenuWithBridge(this);

            // Stage touch, resize and key input go to HUD handlers for as long as they stay
            // subscribed.
            Stage.TouchBegin += StageTouchBeginHandler;
            Stage.CaptureTouchMove += StageTouchMoveHandler;
            Stage.StageResized += OnStageResize;
            Stage.World.GetGlobalComponent<GameInputManagerComponent>().KeyPressedEvent += OnKeyPressed;
            
            var inboxProfile = Stage.World.GetInboxProfile();
            if (inboxProfile != null) {
                inboxProfile.OnStatusChanged += OnInboxChange;
                inboxProfile.OnGiftAdded += OnGiftAdded;
                inboxProfile.OnInboxUpdated += OnInboxUpdate;
            }
            // Menu stack and popup manager changes notify the HUD; the XP, coin and gem buttons
            // react to taps, with coins and gems sharing one handler.
            MenuStack.StackChanged += OnMenuStackChanged;
            Root.PopupManager.OnPopupShown += TriggerOnPopupShown;
            Root.PopupManager.CurrentPopupClose += TriggerOnPopupClose;
            _xpButton.TouchTap += OnXpTapped;
            _coinButton.TouchTap += OnCurrencyTapped;
            _gemsButton.TouchTap += OnCurrencyTapped;

            // Requests to open the event, shop, competition, empire naming and empire logo menus
            // are routed to HUD handlers.
            Interactions.Open[MenusTypes.EventMenu] += OnOpenEventMenu;
            Interactions.Open[MenusTypes.Shop] += OnOpenShopMenu;
            Interactions.Open[MenusTypes.CompetitionMenu] += OnOpenCompetitonMenu;
            Interactions.Open[MenusTypes.NameYourEmpire] += OnOpenNameYourEmpireMenu;
            Interactions.Open[MenusTypes.CreateEmpireLogo] += OnOpenCreateEmpireLogoMenu;

            // Runs when the inventory loads on the client: outside a visit the keys button
            // visibility is re-evaluated from that inventory, and token changes are followed from
            // then on.
            InventoryComponent.SafeLoader.OnClientLoad(inv =>
            {
                if (!visitPlayer)
                    _keysButton.Visible = Token.AreKeysUnlocked(inv, inv.World.GetPlayerProgression());
                inv.OnTokenChanged += InventoryComponent_OnTokenChanged;
                inv.OnTokenListChanged += InventoryComponent_OnTokenListChanged;
            });

            // The clan's competition is made once the player is in a clan, after the HUD is laid out.
            Game.Components.Social.ClanCompetitionComponent.SafeLoader.OnClientLoad(competition =>
            {
                // Once the competition component loads, the button is shown outside visits without
                // checking the bridge's availability, and the container is laid out again.
                _competitionButton.Visible = !visitPlayer;
                _bottomRightContainer.UpdateLayout();
            });

            // Any of the three daily quest events ends in UpdateDailyQuestNotification.
            PlayerProgressionComponent.SafeLoader.OnClientLoad(playerProg =>
            {
                playerProg.OnDailyQuestsChanged += OnDailyQuestChange;
                playerProg.OnDailyQuestTaskChanged += OnDailyQuestTaskChange;
                playerProg.OnDailyQuestChanged += OnDailyQuestChanged;
            });

            GameClientComponent.OnVisitPlayer += OnVisitPlayerEvent;
            InteractableComponent.OnInteraction += OnGameplayInteraction;

            PlayerProfileComponent.SafeLoader.OnClientLoad(prof =>
            {
                prof.OnPlayerLeveledUp += OnLevelUp;
                prof.OnNeverSeenBuildingsChanged += OnNeverSeenBuildingsChanged;
                prof.OnEmpireNameChanged += OnEmpireNameChanged;
            });

            EventManagerComponent.SafeLoader.OnClientLoad(evtMgr =>
            {
                evtMgr.OnRewardReady -= OnEventRewardReady; //prevent dual registration
                evtMgr.OnRewardReady += OnEventRewardReady;

                // State changes use the same remove-then-add pattern as rewards.
                evtMgr.OnStateChanged -= OnEventStateChanged;
                evtMgr.OnStateChanged += OnEventStateChanged;
            });

            GameAdsComponent.SafeLoader.OnClientLoad(adsCmp =>
            {
                adsCmp.AdsEvent += OnAdsEvent;
            });

            // Level load, load requests and named-mesh add or remove events are static or
            // client-level hooks, not tied to a loaded component instance.
            ClientComponent.PlayerLevelLoaded += OnLevelLoaded;
            GameClientComponent.LoadRequested += OnLoadRequestedEvent;

            TycoonNameComponent.OnTycoonNameComponentAdded += OnNamedMeshAdded;
            TycoonNameComponent.OnTycoonNameComponentRemoved += OnNamedMeshRemoved;

            // Language changes are followed only when the world and its localization component
            // exist.
            var localization = GameDll.World?.GetLocalization();
            if (localization != null)
            {
                localization.LanguageChanged += OnLanguageChanged;
            }
        }

        private void OnDailyQuestChanged(PlayerProgressionComponent.IDailyQuest dailyQuest)
        {
            UpdateDailyQuestNotification();
        }

        private void OnDailyQuestTaskChange(Game.Progression.ITask task)
        {
            UpdateDailyQuestNotification();
        }

        private void OnDailyQuestChange()
        {
            UpdateDailyQuestNotification();
        }

        /// <summary>
        /// Closes event menus when a null event is reported or when an event actually moves into
        /// Completed, e.g. a change from another state to Completed closes them, while a report
        /// whose state equals oldState does not. Without a menu stack nothing happens.
        /// </summary>
        private void OnEventStateChanged(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            if(MenuStack != null && (ev == null ||  ev.State != oldState && ev.State == EventComponent.EEventState.Completed))
            {
                // We changed to Finished state so all previous opened events states must be closed.
                CloseEventMenus();
            }
        }

        /// <summary>
        /// Glyphs cached for the previous language are cleared before the labels are refreshed, so
        /// the new text is drawn with glyphs for the new culture.
        /// </summary>
        private void OnLanguageChanged(Culture? from, Culture to)
        {
            FlashEngine.Instance.ClearGlyphCache();

            // Refresh some text in Labels components from HUD components.
            RefreshInboxNotif();
            RefreshInventoryLabels(true);
        }

        /// <summary>
        /// Inbox updates, added gifts and status changes each redraw the inbox badge in full.
        /// </summary>
        private void OnInboxUpdate(object sender, EventArgs e)
        {
            RefreshInboxNotif();
        }

        private void OnGiftAdded(object sender, GiftMessageInstance e)
        {
            RefreshInboxNotif();
        }

        private void OnInboxChange(object sender, Component.StatusChangedArgs e)
        {
            RefreshInboxNotif();
        }

        /// <summary>
        /// An ad HUD lock shows the loading screen and the black overlay, and an unlock hides both;
        /// other ad events are ignored. Root is cast to RootAction to reach the loading screen.
        /// </summary>
        private void OnAdsEvent(object sender, EngineOnline.Engine.AdsComponent.AdEvent eventType)
        {
            switch (eventType)
            {
                case EngineOnline.Engine.AdsComponent.AdEvent.HudLock:
                    (Root as RootAction).LoadingScreen.Show();
                    _blackBgPPMT.Visible = true;
                    break;
                case EngineOnline.Engine.AdsComponent.AdEvent.HudUnlock:
                    (Root as RootAction).LoadingScreen.Hide();
                    _blackBgPPMT.Visible = false;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Popup close and show write the same overlay flag that the ads lock uses, so whichever of
        /// these events fires last sets its visibility.
        /// </summary>
        private void GamePopupsComponent_OnPopupClosed(object sender, GamePopUpsComponent.PopupEventArgs e)
        {
            _blackBgPPMT.Visible = false;
        }

        private void GamePopupsComponent_OnPopupShown(object sender, GamePopUpsComponent.PopupEventArgs e)
        {
            _blackBgPPMT.Visible = true;
        }

        /// <summary>
        /// Debug entry under "Profile": with a valid federated id it reads the CRM config JSON
        /// string and re-serializes it with indentation into the local variable.
        /// </summary>
        [Debug("Profile")]
        static void DisplayCRMConfig()
        {
            var fedId = AuthenticationExtensions.GetAuthentication(GameApplication.Instance.World).FedId;
            if (fedId.IsValid)
            {
                var crm = EngineOnline.Engine.CRMExtensions.GetCRM(GameApplication.Instance.World).GetUserComponent<GameCrmComponent>(fedId);
                var configJson = crm?.CrmConfig.JsonConfigStr;

                Newtonsoft.Json.Linq.JToken parsedJson =
                    Newtonsoft.Json.Linq.JToken.Parse(configJson);
                configJson = parsedJson.ToString(Newtonsoft.Json.Formatting.Indented);
            }
        }
    }
}
