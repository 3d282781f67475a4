/*
 * Rebuilds the HUD offer carousel whenever the in-app store refreshes, an offer timer expires or
 * an offline purchase succeeds. The carousel gathers unbought HC-shop bundles and other pack
 * bundles, the priciest soft and hard currency packs on promo, and premium bundles that want a HUD
 * notification. The same part of HUD reopens the shop after layout edit mode ends and removes the
 * HUD's event subscriptions on teardown. It also drives level loading: a load request disables CRM
 * pointcuts and pops menus above the HUD. When the level is loaded, the camera is rebound,
 * pointcuts are re-enabled and the market may be pushed, and then it waits for the progression,
 * racing and inventory profiles before calling OnProfilesLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;
using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Utils;
using Game.Components.Graphics;
using Game.Online;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Social;
using Game.Tutorial;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using static Ixtarex.Engine.Keyboard;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Logs;
using Newtonsoft.Json.Linq;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Bridges.Layout;
using UserInterface.Components.Firebase;
using UserInterface.Managers;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.Inbox;
using UserInterface.Menus.Market;
using UserInterface.Menus.Shop;
using UserInterface.Menus.Store;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Aspects;

using Menu = Ixtarex.Engine.UI.Controls.Menu;

namespace UserInterface.Menus.HUD
{
    internal partial class HUD : TycoonHUDBase, IFastAccess
    {
        #region Handlers

        /// <summary>
        /// The carousel is rebuilt from scratch on every call and sender and evt are never read, so
        /// the internal callers pass nulls. Items are added in a fixed order: pack bundles, then
        /// the soft currency promo, then the hard currency promo, then premium bundles.
        /// </summary>
        private void OnStoreRefreshed(object sender, EngineOnline.Engine.IapStoreComponent.StoreRefreshedArgs evt)
        {
            // Clearing happens before the store check, so with no store the carousel stays empty
            // and the early return skips UpdateLayout and StartRotation.
            _offerCaroussel.Clear();

            if (_store == default(GameIapStoreComponent))
                return;
            /////Get available HC offer from HC storage
            var playerProfile = Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile((Game.GameDll.World));
            // Pack bundles tagged as HC-shop items are kept only while their slot has no recorded
            // purchase; bundles without the tag are always kept.
            List<GameBundleItemData> _AvailableOfferBundle = new List<GameBundleItemData>();
            foreach (var pack in _store.PackBundle)
            {
                if (CRMStoreItemData.HasTag(pack.CRMData.Categories,GameItemData.TAG_HC_SHOP))
                {
                    // The slot tag must hold an integer, or int.Parse throws and the refresh
                    // stops. For example, tag data "2" becomes slot 2, and the bundle is shown
                    // only if GetHCShopItemPurchased(2) returns null.
                    var slot = int.Parse(pack.CRMData?.GetTagData(GameItemData.TAG_SLOT));
                    if (playerProfile.GetHCShopItemPurchased(slot)==default(string))
                        _AvailableOfferBundle.Add(pack);
                }
                else
                {
                    _AvailableOfferBundle.Add(pack);
                }
            }
            if (_AvailableOfferBundle != default(List<GameBundleItemData>) && _AvailableOfferBundle.Count()>0)
            {
                foreach (var bundle in _AvailableOfferBundle)
                {
                    if (bundle.HasHUDNotification())
                    {
                        BundleNotifBase bundleData;
                        // Template choice: the bundle's own HUD template path if it has one,
                        // otherwise the car template when any item is a car token, otherwise the
                        // storage template. The loaded root is cast to BundleNotifBase before
                        // content is set.
                        if (bundle.HasHudTemplate)
                        {
                            bundleData = DisplayObject.CreateFromFile(bundle.MenuHudPath()) as BundleNotifBase;
                        }
                        else
                        {
                            var isCarTemplate = bundle.Items.Where(bi => bi.Token.Type == Token.EType.Cars).ToList().Count != 0;
                            if (isCarTemplate)
                            {
                                bundleData = DisplayObject.CreateFromFile("Menus/UITemplates/iap/hud_notif/hud_notif_car.ui") as BundleNotifBase;
                            }
                            else
                            {
                                bundleData = DisplayObject.CreateFromFile("Menus/UITemplates/iap/hud_notif/hud_notif_storage.ui") as BundleNotifBase;
                            }
                        }
                        bundleData.SetContent(bundle);
                        // Each notification's expiry calls back into a full rebuild, so offers
                        // that expired drop out on the next pass.
                        bundleData.OnTimerExpired += OnTimerExpired;
                        _offerCaroussel.AddItem(bundleData);
                    }
                }
            }
            // The flag is reset before scanning so a badge from an earlier refresh clears when no
            // soft pack is on promo any more.
            _coinButton.HasNotif = false;
            GameSingleItemData soft = null;
            // Sorting by price, highest first, makes the loop pick the most expensive promo pack.
            // For example, packs priced 10, 5 and 20 with promos on 10 and 5 are ordered 20, 10,
            // 5, and the pack priced 10 is chosen.
            var softs = _store.PackSC.OrderByDescending(p => p.Pricing.Price).ToList();
            for (var i = 0; i < softs.Count; i++)
            {
                if (softs[i].HasPromo())
                {
                    soft = softs[i];
                    _coinButton.HasNotif = true;
                    break;
                }
            }

            if (soft != default(GameSingleItemData))
            {
                // Currency promos use a code-created BundleHUDIco instead of a UI file template.
                var softData = DisplayObject.Create<BundleHUDIco>(typeof(BundleHUDIco));
                softData.SetContent(soft);
                softData.OnTimerExpired += OnTimerExpired;
                _offerCaroussel.AddItem(softData);
            }

            // Hard currency follows the same rule as soft currency, driving the gems button badge
            // instead of the coin button.
            GameSingleItemData hard = null;
            _gemsButton.HasNotif = false;
            var hards = _store.PackHC.OrderByDescending(p => p.Pricing.Price).ToList();
            for (var i = 0; i < hards.Count; i++)
            {
                if (hards[i].HasPromo())
                {
                    hard = hards[i];
                    _gemsButton.HasNotif = true;
                    break;
                }
            }

            if (hard != default(GameSingleItemData))
            {
                var hardData = DisplayObject.Create<BundleHUDIco>(typeof(BundleHUDIco));
                hardData.SetContent(hard);
                hardData.OnTimerExpired += OnTimerExpired;
                _offerCaroussel.AddItem(hardData);
            }

            if (_store.PremiumBundle != default(List<GameBundleItemData>) && _store.PremiumBundle.Count > 0)
            {
                for (var i = 0; i < _store.PremiumBundle.Count; i++)
                {
                    if (_store.PremiumBundle[i].HasHUDNotification())
                    {
                        // A VIP-tagged premium bundle is checked against the reward calendar using
                        // the ID of its first building token. First() throws if such a bundle has
                        // no building item.
                        var hasFreeBlueprint = CRMStoreItemData.HasTag(_store.PremiumBundle[i].CRMData.Categories,GameItemData.TAG_VIP);
                        if (hasFreeBlueprint)
                        {
                            var token = _store.PremiumBundle[i].Items.Where(c => c.Token.Type == Token.EType.Buildings).First().Token;
                            var rewardCalendar = Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile((Game.GameDll.World)).GetComponent<GameRewardCalendarComponent>();
                            if (rewardCalendar.IsAlreadyPurchased(token.ID))
                            {
                                // This return leaves the whole method, so later premium bundles
                                // are not added and the carousel's layout update and rotation
                                // start are skipped.
                                return;
                            }
                        }
                        BundleNotifBase bundleData;
                        if (_store.PremiumBundle[i].HasHudTemplate)
                        {
                            bundleData = DisplayObject.CreateFromFile(_store.PremiumBundle[i].MenuHudPath()) as BundleNotifBase;
                        }
                        else
                        {
                            var isCarTemplate = _store.PremiumBundle[i].Items.Where(bi => bi.Token.Type == Token.EType.Cars).ToList().Count != 0;
                            if (isCarTemplate)
                            {
                                bundleData = DisplayObject.CreateFromFile("Menus/UITemplates/iap/hud_notif/hud_notif_car.ui") as BundleNotifBase;
                            }
                            else
                            {
                                bundleData = DisplayObject.CreateFromFile("Menus/UITemplates/iap/hud_notif/hud_notif_storage.ui") as BundleNotifBase;
                            }
                        }
                        bundleData.SetContent(_store.PremiumBundle[i]);
                        bundleData.OnTimerExpired += OnTimerExpired;

                        _offerCaroussel.AddItem(bundleData);
                    }
                }
            }
            // Layout is updated once after all items are added, and rotation starts only after
            // that.
            _offerCaroussel.UpdateLayout();

            _offerCaroussel.StartRotation();
        }

        /// <summary>
        /// An expired offer timer triggers a full rebuild instead of removing only the expired
        /// item.
        /// </summary>
        private void OnTimerExpired()
        {
            OnStoreRefreshed(null, null);
        }
        #endregion

        /// <summary>
        /// After an offline purchase the carousel is rebuilt, so the HC-shop slot check runs
        /// against the current purchase records.
        /// </summary>
        private void OnUpdateHCShopToaster(object sender, EventArgs e)
        {
            OnStoreRefreshed(null, null);
        }

        /// <summary>
        /// Runs when layout edit mode exits and may reopen the shop on the building's tab.
        /// </summary>
        private void OnExitLayout(Game.Components.Gameplay.LayoutManagement.MoveResult result, Building building)
        {
            // All three comparisons test SUCCESS, so only a SUCCESS result passes.
            if (result == Game.Components.Gameplay.LayoutManagement.MoveResult.SUCCESS || result == Game.Components.Gameplay.LayoutManagement.MoveResult.SUCCESS ||
                result == Game.Components.Gameplay.LayoutManagement.MoveResult.SUCCESS)
            {
                MenuType menuType = null;
                if (building != null)
                {
                    // The menu type is matched by its FriendlyMenuType against the building's
                    // MenuTypeID; FirstOrDefault gives null when no entry matches.
                    menuType = MenuTypes.Table.Where(mt => mt.FriendlyMenuType == building.MenuTypeID).FirstOrDefault();
                }

                // The shop is reopened only for menu types with ReopenShop set to 1 and only while
                // the HUD is on top of the menu stack. A non-null menuType implies a non-null
                // building, so building.ID is safe to read here.
                if (menuType != null && menuType.ReopenShop == 1 && (Root.MenuStack.Top as HUD) != null)
                {
                    ShopMenuArg args = new ShopMenuArg();
                    args.tabID = menuType.FriendlyMenuType;
                    args.buildingID = building.ID;
                    args.DoHighlight = false;
                    MenuStack.Push(typeof(ShopMenu), args);
                }
            }
        }

        /// <summary>
        /// Each handler is removed with -=, and components that may be absent are null-checked
        /// first. The base class's unregistration runs last.
        /// </summary>
        protected override void UnregisterBaseListeners()
        {
            if (_social != default(GameSocialComponent))
            {
                _social.OnFriendsRefreshed -= OnFriendsRefreshed;
                _social.OnNotification -= OnSocialNotification;
                _social.OnError -= OnSocialError;
                _social.OnTimeError -= OnSocialTimeError;
                _social.OnChangedProfile -= RequireResetGame;
                // Conflict-account handlers and SNS login events are unsubscribed only when the
                // legal flag does not force-disable SNS conflict resolution.
                if (!Game.Components.Legal.LegalManagerComponent.ForceDisableSNSConflictResolution)
                {
                    _social.OnConflictAccount -= DisplayConflictSolution;
                    _social.UnregisterLoginSNSEvent();
                }
                _social.OnClanRequestsRefreshed -= UpdateClansNotification;
            }

            var popups = GameDll.World.GetCRM()?.GetUserComponent<GamePopUpsComponent>();
            if (popups != default(GamePopUpsComponent))
            {
                popups.OnPopupShown -= GamePopupsComponent_OnPopupShown;
                popups.OnPopupClosed -= GamePopupsComponent_OnPopupClosed;
            }
            if (_store != default(GameIapStoreComponent))
            {
                _store.StoreRefreshed -= OnStoreRefreshed;
                _store.OnOfflinePurchaseSucceed -= OnUpdateHCShopToaster;
            }
            // CRM pointcuts are switched off here; OnLevelLoaded switches them back on once the
            // CRM client loads.
            GameCrmComponent.SafeLoader.Client?.EnablePointcuts(false);

            BubbleManager.OnBubble -= OnBubble;
            var _layout = GameDll.World.GetLayoutManagement();
            if (_layout != default(Game.Components.Gameplay.LayoutManagement))
            {
                _layout.OnExitEditMode -= OnExitLayout;
            }
            VisualStateOwnerComponent.OnTutorialHighlight -= OnTutorialHighlight;
            if (_camera != default(IsoCameraBehavior))
            {
                _camera.CameraPostUpdate -= UpdateBubbles;
            }

            // The inventory comes from the player profile, with the inventory bridge's inventory
            // as a fallback when the profile lookup gives null.
            InventoryComponent playerInventory = ProfileComponentsExtension.GetInventoryProfile((Game.GameDll.World)) ?? Root?.GetBridge<InventoryBridge>()?.Inventory;
            if (playerInventory != default)
            {
                playerInventory.OnTokenChanged -= InventoryComponent_OnTokenChanged;
                playerInventory.OnTokenListChanged -= InventoryComponent_OnTokenListChanged;
            }

            if (this.Stage != default(Stage))
            {
                this.Stage.TouchBegin -= StageTouchBeginHandler;
                this.Stage.CaptureTouchMove -= StageTouchMoveHandler;
                this.Stage.StageResized -= OnStageResize;
            }
            // The result of GetGlobalComponent is used without a null check, so the input manager
            // must exist when this runs.
            GameDll.World.GetGlobalComponent<GameInputManagerComponent>().KeyPressedEvent -= OnKeyPressed;

            Game.Components.PlayerProfile.InboxComponent inboxProfile = ProfileComponentsExtension.GetInboxProfile((Game.GameDll.World));
            if (inboxProfile != default(Game.Components.PlayerProfile.InboxComponent))
            {
                inboxProfile.OnStatusChanged -= OnInboxChange;
                inboxProfile.OnGiftAdded -= OnGiftAdded;
                inboxProfile.OnInboxUpdated -= OnInboxUpdate;
                // StackChanged is removed inside the inbox check, so it is only unsubscribed when
                // an inbox profile exists.
                MenuStack.StackChanged -= OnMenuStackChanged;
            }

            if (Root != default(RootManager))
            {
                var _layoutBridge = Root.GetBridge<LayoutBridge>();
                if (_layoutBridge != default(LayoutBridge))
                {
                    _layoutBridge.UnRegisterMenuWithBridge();
                }
                Root.PopupManager.OnPopupShown -= TriggerOnPopupShown;
                Root.PopupManager.CurrentPopupClose -= TriggerOnPopupClose;

                Game.Components.CustomerCare.ATCarWasher carWasher = Root.Stage.World.GetCarWasherAT();
                if (carWasher != default(Game.Components.CustomerCare.ATCarWasher))
                {
                    carWasher.OnDetectionTriggered -= ShowCheatDetected;
                }
            }
                       
            _xpButton.TouchTap -= OnXpTapped;
            _coinButton.TouchTap -= OnCurrencyTapped;
            _gemsButton.TouchTap -= OnCurrencyTapped;
            _dailyQuestButton.onClick -= OnButtonDailyQuest;
            if (Interactions != default(MenuInteractions))
            {
                Interactions.Open[MenusTypes.EventMenu] -= OnOpenEventMenu;
                Interactions.Open[MenusTypes.Shop] -= OnOpenShopMenu;
                Interactions.Open[MenusTypes.CompetitionMenu] -= OnOpenCompetitonMenu;
                Interactions.Open[MenusTypes.NameYourEmpire] -= OnOpenNameYourEmpireMenu;
                Interactions.Open[MenusTypes.CreateEmpireLogo] -= OnOpenCreateEmpireLogoMenu;
            }

            var _playerProgression = ProfileComponentsExtension.GetPlayerProgressionProfile((Game.GameDll.World));
            if (_playerProgression != default(Game.Components.PlayerProfile.PlayerProgressionComponent))
            {
                _playerProgression.OnDailyQuestsChanged -= OnDailyQuestChange;
                _playerProgression.OnDailyQuestTaskChanged -= OnDailyQuestTaskChange;
                _playerProgression.OnDailyQuestChanged -= OnDailyQuestChanged;
            }
            InteractableComponent.OnInteraction -= OnGameplayInteraction;

            GameClientComponent.OnVisitPlayer -= OnVisitPlayerEvent;
            PlayerProfileComponent _profileComponent = ProfileComponentsExtension.GetPlayerProfile((Game.GameDll.World));
            if (_profileComponent != default(PlayerProfileComponent))
            {
                _profileComponent.OnPlayerLeveledUp -= OnLevelUp;
                _profileComponent.OnNeverSeenBuildingsChanged -= OnNeverSeenBuildingsChanged;
                _profileComponent.OnEmpireNameChanged -= OnEmpireNameChanged;
            }
            var _event = GameDll.World.GetEventMgr();
            if (_event != default(EventManagerComponent))
            {
                _event.OnRewardReady -= OnEventRewardReady;
                _event.OnStateChanged -= OnEventStateChanged;
            }

            if (GameDll.World.GetGameAdsComponent() != default(GameAdsComponent))
            {
                GameDll.World.GetGameAdsComponent().AdsEvent -= OnAdsEvent;
            }

            GameClientComponent.LoadRequested -= OnLoadRequestedEvent;
            ClientComponent.PlayerLevelLoaded -= OnLevelLoaded;
            TycoonNameComponent.OnTycoonNameComponentAdded -= OnNamedMeshAdded;
            TycoonNameComponent.OnTycoonNameComponentRemoved -= OnNamedMeshRemoved;
            LocalizationComponent _LanguageHandler = GameDll.World?.GetLocalization();
            if (_LanguageHandler != default(LocalizationComponent))
            {
                _LanguageHandler.LanguageChanged -= OnLanguageChanged;
            }
            // The dynamic link handler is both unsubscribed and stopped.
            _dynamicLinksHandler.HandleDynamicLink -= OnDynamicLinkHandle;
            _dynamicLinksHandler.Stop();

            base.UnregisterBaseListeners();
        }

        /// <summary>
        /// Before a level load, pointcuts are disabled and every menu above the HUD is popped so
        /// the HUD is left on top.
        /// </summary>
        public void OnLoadRequestedEvent(object sender, EventArgs args)
        {
            GameCrmComponent.SafeLoader.Client?.EnablePointcuts(false);
            MenuStack.PopAllAbove(typeof(HUD));
        }

        /// <summary>
        /// Clears both loading flags. If the loaded-menu check has not run, the gameplay
        /// interaction handler is unsubscribed.
        /// </summary>
        private void OnLevelLoaded(object sender, EventArgs args)
        {
            _isLoading = false;
            IsGoingToLoad = false;
            if (!_hasCheckedLoadedMenuPush)
            {
                Game.Components.Gameplay.Utils.InteractableComponent.OnInteraction -= OnGameplayInteraction;
            }

            // The iso camera behaviour is looked up again on the main camera, with null as the
            // target if it is missing. UpdateBubbles is hooked to its post-update, and
            // UnregisterBaseListeners removes that hook.
            var CameraRef = Stage.World.Root.FindComponent<CameraComponent>(UserInterface.Utilities.MenuUtils.MainCameraPath);
            _cameraRef.Target = CameraRef?.GameObject.FindComponent<IsoCameraBehavior>() ?? default(IsoCameraBehavior);
            _camera.CameraPostUpdate += UpdateBubbles;

            InitLayout();

            UpdateEmpireName();
            UpdateFriendHUD();

            // The callback re-enables the pointcuts that OnLoadRequestedEvent and
            // UnregisterBaseListeners disabled, once the CRM client is available.
            GameCrmComponent.SafeLoader.OnClientLoad(crm =>
            {
                crm.EnablePointcuts(true);
            });
            
            MenuStack.PopAllAbove(typeof(HUD));
            
            // The flag is reset before the check, so the market is pushed at most once per return
            // from the market or newspaper. The unlock level comes from the "menu_trading"
            // building entry, or 0 if it is absent. For example, with an unlock level of 12, a
            // level-15 player who is visiting gets the market pushed.
            if (Utilities.PlayerUtils.IsFromMarketOrNewsPaper)
            {
                Utilities.PlayerUtils.IsFromMarketOrNewsPaper = false;
                int minLevelTrading = Game.Data.Buildings.Table.Where(t => t.ID == "menu_trading").FirstOrDefault()?.UnlockLevel ?? 0;
                if (Player.PlayerProfile.Level >= minLevelTrading && ClientComponent?.VisitedPlayer == true)
                {
                    MenuStack.Push(typeof(Market.MarketMenu));
                }
            }

            CheckIfProfilesAreLoaded();
        }

        /// <summary>
        /// Checks the progression, racing and inventory loaders in that order. For the first one
        /// with no client yet, it registers a load callback that re-runs this check, so
        /// OnProfilesLoaded is reached only when all three clients exist. For example, with
        /// progression loaded but racing not, it waits on racing, then checks again and moves on to
        /// inventory.
        /// </summary>
        private void CheckIfProfilesAreLoaded()
        {
            if(PlayerProgressionComponent.SafeLoader.Client == null)
            {
                PlayerProgressionComponent.SafeLoader.OnClientLoad((playerProg) =>
                {
                    CheckIfProfilesAreLoaded();
                });
            }
            else if (Game.Components.Gameplay.MiniGames.racing.RacingProgression.SafeLoader.Client == null)
            {
                Game.Components.Gameplay.MiniGames.racing.RacingProgression.SafeLoader.OnClientLoad((raceProg) =>
                {
                    CheckIfProfilesAreLoaded();
                });
            }
            else if (InventoryComponent.SafeLoader.Client == null)
            {
                InventoryComponent.SafeLoader.OnClientLoad((inv) =>
                {
                    CheckIfProfilesAreLoaded();
                });
            }
            else
                OnProfilesLoaded();
        }
    }
}
