#if !Game
using System;
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;
using UserInterface.Managers;

using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Extensions;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Cheats;
using Game.Components.PlayerProfile;
using EngineOnline.OnlinePlatform;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Social;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.VSS;
using UserInterface.Assets;
using UserInterface.Menus.HUD;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.Inventory;
using UserInterface.Menus.Store;
using UserInterface.Popups;
using UserInterface.Prompts;
using UserInterface.Popups.IAPBundlePopup;
using UserInterface.Popups.CarUnlock;
using UserInterface.Popups.CarUpgrade;
using UserInterface.Popups.CarCollectFirstTime;
using UserInterface.Popups.RateGamePopup;
using static Game.Components.PlayerProfile.InventoryComponent;
using static UserInterface.Utilities.MenuUtils;
using static UserInterface.Menus.Store.ItemRefund;

namespace UserInterface.Utilities
{
    public class PlayerUtils
    {
        public static bool Initiated = false;
        public static RootManager Root;
        public static bool IsFromMarketOrNewsPaper = false;

        public static int CarRedirectAmount = 0;
        public static int ShopRedirectAmount = 0;
        public static string ShopRedirectTokenId = "";

        [Debug("Menus")]
        static bool DisableHardCurrencyPrompt { get; set; } = false;

        public static void Init(RootManager root, bool IsRace = false)
        {
            Root = root;

            if (!Initiated)
            {
                ProductionComponent.OnNewToken -= ProductionComponent_OnNewToken;
                ProductionComponent.OnNewToken += ProductionComponent_OnNewToken;

                if (!IsRace)
                {
                    var gameIAP = Root.Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();

                    if (gameIAP != null)
                    {
                        gameIAP.OnStorePurchaseCompleted -= OnPurchaseComplete;
                        gameIAP.OnStorePurchaseCompleted += OnPurchaseComplete;
                        gameIAP.OnPurchaseProcessCompleted -= OnPurchaseProcessCompleted;
                        gameIAP.OnPurchaseProcessCompleted += OnPurchaseProcessCompleted;
                        gameIAP.PurchaseFailed -= OnPurchaseFailed;
                        gameIAP.PurchaseFailed += OnPurchaseFailed;
                    }
                }

                GameCrmComponent.SafeLoader.OnClientLoad((crm) => {
                    crm.OnBundlePopupTriggered -= OnPopupTriggered;
                    crm.OnBundlePopupTriggered += OnPopupTriggered;
                    crm.OnRateTheGamePopupTriggered -= OnRatePopupTriggered;
                    crm.OnRateTheGamePopupTriggered += OnRatePopupTriggered;
                }, null);

                GameplayCheatComponent.SafeLoader.OnClientLoad((gcc) => {
                    gcc.RefreshHUD += OnRefreshHUD;
                }, null);

                InventoryComponent.SafeLoader.OnClientLoad((inv) => {
                    inv.OnWithdrawalPrompt -= Inventory_OnWithdrawalPrompt;
                    inv.OnWithdrawalPrompt += Inventory_OnWithdrawalPrompt;
                }, null);

                PlayerProfileComponent.SafeLoader.OnClientLoad((prof) => {
                    prof.OnPlayerLeveledUp -= OnPlayerLevelUp;
                    prof.OnPlayerLeveledUp += OnPlayerLevelUp;
                }, null);
                GameComponent.OnClientError -= OnClientError;
                GameComponent.OnClientError += OnClientError;

                GameRewardCalendarComponent.OnCalendarUnlocked -= OnCalendarUnlocked;
                GameRewardCalendarComponent.OnCalendarUnlocked += OnCalendarUnlocked;

                Initiated = true;
                InboxComponent.UIReadyForError = true;
            }
        }

        static void OnPurchaseProcessCompleted(object sender, EventArgs e)
        {
            (Root as RootAction).LoadingScreen?.Hide();
        }

        static void OnRatePopupTriggered(object sender, EventArgs e)
        {
            var rateGamePopup = new PopupData(typeof(RateGamePopup))
            {
                HasTemplate = true
            };
            Root.PopupManager.ShowPopup(rateGamePopup);
        }

        private static void OnPopupTriggered(object sender, GameCrmComponent.BuddlePopupEventArgs e)
        {
            var isVip = CRMStoreItemData.HasTag(e.ItemData.CRMData.Categories, GameItemData.TAG_VIP);

            if (isVip)
            {
                var tk = e.ItemData.Items.Where(c => c.Token.Type == Token.EType.VIP_POINTS).First().Token;

                var gameRewardCalendarComponent = Game.GameDll.World.GetPlayerProfile().GetComponent<GameRewardCalendarComponent>();

                if (gameRewardCalendarComponent.IsAlreadyPurchased(tk.ID))
                {
                    return;
                }
            }

            var isHcShop = CRMStoreItemData.HasTag(e.ItemData.CRMData.Categories, GameItemData.TAG_HC_SHOP);

            if (isHcShop)
            {
                Root.PopupManager.ShowPopup(new PopupData(typeof(IAPHCShopDealsPopup), e.ItemData));
            }
            else if (Root.MenuStack.Top is UserInterface.Menus.LoginBonus.LoginBonusMenu)
            {
                ((Root.MenuStack.Top as UserInterface.Menus.LoginBonus.LoginBonusMenu).IAPItemData) = e.ItemData;
            }
            else
            {
                Root.PopupManager.ShowPopup(new PopupData(typeof(IAPPopup), e.ItemData));
            }
        }

        public static void Destroy()
        {
            InboxComponent.UIReadyForError = false;
            Initiated = false;

            var gameIAP = Root.Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();
            if (gameIAP != null)
            {
                gameIAP.OnStorePurchaseCompleted -= OnPurchaseComplete;
                gameIAP.PurchaseFailed -= OnPurchaseFailed;
                gameIAP.OnPurchaseProcessCompleted -= OnPurchaseProcessCompleted;
            }

            ProductionComponent.OnNewToken -= ProductionComponent_OnNewToken;

            if (Game.GameDll.World.Root != null && Game.GameDll.World.Root.FindComponent<GameplayCheatComponent>() != null)
            {
                GameplayCheatComponent gcc = Game.GameDll.World.Root.FindComponent<GameplayCheatComponent>();
                gcc.RefreshHUD -= OnRefreshHUD;
            }

            if (Game.GameDll.World.GetInventoryProfile() != null)
            {
                Game.GameDll.World.GetInventoryProfile().OnWithdrawalPrompt -= Inventory_OnWithdrawalPrompt;
            }

            var profile = Game.GameDll.World.GetPlayerProfile();
            if (profile != null)
            {
                profile.OnPlayerLeveledUp -= OnPlayerLevelUp;
            }

            GameComponent.OnClientError -= OnClientError;
            if (Game.GameDll.World.WorldComponents != null && Game.GameDll.World.GetGameCRM() != null)
            {
                Game.GameDll.World.GetGameCRM().OnRateTheGamePopupTriggered -= OnRatePopupTriggered;
                Game.GameDll.World.GetGameCRM().OnBundlePopupTriggered -= OnPopupTriggered;
            }

            GameRewardCalendarComponent.OnCalendarUnlocked -= OnCalendarUnlocked;
        }

        private static void OnCalendarUnlocked(object sender, string calendarID)
        {
            var hud = Root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;
            hud?.ShowLoginBonus();
        }

        private static void OnPurchaseFailed(object sender, IapStoreComponent.PurchaseFailedArgs e)
        {
            var result = e.Result;
            if (result == IapStoreComponent.PurchaseResult.Ok) return;

            string errorLS = "";

            switch (result)
            {
                case IapStoreComponent.PurchaseResult.Unknown:
                case IapStoreComponent.PurchaseResult.Unavailable:
                case IapStoreComponent.PurchaseResult.Canceled:
                    errorLS = "menu.ERROR_IAP_CANCELLED";
                    break;

                case IapStoreComponent.PurchaseResult.LimitReached:
                    errorLS = "menu.ERROR_IAP_LIMIT_REACHED";
                    break;

                case IapStoreComponent.PurchaseResult.CrmMismatch:
                    errorLS = "menu.ERROR_CRM_MISMATCH";
                    break;

                case IapStoreComponent.PurchaseResult.StoreError:
                    errorLS = "menu.ERROR_STORE_ERROR";
                    break;

                default:
                    errorLS = "menu.ERROR_UNEXPECTED";
                    break;
            }

            var promptData = new PromptData();
            promptData.title = (errorLS + "_TITLE").LocString();
            promptData.subtitle = (errorLS + "_SUBTITLE").LocString();

            if (result != IapStoreComponent.PurchaseResult.Canceled)
            {
                promptData.desc = (errorLS + "_DESC").LocString();
            }

            promptData.promptType = PromptType.Alert;
            promptData.buttons.Add(new PromptData.ButtonData()
            {
                name = "menu.OK".LocString(),
                img = "Menus/assets/png/" + common.btn_generique_green
            });

            Root.PromptManager.ShowPrompt(promptData);
        }

        private static void OnPurchaseComplete(object sender, GameIapStoreComponent.GamePurchaseCompletedArg e)
        {
            var playerProgression = Game.GameDll.World.GetPlayerProgression();

            var gameIAP = Root.Stage.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();
            if (gameIAP == null || e?.Items == null || playerProgression == null)
                return;

            if (e.Items.Count != 0 && e.Items.Any(x => x.Quantity < 0))
            {
                var parameters = new RefundPopupParams();
                parameters.Items = e.Items;
                parameters.Penalty = e.RefundPenalitiesHC;
                Root.PopupManager.ShowPopup(new PopupData(typeof(RefundPopup), parameters));
            }
            else
            {
                Root.Stage.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("play_sfx_ui_iap_thankyou");

                if (Root.MenuStack.Top is CarCenterV2)
                {
                    Root.MenuStack.PopAllAbove(typeof(HUD));
                }

                var parameters = new IAPPurchaseRecapPopupArgs();
                parameters.ItemList = e.Items;
                parameters.ResumeTransaction = e.ResumeTransaction;
                var data = new PopupData(typeof(IAPPurchaseRecapPopup), parameters);
                data.layer = Root.LayerFreemiumBar;
                Root.PopupManager.ShowPopup(data);

                var blueprints = parameters.ItemList.Where((bi) => bi.Token.Type == Token.EType.Blueprint).ToList();
                for (int i = 0; i < blueprints.Count; i++)
                {
                    var bptParameters = new BluePrintRewardPopupArgs();
                    bptParameters.bundleItem = blueprints[i];
                    var bptData = new PopupData(typeof(BluePrintRewardPopup), bptParameters);
                    bptData.layer = Root.LayerIAP;
                    Root?.PopupManager.ShowPopup(bptData);
                }

                int level = playerProgression.Player.Level;
                CarRedirectAmount = 0;

                bool showPopup = false;

                for (int i = 0; i < blueprints.Count; i++)
                {
                    var carData = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == blueprints[i].Token.Id).FirstOrDefault();

                    var carInfo = playerProgression.GetCarInfo(carData) as PlayerProgressionComponent.ICarInfo;

                    int bluePrintOwned = Game.GameDll.World.GetInventoryProfile().GetToken(blueprints[i].Token.ID);

                    if (carInfo.Rank != carData.MaxRank)
                    {
                        var cost = carInfo.NextRankCostTable[0];
                        if (carData.Token.UnlockLevel <= level && cost.Amount <= bluePrintOwned)
                        {
                            var parametersCarUp = new CarUpArgs();
                            parametersCarUp.CarInfo = carInfo;
                            parametersCarUp.Mode = CarRankOrTierUpPopup.CarUpMode.Rank;
                            parametersCarUp.IsRedirect = true;
                            var dataCarUp = new PopupData(typeof(CarRankOrTierUpPopup), parametersCarUp);
                            dataCarUp.layer = Root.LayerIAP;
                            Root.PopupManager.ShowPopup(dataCarUp);
                            showPopup = true;
                            CarRedirectAmount++;
                        }
                    }
                }

                if (showPopup)
                {
                    Root.PopupManager.CurrentPopupClose += OnClosePopupRankUp;
                }

                Root.PopupManager.OnPopupQueueChange += OnPopupQueueChange;
            }
        }

        private static void OnPopupQueueChange()
        {
            if (Root.PopupManager.QueueCount == 0)
            {
                Root.PopupManager.OnPopupQueueChange -= OnPopupQueueChange;

                var store = (Root.MenuStack.GetMenuByType(typeof(StoreMenu)) as StoreMenu);

                if (store != null)
                {
                    store.SetWindowVisibility(true); //workaround to keep the store visibility enabled when leaving
                }
            }
        }

        public static List<BundleItem> GetListOfRewards(IReadOnlyDictionary<string, int> dict)
        {
            List<BundleItem> completeRewards = new List<BundleItem>();

            int level = Root.Stage.World.GetPlayerProfile().Level;

            for (int i = 0; i < dict.Count; i++)
            {
                var reward = dict.ElementAt(i);

                var bundle = new BundleItem(reward.Key.ToToken(), IapPlayerBonus.GetTokenScaled(reward.Key, level, reward.Value));

                completeRewards.Add(bundle);
            }
            return completeRewards;
        }

        static void OnClosePopupRankUp(PopupEventArgs e)
        {
            if (e.type == typeof(CarRankOrTierUpPopup))
            {
                CarRedirectAmount--;

                if (CarRedirectAmount <= 0)
                {
                    Root.PopupManager.CurrentPopupClose -= OnClosePopupRankUp;
                }

                if (e.data is CarUpClosingArgs && ((CarUpClosingArgs)e.data).WasClose)
                {
                    return;
                }
                else if (e.data is CarUpClosingArgs)
                {
                    Root.MenuStack.PopAllAbove(typeof(HUD));
                    CarRedirectAmount = 0;
                    Root.PopupManager.CurrentPopupClose -= OnClosePopupRankUp;
                    Root.PopupManager.ClearQueueFrom(typeof(CarRankOrTierUpPopup));

                    CarUpClosingArgs closingArgs = e.data as CarUpClosingArgs;

                    if (closingArgs.IsUnlock)
                    {
                        var progression = Game.GameDll.World.GetPlayerProgression();
                        var racingProgression = Game.GameDll.World.GetRacingProgression();
                        progression.PayForCarRankUp(racingProgression.GetCarInfo(closingArgs.CarData.Id));

                        var parameters = new PopupCarUnlockData();
                        parameters.carData = closingArgs.CarData;
                        Root.PopupManager.ShowPopup(new PopupData(typeof(CarUnlockPopup), parameters));
                    }
                    else
                    {
                        Root.MenuStack.Push(typeof(CarCenterV2), new CarCenterArgs() { CarID = closingArgs.CarData.Id });
                    }
                }
            }
        }

        private static void ProductionComponent_OnNewToken(ProductionComponent sender, Token token)
        {
            if (token.Type == Token.EType.FIRST_TIME_CAR)
            {
                Root.MenuStack.PopAllAbove(typeof(HUD));
                Root?.PopupManager.ShowPopup(new PopupData(typeof(CarCollectFirstTimePopup), token));
            }
        }

        public static void OnRefreshHUD()
        {
            Root.MenuStack.PopAllAbove(typeof(HUD));
            Root.MenuStack.Pop();
            Root.MenuStack.Push(typeof(HUD));
        }

        public static void Inventory_OnWithdrawalPrompt(IResolver resolver_)
        {
            var inventoryMenu = Root?.MenuStack.Top as InventoryMenu;

            if (inventoryMenu == null && resolver_ is NormalResolver resolver)
            {
                if ((DisableHardCurrencyPrompt && resolver.GetMenuType() == EResolveMenu.MAX_EXCHANGE_RATE) ||
                    (Game.GameDll.World.GetPlayerProfile().HasSkipHCSpendConfirmation && resolver.GetMenuType() != EResolveMenu.RACE_REFUEL))
                {
                    if (resolver.Context.IsHardCurrency())
                        resolver.AgreeOnHardCurrency();
                    else
                        resolver.AgreeOnEverything();

                    resolver.Confirm();
                }
                else
                {
                    var insufPopup = new PopupData(typeof(InsufficientResourcesPopup), resolver) { layer = Root.LayerIAP };
                    insufPopup.IsOverlay = true;
                    Root?.PopupManager.ShowPopup(insufPopup);
                }
            }
            else if (inventoryMenu == null && (resolver_ as PersistentResolver) is PersistentResolver persResolver)
            {
                {
                    var insufPopup = new PopupData(typeof(InsufficientResourcesPopup), persResolver) { layer = Root.LayerIAP };
                    insufPopup.IsOverlay = true;
                    Root?.PopupManager.ShowPopup(insufPopup);
                }
            }
        }

        private static void OnClientError(object sender, GameError args)
        {
            var status = args as DataGameError;
            if (status != null && args is LockedFeatureGameError)
            { //Locked Feature
                if (status.Data.IsFloatingText)
                {
                    Root?.Stage?.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_game_error");
                    Root.FloatingText.SendFloatingText(status.Title);
                }
                else
                {
                    Root.PopupManager.ShowPopup(new PopupData(typeof(LockedFeaturePopup), status));
                }
            }
            else if (args is EventNotRunningError)
            {
                var data = new PromptData();
                data.title = "event.EVENT_NOT_RUNNING_TITLE".LocString();
                data.subtitle = "";
                data.desc = "event.EVENT_NOT_RUNNING_DESC".LocString();
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = Root.PromptManager.ClosePrompt
                });
                Root.PromptManager.ShowPrompt(data);
            }
            else if (args is MissingEventEnergyError)
            {
                MissingEventEnergyError missingEventEnergyError = args as MissingEventEnergyError;

                var data = new PromptData();
                data.title = "menu.NOT_ENOUGH_TOKEN".LocString(missingEventEnergyError.Token.Name);
                data.subtitle = "";
                data.desc = "menu.NEED_SHOP_YOU_ARE_MISSING".LocString(missingEventEnergyError.MissingAmount, "Menus/assets/png/" + missingEventEnergyError.Token.ProductionWheelIcon);
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.GO".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = OnCloseRedirectToFuelDepot
                });
                Root.PromptManager.ShowPrompt(data);
            }
            else if (args is NeedShopGameError)
            {
                var data = new PromptData();
                data.title = "menu.NOT_ENOUGH_CASH".LocString();
                data.subtitle = "";
                data.desc = "menu.NEED_SHOP_YOU_ARE_MISSING".LocString((args as NeedShopGameError).MissingAmount, "Menus/assets/png/" + (args as NeedShopGameError).Token.ProductionWheelIcon);
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.GO".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = OnCloseRedirectToShop
                });
                Root.PromptManager.ShowPrompt(data);

                ShopRedirectAmount = (args as NeedShopGameError).MissingAmount;
                ShopRedirectTokenId = (args as NeedShopGameError).Token.Id;
            }
            else if (args is SocialConnectionGameError)
            {
                var data = new PromptData();
                data.title = "menu.ERROR_CONNECTION_FAILED_TITLE".LocString();
                data.subtitle = "";
                data.desc = "menu.ERROR_SOCIAL_CONNECTION_FAILED_DESC".LocString();
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = Root.PromptManager.ClosePrompt
                });
                Root.PromptManager.ShowPrompt(data);
            }
            else if (args is UnknownError || args is UnknownAdError)
            {
                var data = new PromptData();
                data.title = "menu.UNEXPECTED_ERROR_TITLE".LocString();
                data.subtitle = "menu.UNEXPECTED_ERROR_SUBTITLE".LocString();
                data.desc = "menu.UNEXPECTED_ERROR_DESC".LocString();
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = Root.PromptManager.ClosePrompt
                });
                Root.PromptManager.ShowPrompt(data);
            }
            else if (args is InboxComponent.ResetProfileError)
            {
                InboxComponent.ResetProfileError resetError = args as InboxComponent.ResetProfileError;
                var data = new PromptData();
                data.onClose = resetError.ActionOnComplete;
                data.title = "menu.SOURCE_CUSTOMER_CARE".LocString();
                data.subtitle = "menu.SOURCE_CUSTOMER_CARE".LocString();
                if (String.IsNullOrEmpty(resetError.Message))
                {
                    switch (resetError.ResetType)
                    {
                        case GiftItemInstance.ESpecialGIft.Age:
                            data.desc = "menu.CC_RESET_AGE".LocString();
                            break;
                        case GiftItemInstance.ESpecialGIft.CurrencyReset:
                            data.desc = "menu.CC_RESET_CURRENCY".LocString();
                            break;
                        case GiftItemInstance.ESpecialGIft.ProfileReset:
                            data.desc = "menu.CC_RESET_PROFILE".LocString();
                            break;
                    }
                }
                else
                {
                    data.desc = resetError.Message;
                }
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green
                });
                Root.PromptManager.ShowPrompt(data);
            }
            else if (args is SimpleCompleteGameError)
            {
                SimpleCompleteGameError simpleCompleteGameError = args as SimpleCompleteGameError;
                var data = new PromptData();
                data.title = simpleCompleteGameError.Title;
                data.subtitle = simpleCompleteGameError.SubTitle;
                data.desc = simpleCompleteGameError.Message;
                data.promptType = PromptType.Alert;
                data.buttons.Add(new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = Root.PromptManager.ClosePrompt
                });
                Root.PromptManager.ShowPrompt(data);
            }
            else if (args is SimpleGameError)
            {
                Root.FloatingText.SendFloatingText(args.Message);
            }
        }

        private static void OnCloseRedirectToShop()
        {
            if (Root.PopupManager.CurrentPopup != null && Root.PopupManager.CurrentPopup is IAPPopup)
            {
                Root.PopupManager.CurrentPopup.Hide();
            }

            Root.MenuStack.PopAllAbove(typeof(HUD));
            Root.MenuStack.Push(typeof(StoreMenu), new StoreMenuArgs
            {
                MissingAmount = ShopRedirectAmount,
                MissingToken = ShopRedirectTokenId.ToToken(),
            });
        }

        private static void OnCloseRedirectToFuelDepot()
        {
            var building = Root.Stage.World.GetMap()?.GetBuildings(true).Where(b => b.BuildingID == "atomic_event_faceoff_shop").FirstOrDefault();

            if (building != null)
                MenuUtils.RedirectToBuilding(building.Data.MenuID, building, Root.Stage);
        }

        public static void OnPlayerLevelUp(int previousLevel, int newLevel)
        {
            Root?.MenuStack?.PopAllAbove(typeof(HUD));

            var parameters = new PopupLevelUpArgs();
            parameters.OldLevel = previousLevel;
            parameters.Level = newLevel;

            var buildings = Game.GameDll.World.GetPlayerProfile().GetJustUnlockedBuildings();

            for (int i = 0; i < buildings.Count; i++)
            {
                PlayerProfileComponent.BuildingInfo info = buildings[i];

                Building bldgData = info.ID.ToBuilding();

                if (bldgData.CarMake != null)
                {
                    parameters.CarMake = bldgData.CarMake;
                }
            }

            Root?.PopupManager.ShowPopup(new PopupData(typeof(PopupLevelUp), parameters) { closeOnBackButton = true });
        }

        public static string GetVisitingName(Credential? credentials, out int level)
        {
            string visitingName = null;
            level = 0;

            if (credentials != null)
            {
                var sm = Game.GameDll.World.GetSocial();
                GameSocialComponent component = sm.GetUserComponent<GameSocialComponent>(Credential.Me);
                var components = component?.Friends?.friends;
                var comp = components?.Where((f) => f.info.FedId == (string)credentials.Value)?.FirstOrDefault();
                if (comp?.info != null)
                {
                    visitingName = comp.info.DisplayName;
                    level = comp.info.Level;
                }
            }

            if (visitingName == null)
            {
                var profiles = Game.GameDll.World.Root.FindComponents<PlayerProfileComponent>();
                var comp = profiles.FirstOrDefault(p => credentials.HasValue && (string)p.FedId == (string)credentials.Value);

                if (comp != null)
                {
                    visitingName = comp.EmpireName ?? "menu.DEFAULT_EMPIRE_NAME".LocString();
                    level = comp.Level;
                }
            }

            return visitingName;
        }
    }
}
#endif
