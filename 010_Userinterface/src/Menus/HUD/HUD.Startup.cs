/*
 * Runs the HUD's startup and navigation once player profiles load. The first call refreshes the
 * shop, inbox and empire-name displays, then rebuilds the menu path for a race result the player
 * returned from. It also opens startup menus: What's New, login bonus, inbox and daily quest. Any
 * menu that cannot be pushed at once goes into _synchMenuQueue, and CheckMenuQueue pushes it
 * later, one per call, while IsGoingToLoad is false. The fade screen is raised in OnAddedToStage
 * and lowered at the end of startup. When a special event load is pending, the event callbacks
 * lower it instead.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Game;
using Game.Components;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Components.Utils;
using Game.Data;
using Game.Data.Misc;
using Game.Data.SemEvents;
using Game.Online;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Newtonsoft.Json.Linq;
using UserInterface.Bridges;
using UserInterface.Bridges.Layout;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Components.Menus;
using UserInterface.Components.Firebase;
using UserInterface.Drawing;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CareerMenu;
using UserInterface.Menus.DailyQuest;
using UserInterface.Menus.EmpireBrand;
using UserInterface.Menus.EmpireName;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.Inbox;
using UserInterface.Menus.Leaderboards;
using UserInterface.Menus.LoginBonus;
using UserInterface.Menus.Racing.TrialsMenu;
using UserInterface.Menus.Shop;
using UserInterface.Menus.WhatsNew;
using UserInterface.Popups;
using UserInterface.Popups.CarUnlock;
using UserInterface.Popups.CarUpgrade;
using UserInterface.Utilities;
using UserInterface.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserInterface.Menus.HUD {
    partial class HUD : TycoonHUDBase, IFastAccess {
        /// <summary>
        /// The first call runs the full startup sequence. Later calls only try to push one queued
        /// menu.
        /// </summary>
        private void OnProfilesLoaded() {
            // The laser pre-cache task is not awaited, so startup continues while it runs.
            MoreAsync.FireAndForgetTask(PopupLevelUp.PreCacheLasers());

            if (_hasCheckedLoadedMenuPush == true) {
                CheckMenuQueue();
            }
            else {
                //Shop bubble
                _hasCheckedLoadedMenuPush = true;
                // Calls the store-refresh handler directly with null sender and args so the shop
                // bubble reflects the current store at startup.
                OnStoreRefreshed(null, null);
                //inbox notif
                RefreshInboxNotif();
                //Check last end event step
                ShowEndOfEventStep();

                UpdateEmpireName();
                UpdateFriendHUD();

                // Unlike profile and tutorial, progression is read without a null check. It is
                // used later for car info lookups.
                PlayerProgressionComponent progression = GameDll.World.GetPlayerProgression();
                PlayerProfileComponent profile = GameDll.World?.GetPlayerProfile();
                SyncTutorialComponent tutorialComponent = GameDll.World?.GetTutorialProfile();

                // Both checks compare the nullable result to true, so a missing profile or
                // tutorial component skips What's New.
                if (profile?.ShouldShowNewVersionContent == true && tutorialComponent?.IsCompleted("TUT_CARCENTER_UNLOCK_1") == true) {
                    if (!string.IsNullOrEmpty(profile.newVersionSlideSet)) {
                        MenuStack.Push(typeof(WhatsNewMenu), profile.newVersionSlideSet);
                    }
                }

                RacingProgression racingProgression = RacingProgression.SafeLoader.Client;

                // Records whether a race result existed at startup. Login bonus, inbox and daily
                // quest use this flag so they do not push over the restored race menus.
                bool isLoadedMenu = racingProgression.HasARaceResult();

                if (racingProgression.HasARaceResult()) {
                    // Marks the result as claimed before the menus that show it are rebuilt.
                    racingProgression.__CurrentRacingConfig.raceState = RacingProgression.RacingConfig.RaceState.Claimed;
                    //Do event abort if current event payout occurred
                    String chapterId = racingProgression.__CurrentRacingConfig.chapterId;
                    // Finds the raced chapter by the id stored in the current racing config.
                    RaceChapter chapter = RaceChapters.TableWithGenerated.FirstOrDefault(rc => rc.Id == chapterId);
                    // Trials always pushes class selection, then campaign selection. This
                    // recreates the stack the player raced from.
                    if (chapter.Type == ChapterType.Trials) {
                        RacingProgression.MilestoneData.MilestoneState milestoneState = racingProgression.IsCompletitionRewardReadyToCLaim(chapter);

                        MenuStack.Push(typeof(TrialsClassSelection));

                        TrialsCarSelectionsMenuArg menuArg = new TrialsCarSelectionsMenuArg();

                        // Passing the chapter id only when the reward is Available lets the
                        // campaign menu offer the claim.
                        if (milestoneState == RacingProgression.MilestoneData.MilestoneState.Available)  {
                            menuArg.ClaimableChapterId = chapter.Id;
                        }

                        menuArg.CarClass = chapter.campaign.CarClassRef;

                        MenuStack.Push(typeof(TrialsCarCampaignSelection), menuArg);

                        // Only a Locked milestone goes one level deeper, to race selection. Any
                        // other state stops at campaign selection.
                        if (milestoneState == RacingProgression.MilestoneData.MilestoneState.Locked) {
                            TrialsRaceSelectionMenuArg raceArgs = new TrialsRaceSelectionMenuArg();
                            // Picks the player's car entry whose data id matches the campaign's
                            // car. The result is null if the player has no such car.
                            raceArgs.CarInfo = progression.CarInfos.Where(cp => cp.Data.Id == chapter.campaign.PlayerCarID).FirstOrDefault();
                            raceArgs.RaceCampaign = chapter.campaign;
                            MenuStack.Push(typeof(TrialsRaceSelection), raceArgs);
                        }
                    }
                    else if (chapter.Type == ChapterType.Series) {

                        RacingProgression.MilestoneData.MilestoneState milestoneState = racingProgression.IsCompletitionRewardReadyToCLaim(chapter);

                        RaceCareerMenuArgs r_args = new RaceCareerMenuArgs();
                        RaceCareerChapterMenuArg rCareer_args = new RaceCareerChapterMenuArg();

                        r_args.RaceCampaign = chapter.campaign;

                        // When the reward is Available, both argument sets are marked claimable
                        // and given the chapter. Otherwise only r_args.RaceChapter is set and
                        // rCareer_args stays at its defaults.
                        if (milestoneState == RacingProgression.MilestoneData.MilestoneState.Available) {
                            r_args.ChapterRewardClaimable = true;
                            r_args.Chapters.Add(chapter);

                            rCareer_args.HasCompleteRewards = true;
                            rCareer_args.Chapters.Add(chapter);
                            rCareer_args.RacingProgression = racingProgression;
                            rCareer_args.CurrentCampaign = chapter.campaign;
                        }
                        else {
                            r_args.RaceChapter = chapter;
                        }

                        // The debug flag selects the older career menu. It overwrites RaceChapter
                        // with the last unlocked chapter and race, whichever branch ran above.
                        if (Menus.Debug.Menus.Activate_old_Career) {
                            int chapterIndex = racingProgression.GetLastChapterIndexUnlocked(r_args.RaceCampaign);
                            r_args.RaceChapter = r_args.RaceCampaign.ChaptersList[chapterIndex];
                            r_args.RaceIndex = racingProgression.GetLastRaceIndexUnlocked(r_args.RaceCampaign.ChaptersList[chapterIndex].Id);
                            MenuStack.Push(typeof(RaceCareerMenu), r_args);
                        }
                        else {
                            MenuStack.Push(typeof(RaceCareerChapterMenu), rCareer_args);
                        }
                    }
                    else if (chapter.Type == ChapterType.SpecialEvent) {

                        // Saves the profile without waiting. IsGoingToLoad is set so the fade
                        // stays up and CheckMenuQueue pushes nothing until the event callbacks
                        // decide what to show.
                        MoreAsync.FireAndForgetTask(GameDll.World.GetPlayerProfile().TrySaveToPortalAsync(GameDll.World.LevelCancellationToken));
                        IsGoingToLoad = true;
                        // Runs once the event manager is loaded. Every path except the one that
                        // pushes EventMenu clears IsGoingToLoad. The fade is hidden on both the
                        // racing-event and non-racing-event paths.
                        EventManagerComponent.SafeLoader.OnClientLoad(evMgr => {
                            chapter.ResetRandEventList();
                            if (_currentEvent is RacingEventComponent racingEvent) {
                                PlayerProgressionComponent.SafeLoader.OnClientLoad(pp => {
                                    GameDll.World.GetGlobalComponent<HUDCommandComponent>().HideFadeScreen(500);

                                    // Scores are only applied when the running event's chapter is
                                    // the one just raced.
                                    if (chapterId == racingEvent.Event.Chapter.Id) {
                                        var r_conf = racingProgression.__CurrentRacingConfig;
                                        var evData = racingEvent.EventData;

                                        int raceIndex = r_conf.raceIndex;
                                        
                                        // The time gap is divided by 1000. It is negative when the
                                        // player beat the target time.
                                        float raceDelay = r_conf == null ? 0 : (r_conf.raceTime - r_conf.targetTime) / 1000;

                                        // Uses the per-second bonus for this race index, or 0 if
                                        // the list is missing or too short.
                                        float raceScoreReward = evData.BonusScoresPerSec?.Count > raceIndex ? evData.BonusScoresPerSec[raceIndex] : 0;
                                        // Uses the per-race cap if present, else the last cap in
                                        // the list, else the race's base score when no caps exist.
                                        int maxScoreReward = evData.MaxScore?.Count > raceIndex ? evData.MaxScore[raceIndex] : (evData.MaxScore?.Count > 0 ? evData.MaxScore.Last() : evData.BaseScores[raceIndex]);
                                        // Example: base 1000, finished 3 s under target, bonus 50
                                        // per second, cap 1200 gives 1000 + 3·50 = 1150. A slower
                                        // finish adds nothing, because Max(0, −delay) is 0. A
                                        // position of −1 scores 0.
                                        int totalScore = (r_conf == null || r_conf.position == -1) ? 0 : GameMath.Clamp((int)(evData.BaseScores[raceIndex] + GameMath.Max(0, -raceDelay) * raceScoreReward), 0, maxScoreReward);

                                        // Looks for the face-off building among the event manager
                                        // object's active components.
                                        BuildingComponent eventBuilding = evMgr.GameObject.AllActiveComponents.OfType<BuildingComponent>().FirstOrDefault(b => b.BuildingID == "menu_event_faceoff_main");
                                        // The camera focus and EventMenu happen only if the
                                        // building and camera exist and the event has not ended.
                                        // Otherwise loading is marked finished.
                                        if (eventBuilding != null && _camera != null && racingEvent.Data.EndDate > ServerTime.Now) {
                                            _camera.SelectInteractable(eventBuilding, false);
                                            MenuStack.Push(typeof(EventMenu.EventMenu), new EventMenu.EventMenuArgs() { Score = totalScore });
                                        }
                                        else {
                                            IsGoingToLoad = false;
                                        }
                                    }
                                    else {
                                        IsGoingToLoad = false;
                                    }
                                });
                            }
                            else {
                                IsGoingToLoad = false;
                                GameDll.World.GetGlobalComponent<HUDCommandComponent>().HideFadeScreen(500);
                            }
                        });
                    }

                    // A stored upgrade id opens the rank-up popup. The id is then cleared so this
                    // config does not offer the same upgrade again.
                    if (!string.IsNullOrEmpty(racingProgression.__CurrentRacingConfig.newCarUpgradeAvailable)) {
                        PlayerProgressionComponent.ICarInfo info = progression.GetCarInfo(racingProgression.__CurrentRacingConfig.newCarUpgradeAvailable);
                        CarUpArgs args = new CarUpArgs() {
                            CarInfo = info,
                            Mode = CarRankOrTierUpPopup.CarUpMode.Rank,
                            MenuInteractions = Interactions,
                            IsRedirect = true
                        };
                        Root.PopupManager.ShowPopup(new PopupData(typeof(CarRankOrTierUpPopup), args));
                        // OnClosePopupRankUp removes itself once the rank-up popup closes.
                        Root.PopupManager.CurrentPopupClose += OnClosePopupRankUp;

                        racingProgression.__CurrentRacingConfig.newCarUpgradeAvailable = "";
                    }
                }

                GameRewardCalendarComponent calendarComp = profile?.GetComponent<GameRewardCalendarComponent>();
                // A missing calendar gives null, which is not false, so the block is skipped.
                // SetInitCheck(true) marks the calendar so it is not initialized again.
                if (calendarComp?.IsInit() == false) {
                    calendarComp.SetInitCheck(true);
                    calendarComp.CheckLogin(ServerTime.Now);
                    if (calendarComp.HasCalendarUnlock) {
                        // Pushes directly only when no race menus were restored and the HUD is on
                        // top. Otherwise the login bonus waits in the queue.
                        if (isLoadedMenu == false && MenuStack.Top is HUD) {
                            MenuStack.Push(typeof(LoginBonusMenu));
                        }
                        else {
                            _synchMenuQueue.Enqueue(new Tuple<Type, object>(typeof(LoginBonusMenu), null));
                        }
                    }
                }

                InboxComponent inboxProfile = Stage.World.GetInboxProfile();
                if (inboxProfile != null) {
                    if (inboxProfile.ShowOnStartup) {
                        // Follows the same rule as the login bonus. The startup message id travels
                        // with the queued inbox entry.
                        if (isLoadedMenu == false && MenuStack.Top is HUD) {
                            MenuStack.Push(typeof(InboxMenu), inboxProfile.ShowOnStartupMessageID);
                        }
                        else {
                            _synchMenuQueue.Enqueue(new Tuple<Type, object>(typeof(InboxMenu), inboxProfile.ShowOnStartupMessageID));
                        }
                    }
                }

                //Show daily quest menu
                GreaseSettingsComponent settings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();

                // Unlike the login bonus and inbox, the daily quest is neither pushed nor queued
                // when a race result was restored.
                if (settings != null && settings.SavedSettings.DailyQuestShow && IsDailyQuestUnlock() == true) {
                    if (isLoadedMenu == false && MenuStack.Top is HUD) {
                        // The button stays non-interactable while the daily quest menu opened from
                        // here is showing.
                        _dailyQuestButton.interactable = false;
                        MenuStack.Push(typeof(DailyQuestMenu));
                    }
                    else if (isLoadedMenu == false) {
                        _synchMenuQueue.Enqueue(new Tuple<Type, object>(typeof(DailyQuestMenu), null));
                    }
                }
                // Initializes the dynamic link handler before subscribing to its link event.
                _dynamicLinksHandler.Init();
                _dynamicLinksHandler.HandleDynamicLink += OnDynamicLinkHandle;

                // Subscribes to gameplay interactions only in this first-run branch.
                InteractableComponent.OnInteraction += OnGameplayInteraction;

                // When the special event path set IsGoingToLoad, its callbacks hide the fade
                // instead.
                if (IsGoingToLoad == false) {
                    GameDll.World.GetGlobalComponent<HUDCommandComponent>().HideFadeScreen(500);
                }
            }
        }

        /// <summary>
        /// Pushes the linked menu if the HUD is on top, otherwise queues it with a null argument.
        /// Any popup in the link is shown either way.
        /// </summary>
        private void OnDynamicLinkHandle(DynamicLinkContent content) {
            if(content.menuDirection != null) {
                if(MenuStack.Top is HUD) {
                    MenuStack.Push(content.menuDirection);
                }
                else {
                    _synchMenuQueue.Enqueue(new Tuple<Type, object>(content.menuDirection, null));
                }
            }
            if(content.popupData != null) {
                Root.PopupManager.ShowPopup(content.popupData);
            }
        }

        /// <summary>
        /// Shows the count of unread messages on the inbox badge. Without an inbox component the
        /// badge is hidden.
        /// </summary>
        void RefreshInboxNotif() {
            InboxComponent inboxProfile = GameDll.World.GetInboxProfile();
            if (inboxProfile != null) {
                int nbMessages = inboxProfile.Messages.Where(m => m.IsRead == false).Count();
                _notificationInbox.SetValue(nbMessages);
            }
            else {
                _notificationInbox.Visible = false;
            }
        }

        /// <summary>
        /// Unsubscribes only when the closed popup is the rank-up popup, so other popups closing
        /// first leave the handler attached.
        /// </summary>
        void OnClosePopupRankUp(PopupEventArgs e) {
            if (e.type == typeof(CarRankOrTierUpPopup)) {
                Root.PopupManager.CurrentPopupClose -= OnClosePopupRankUp;

                CarUpClosingArgs cdata = e.data as CarUpClosingArgs;
                if (cdata != null) {
                    // A plain dismissal ends here with no follow-up.
                    if (cdata.WasClose)
                        return;

                    // An unlock pays for the rank-up and shows the unlock popup. Any other choice
                    // opens the car center on that car.
                    if (cdata.IsUnlock) {
                        PlayerProgressionComponent pp = GameDll.World.GetPlayerProgression();
                        RacingProgression racingProgression = GameDll.World.GetRacingProgression();

                        pp.PayForCarRankUp(racingProgression.GetCarInfo(cdata.CarData.Id));

                        PopupCarUnlockData popData = new PopupCarUnlockData() {
                            carData = cdata.CarData,
                            Interactions = Interactions
                        };
                        Root.PopupManager.ShowPopup(new PopupData(typeof(CarUnlockPopup), popData));
                    }
                    else {
                        CarCenterArgs args = new CarCenterArgs();
                        args.CarID = cdata.CarData.Id;
                        MenuStack.Push(typeof(CarCenterV2), args);
                    }
                }
            }
        }

        /// <summary>
        /// Re-runs the end-of-event check when an event reports its reward is ready, as long as the
        /// menu stack exists.
        /// </summary>
        void OnEventRewardReady(EventComponent ev) {
            if(MenuStack != null && ev != null) {
                ShowEndOfEventStep();
            }
        }

        /// <summary>
        /// Ignored while visiting, because the header then shows the visited empire.
        /// </summary>
        void OnEmpireNameChanged(string empireName) {
            if (visitPlayer == false) {
                UpdateEmpireName();
            }
        }

        /// <summary>
        /// Takes name and level from one of three sources. An AI visit uses the localized NPC name
        /// and level 99. A visited player uses the matcher values, defaulting to an empty name and
        /// level 1. Otherwise the local player's profile is used.
        /// </summary>
        void UpdateEmpireName() {
            string EmpireName = null;
            int PlayerLevel = 1;
            if (ClientComponent.VisitAI) {
                EmpireName = "menu.NPC_EMPIRE_NAME".LocString();
                PlayerLevel = 99;
            }
            else if (ClientComponent.VisitedPlayer) {
                EmpireName = ClientComponent.CurrentMatchers?.SafeGetString("EmpireName", string.Empty) ?? string.Empty;
                PlayerLevel = ClientComponent.CurrentMatchers?.SafeGetInt("PlayerLevel", 1) ?? 1;
            }
            else {
                PlayerProfileComponent playerProfile = Stage.World.GetPlayerProfile(ClientComponent.CurrentPlayerFedId.Value);
                if (playerProfile != null) {
                    EmpireName = playerProfile.EmpireName;
                    PlayerLevel = playerProfile.Level;
                }
            }

            // An empty name from any source falls back to the localized default name.
            if (string.IsNullOrEmpty(EmpireName)) {
                EmpireName = "menu.DEFAULT_EMPIRE_NAME".LocString();
            }

            LocalizationComponent localizationComponent = Stage.World.GetGlobalComponent<LocalizationComponent>();

            // The font-adjusted name goes into the HTML label. The 3D name below gets the plain
            // text.
            string empireNameWithFont = localizationComponent.ApplyIdealFont(EmpireName);

            _friendLevel.Text = PlayerLevel.ToString();
            _friendName.HtmlText = empireNameWithFont;

            //Change page2
            IEnumerable<TycoonNameComponent> components = GameExt.FindComponents<TycoonNameComponent>(Stage.World.Root, GameExt.FindDirection.Down);
            // Each name component with a material rebinds _empireName. With several components,
            // the last one processed is left bound.
            foreach (TycoonNameComponent component in components.Where(p => p.TycoonNameMaterial?.Material != null)) {
                _empireName.SetMaterial(component.TycoonNameMaterial.Material);
                _empireName.Text = EmpireName;
            }

            // Refreshes the first logo mesh that uses a 3D composite and, separately, the first
            // one that does not.
            IEnumerable<TycoonBrandLogoMesh> meshes = GameExt.FindComponents<TycoonBrandLogoMesh>(Stage.World.Root, GameExt.FindDirection.Down).Where(c => c.Use3dComposite == true);
            meshes.FirstOrDefault()?.ApplylogoChanged(true);

            meshes = GameExt.FindComponents<TycoonBrandLogoMesh>(Stage.World.Root, GameExt.FindDirection.Down).Where(c => c.Use3dComposite == false);
            meshes.FirstOrDefault()?.ApplylogoChanged(true);
        }

        /// <summary>
        /// Binds the name label to a newly added mesh's material. The label may be null here.
        /// </summary>
        void OnNamedMeshAdded(TycoonNameComponent comp) {
            if (comp.TycoonNameMaterial != null) {
                _empireName?.SetMaterial(comp.TycoonNameMaterial.Material);
            }
        }

        /// <summary>
        /// Unbinds the removed mesh's material from the name label.
        /// </summary>
        void OnNamedMeshRemoved(TycoonNameComponent comp) {
            if (comp.TycoonNameMaterial != null) {
                _empireName?.UnbindMaterial(comp.TycoonNameMaterial.Material);
            }
        }

        /// <summary>
        /// Uses the profile avatar unless it is empty or "none". Otherwise it shows the AI token
        /// with level 99 when visiting the AI, or the generic friend image.
        /// </summary>
        void UpdateFriendHUD() {
            PlayerProfileComponent playerProfile = Stage.World.GetPlayerProfile(ClientComponent.CurrentPlayerFedId.Value);
            if (!String.IsNullOrEmpty(playerProfile?.Avatar) && playerProfile?.Avatar != "none") {
                _friendAvatar.Img = playerProfile?.Avatar;
            }
            else {
                if (ClientComponent.VisitAI) {
                    _friendAvatar.Img = "Menus/assets/png/" + UserInterface.Assets.tutorial.profiletoken_henry;
                    _friendLevel.Text = "99";
                }
                else {
                    _friendAvatar.Img = "Menus/assets/png/" + (UserInterface.Assets.friends.img_friend_generic);
                }
            }
            _friendAvatar?.Center();
        }

        void OnOpenShopMenu(object sender, TouchEventArgs e) {
            this.MenuStack.Push(typeof(ShopMenu));
        }

        /// <summary>
        /// Toggles the event menu: pops it if it is on top, otherwise pushes it.
        /// </summary>
        void OnOpenEventMenu(object sender, TouchEventArgs e) {
            if (MenuStack.Top is EventMenu.EventMenu) {
                MenuStack.Pop();
            }
            else {
                MenuStack.Push(typeof(EventMenu.EventMenu));
            }
        }

        void OnOpenNameYourEmpireMenu(object sender, TouchEventArgs e) {
            this.Root?.MenuStack.Push(typeof(NameYourEmpireMenu));
        }

        void OnOpenCreateEmpireLogoMenu(object sender, TouchEventArgs e) {
            this.Root?.MenuStack.Push(typeof(CreateEmpireLogoMenu));
        }

        /// <summary>
        /// Does nothing without a current event. Pending rewards make the competition menu refresh
        /// its aggregate data when shown.
        /// </summary>
        void OnOpenCompetitonMenu(object sender, TouchEventArgs args) {
            if (_currentEvent != null) {
                bool refreshAggregateOnShow = _currentEvent.RewardsPending;
                CompetitionMenuParams compArgs = new CompetitionMenuParams();
                compArgs.currentEvent = _currentEvent;
                compArgs.forceRefresh = refreshAggregateOnShow;

                this.Root?.MenuStack.Push(typeof(CompetitionMenu), compArgs);
            }
        }

        /// <summary>
        /// Before the first startup run, raises the fade at once and keeps it for the next level.
        /// OnProfilesLoaded later hides it.
        /// </summary>
        protected override void OnAddedToStage(object sender, EventArgs e) {
            base.OnAddedToStage(sender, e);

            if (_hasCheckedLoadedMenuPush == false) {
                HUDCommandComponent hudComp = GameDll.World.GetGlobalComponent<HUDCommandComponent>();
                hudComp?.ShowFadeScreen(0);
                hudComp?.ShowFadeScreenOnNextLevel(true);
            }
        }

        /// <summary>
        /// Each time the HUD regains focus, it refreshes XP and social badges, reports itself
        /// shown, then pushes the next queued menu.
        /// </summary>
        protected override void OnFocusIn(object sender, EventArgs e) {
            base.OnFocusIn(sender, e);

            if (this.ForceHide == true)
                this.Visible = false;

            _xpButton.refreshData(_playerBridgeInstance.GetPlayerInfos());

            UpdateSocialNotifications();

            Interactions.StateChanged(MenusTypes.HUD, MenuInteractions.MenuStates.Shown);

            CheckMenuQueue();
        }

        /// <summary>
        /// Pushes at most one menu per call. The rest wait until the HUD regains focus, which calls
        /// this again.
        /// </summary>
        void CheckMenuQueue() {
            if (IsGoingToLoad == false) {
                if(_synchMenuQueue.Count != 0) {
                    var m = _synchMenuQueue.Dequeue();
                    if(m.Item1 == typeof(DailyQuestMenu)) {
                        _dailyQuestButton.interactable = false;
                    }
                    MenuStack.Push(m.Item1, m.Item2);
                }
            }
        }

        /// <summary>
        /// A bubble is updated as visible unless the layout is being edited or it is a non-tutorial
        /// bubble while visiting. When any tutorial bubble exists, only tutorial bubbles show.
        /// </summary>
        void UpdateBubbles(object sender, EventArgs e) {
            bool hasTutorialBubble = _bubbles.FirstOrDefault(b => b.isTutorial) != null;
            LayoutBridge layoutBridge = Root?.GetBridge<LayoutBridge>();
            // The index advances only when no bubble was removed, because RemoveAt shifts the next
            // bubble into slot i.
            for (int i = 0; i < _bubbles.Count; ) {
                // Bubbles whose anchor is gone or detached are removed from the background layer
                // and the list.
                if(_bubbles[i].anchor == null || _bubbles[i].anchor.Parent == null) {
                    Root.LayerBackground.RemoveChild(_bubbles[i]);
                    _bubbles.RemoveAt(i);
                }
                else if(_bubbles[i].anchor.Enabled == true && _bubbles[i].anchor.Active == true) {
                    _bubbles[i].Update((layoutBridge.IsEditing() || (visitPlayer == true && _bubbles[i].isTutorial == false)) == false && (hasTutorialBubble == false || _bubbles[i].isTutorial == true));
                    ++i;
                }
                else {
                    ++i;
                }
            }
        }
    }
}
