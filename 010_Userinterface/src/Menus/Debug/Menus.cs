/*
 * Static debug entry points, most tagged with a Debug attribute and a category, that open menus
 * and popups or push test data onto the UI root. Most actions go through Root, which finds the
 * stage root again on each call; with the null-conditional calls a missing root skips the action,
 * while a few methods look up the root through level components and cast it to RootAction. Cars
 * and UI_ACTORS build name-to-value dictionaries whose names match the DebugMethodParam tags on
 * ShowCarAssembly and ShowUIActor. The refund region keeps a penalty value, and setting it
 * recomputes updateLimit.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Newtonsoft.Json.Linq;
using UserInterface.Utilities;

namespace UserInterface.Menus.Debug {
    public static class Menus {
        /// <summary>
        /// Looks up the SWFComponent among the world's global components, so nothing is cached
        /// between calls.
        /// </summary>
        private static Managers.RootManager Root => (Game.GameDll.World.GetGlobalComponent<SWFComponent>()?.Stage).GetRoot();

        [Debug("Menus")]
        public static void ShowFriends() {
            Root?.MenuStack.Push(typeof(Social.FriendsMenu));
        }
        [Debug("Menus")]
        public static void ShowClans() {
            // Pops the current top menu first, so the clans menu replaces it instead of stacking
            // on it; ShowLoginMenu follows the same pattern.
            Root?.MenuStack.Pop();
            Root?.MenuStack.Push(typeof(Social.ClansMenu));
        }
       
        
        [Debug("Menus")]
        public static void ShowNameYourEmpire() {
            Root?.MenuStack.Push(typeof(EmpireName.NameYourEmpireMenu));
        }
        
        [Debug("Menus")]
        public static void ShowCarUnlocked() {
            // Builds the unlock popup for one fixed car id, converted to car data through the
            // ToCar extension.
            var args = new Popups.CarUnlock.PopupCarUnlockData {
                carData = Game.Data.Cars.Extensions.CarExtensions.ToCar("VW_JETTA")
            };
            Root.PopupManager.ShowPopup(new Popups.PopupData(typeof(Popups.CarUnlock.CarUnlockPopup), args));
        }
        
        [Debug("Menus")]
        public static void ShowMakeUnlocked() {
            // The popup data is just the make id string.
            Root.PopupManager.ShowPopup(new Popups.PopupData(typeof(Popups.MakeUnlockPopup), "ford"));
        }
        
        [Debug("Menus")]
        public static void ShowVideoPopup() 
        { 
            Root.PopupManager.ShowPopup(new Popups.PopupData(typeof(Popups.VideoPopup), "intro_storyboard.webm"));
        }

        [Debug("Menus")]
        public static void ShowCarAssembly([DebugMethodParam("Cars")]Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo car) {
            // MakeId comes from the selected car's make, so the detail menu gets both the make and
            // the car's progression info.
            var args = new CarCenter.ResearchProjectDetailArgs {
                MakeId = car.Data.CarMake.Id,
                CarInfo = car
            };
            Root?.MenuStack.Push(typeof(CarCenter.ResearchProjectDetail), args);
        }

        
        
        /// <summary>
        /// Maps each car's localized short name to its car info, rebuilt on every read. Returns an
        /// empty dictionary when there is no player progression.
        /// </summary>
        private static Dictionary<string, object> Cars {
            get {
            
                var cars = new Dictionary<string, object>();
                var playerProgression = Game.Utils.Extensions.GameExt.GetPlayerProgression(Ixtarex.Engine.GameApplication.Instance.World);
                if (playerProgression != null)
                {
                    string defaultVal = "Mitsubishi_Lancer_Evolution";
                    // The default car is added first, so if another car has the same localized
                    // name, the default keeps that key.
                    var defaultKvp = playerProgression.CarInfos.Where(ci => ci.Data.Id == defaultVal).FirstOrDefault();
                    if (defaultKvp != null) {
                        cars.Add(Game.Utils.LocStringExtensions.LocString(defaultKvp.Data.ShortName), defaultKvp);
                    }

                    foreach (var ci in playerProgression.CarInfos.Where(ci => ci.Data.Id != defaultVal)) {
                        // Skips any car whose localized name is already a key, because
                        // Dictionary.Add throws on a duplicate key.
                        if (!cars.Keys.Contains(Game.Utils.LocStringExtensions.LocString(ci.Data.ShortName))) {
                            cars.Add(Game.Utils.LocStringExtensions.LocString(ci.Data.ShortName), ci);
                        }
                    }
                }

                return cars;
            }
        }
        
        [Debug("Menus")] public static void ShowLoginMenu() {
            Root?.MenuStack.Pop();
            Root?.MenuStack.Push(typeof(LoginBonus.LoginBonusMenu));
        }
        
        [Debug("Menus")] public static void ShowEventMenu() {
            // Takes the first SWFComponent from the level components rather than the global ones.
            // The event menu goes onto the HUD menu's own stack, and nothing happens if no HUD
            // menu is found.
            var root = Ixtarex.Engine.GameApplication.Instance.World.LevelComponents.GetComponents<Ixtarex.Engine.SWFComponent>().FirstOrDefault().Stage.GetRoot();
            Ixtarex.Engine.UI.Controls.Menu hudMenu =  root?.MenuStack?.GetMenuByType(typeof(HUD.HUD));
            hudMenu?.MenuStack.Push(typeof(EventMenu.EventMenu));
        }

        [Debug("Menus")]
        public static void ShowEventEndRacePopup() {
            // Test arguments: the flag set to true, practice race mode and a default-constructed
            // RaceConfig.
            var raceEndPopupArgs = new Popups.RaceEndPopup.RaceEndPopupArgs(true, Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.PracticeRace, new Game.Components.Gameplay.MiniGames.Events.RaceConfig());
            Root?.PopupManager.ShowPopup(new Popups.PopupData(typeof(EventMenu.EventEndRacePopup), raceEndPopupArgs));
        }
        
        [Debug("Menus")]
        public static void ShowStoreMenu() {
            Root?.MenuStack.Push(typeof(Store.StoreMenu));
        }
        
        [Debug("Racing")]
        public static void Rc_ShowDebugRacingMenu() {
            Root?.MenuStack.Push(typeof(Racing.TestRacingMenu));
        }

        [Debug("Menus")]
        public static void ShowNewCareerMenu() {
            // The pop goes through Root, but the push goes through the level-component root cast
            // to RootAction; if that cast yields null, the pop still takes effect.
            Root?.MenuStack.Pop();
            ((Game.GameDll.World.LevelComponents.GetComponent<SWFComponent>()?.Stage).GetRoot() as RootAction)?.MenuStack.Push(
                typeof(UserInterface.Menus.CareerMenu.RaceCareerChapterMenu));
        }
        
        [Debug("Menus")]
        public static void ShowcaseAllBlueprints() {
            // Queues one reward popup per blueprint token in the token table, each recipe with an
            // amount of 3.
            var blueprintsTokens = Game.Data.Tokens.Table.Where(t => t.Type == Game.Data.Token.EType.Blueprint).ToList();
            for (int i = 0; i < blueprintsTokens.Count; i++) {
                var recipe = new Game.Data.RecipeToken(new Game.Data.Cells.TokenCell(blueprintsTokens[i].Id), 3);
                var args = new Popups.BluePrintRewardPopupArgs() { item = recipe };
                Root?.PopupManager.ShowPopup(new Popups.PopupData(typeof(Popups.BluePrintRewardPopup), args));
            }
        }
        
        [Debug("Menus")]
        public static void ShowBlueprintRewardPopup() {
            // Shows a popup for only the first blueprint token found.
            var blueprintsToken = Game.Data.Tokens.Table.Where(t => t.Type == Game.Data.Token.EType.Blueprint).FirstOrDefault();
            var recipe = new Game.Data.RecipeToken(new Game.Data.Cells.TokenCell(blueprintsToken.Id), 3);
            var args = new Popups.BluePrintRewardPopupArgs() { item = recipe };
            Root?.PopupManager.ShowPopup(new Popups.PopupData(typeof(Popups.BluePrintRewardPopup), args));
        }
        
        [Debug("Menus")]
        public static void ShowUIActor([DebugMethodParam("UI_ACTORS")] string ui_actor) {
            // The dialog is built with null data; its text comes from the title and desc fields,
            // and the chosen actor string goes to char3d.
            Root.PopupManager.ShowPopup(new Popups.PopupData(typeof(Popups.DialogPopup), null) {
                title = "TestTitle",
                desc = "Test Description",
                HasTemplate = true,
                char3d = ui_actor
            });
        }
        
        /// <summary>
        /// Eight fixed display names, each mapped to that character's .tx path under
        /// 3d/Animations/ui_actors.
        /// </summary>
        private static Dictionary<string, object> UI_ACTORS {
            get {
                Dictionary<string, object> results = new Dictionary<string, object>();

                results.Add("Eli", "3d/Animations/ui_actors/Eli/ui_character_eli.tx");
                results.Add("Gwen", "3d/Animations/ui_actors/Gwen/ui_character_gwen.tx");
                results.Add("Henry", "3d/Animations/ui_actors/Henry/ui_character_henry.tx");
                results.Add("Mehdi", "3d/Animations/ui_actors/Mehdi/ui_character_mehdi.tx");
                results.Add("Nikki", "3d/Animations/ui_actors/Nikki/ui_character_nikki.tx");
                results.Add("Pauline", "3d/Animations/ui_actors/Pauline/ui_character_pauline.tx");
                results.Add("Soichiro", "3d/Animations/ui_actors/Soichiro/ui_character_soichiro.tx");
                results.Add("Zoe", "3d/Animations/ui_actors/Zoe/ui_character_zoe.tx");

                return results;
            }
        }

        [Debug("Menus")]
        public static void VideoPlayer() {
            Root?.MenuStack.Push(typeof(VideoPlayer));
        }

        [Debug("Tutorial")]
        public static void ShowTutorialVDO() {
            var t_args = new Popups.PopupVideoArgs();
            // Picks the mouse tutorial video when the saved settings enable mouse/keyboard
            // control, otherwise the standard race video.
            t_args.videoFile = (Ixtarex.Engine.GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>().SavedSettings.UseMouseKeyboardControl ? "tutorials/Race_MOUSE.webm" : "tutorials/Race.webm");
            t_args._videoAspectRatio = 1.6f;

            Popups.PopupData data = new Popups.PopupData(typeof(Popups.TutorialVideoPopup), t_args);
            data.title = "test";
            Root.PopupManager.ShowPopup(data);
        }

        #region Refund Popup

        /// <summary>
        /// Matches the value the setter derives from the default penalty of 30: 15 + (30 - 30) * 15
        /// = 15.
        /// </summary>
        private static int updateLimit = 15;
        
        [Debug("Menus")]
        public static bool Activate_old_Career { get; set; } = false;

        [Debug("Menus")]
        [DebugRange(0, 100, 50, 1)]
        public static float RefundPopupPenalty {
            get => _refundPopupPenalty;
            set {
                _refundPopupPenalty = value;
                // The penalty is truncated to an int first. Worked values: 0 gives 15 + 30*15 =
                // 465, 30 gives 15, and 50 gives 15 + (-20)*15 = -285.
                updateLimit = (15 + (30 - (int)_refundPopupPenalty) * 15);
            }
        }
        
        static float _refundPopupPenalty = 30f;
        
        /// <summary>
        /// Without the attribute this is not a debug entry itself; the penalty defaults to 0, and
        /// ShowRefundPopupPenalty passes the stored value.
        /// </summary>
        public static void ShowRefundPopup(int penalty = 0) {
            var cheatItems = new List<Game.Components.CRM.BundleItem>();
            // The refund list holds a single blueprint token item.
            cheatItems.Add(new Game.Components.CRM.BundleItem(Game.Data.Token.BlueprintToken, -3, -1, true));
            var refundParams = new Store.ItemRefund.RefundPopupParams();
            refundParams.Items = cheatItems;
            refundParams.Penalty = penalty;
            Root?.PopupManager.ShowPopup(new Popups.PopupData(typeof(Store.RefundPopup), refundParams));
        }
        
        [Debug("Menus")]
        public static void ShowRefundPopupPenalty() {
            // Truncates the float toward zero, so a penalty of 42.9 is sent as 42.
            ShowRefundPopup((int)_refundPopupPenalty);
        }
        #endregion

        #region Rate Game Popup

        [Debug("Menus")]
        public static void ShowRatePopup(){
            // No popup data; HasTemplate is set after construction, before the popup is shown.
            Popups.PopupData data = new Popups.PopupData(typeof(Popups.RateGamePopup.RateGamePopup), null);
            data.HasTemplate = true;
            Root?.PopupManager.ShowPopup(data);
        }
        #endregion
        
        #region Special Events League Rewards Popup

        [Debug("Menus")]
        public static void ShowCollectLeagueRewardsMenu() {
            // The callback gets the event manager; the menu opens only when an event is active,
            // with that event passed as its data.
            Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.OnClientLoad(evMgr =>
            {
                if (evMgr.ActiveEvent != null)
                {
                    Root?.MenuStack.Push(typeof(UserInterface.Menus.SpecialEvents.CollectLeagueRewardsMenu), evMgr.ActiveEvent);
                }
            }, null);
        }
        #endregion
        
        #region Age Gate Menu
        
        [Debug("Menus")]
        public static void ShowAgeGateMenu() {
            ((Game.GameDll.World.LevelComponents.GetComponent<SWFComponent>()?.Stage).GetRoot() as RootAction)?.MenuStack.Push(
                typeof(UserInterface.Menus.Legal.AgeGateMenu));
        }
        #endregion
        
        #region CloseMenus
        /// <summary>
        /// Removes every menu stacked above the HUD and leaves the HUD and anything below it.
        /// </summary>
        [Debug("Menus")]
        public static void CloseMenus() {
            ((Game.GameDll.World.LevelComponents.GetComponent<SWFComponent>()?.Stage).GetRoot() as RootAction)?.MenuStack.PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
            
        }
        #endregion
        #region EditMode Rotation
        [Debug("Menus")]
        public static bool Activate_EditMode_Rotation { get; set; } = false;
        #endregion
        
    }
}
