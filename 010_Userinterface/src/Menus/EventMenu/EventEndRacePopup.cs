/*
 * Shows the results popup at the end of a racing event race, collects the race reward, and sets up
 * an optional toolbox-opening animation that follows it. Show builds the results UI and the hidden
 * toolbox manager, then collects the reward; SetUpgradeToolsRewards runs when the reward-collected
 * event fires and stores the toolbox tokens and count that OnClosePopup later uses. Closing the
 * results either hides everything at once or starts the toolbox animation, whose completion calls
 * Hide. For special-event races, an analytics event describing the run, reward and balances is
 * also recorded.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine.UI.Flash.Display;
using EngineOnline;
using Ixtarex.VSS;
using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics.MenuRoom;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils.TokenTables;
using Game.Utils;
using UserInterface.Config;
using System.Linq;
using Game.Data.SemEvents;
using Ixtarex.Engine;
using Game.Utils.Extensions;
using UserInterface.Popups;
using UserInterface.Popups.RaceEndPopup;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Ixtarex;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Popup that owns the results panel and the toolbox opening that follows it;
    /// RemoveBaseEventListeners undoes the subscriptions made in Show.
    /// </summary>
    [FastAccess]    
    public class EventEndRacePopup : PopupBase, IFastAccess
    {
        private enum ToolboxClip
        {
            Appear,
            Idle,
            Open
        }

        /// <summary>
        /// Invoked as the last step of Hide, after the toolbox room and chapter state are reset.
        /// </summary>
        public Action OnQuit;

        /// <summary>
        /// Number of toolboxes to open after the results close; zero makes OnClosePopup call Hide
        /// directly instead of starting the animation.
        /// </summary>
        private int _toolboxCount = 0;
        private RaceChapter _chapter;
        private RacingProgression _racingProgression;
        private MenuRoomComponent _raceEndRoom;
        private RacingEventComponent _currentEvent;
        private EventEndRacePopupUI _popup;
        private ToolboxOpeningManager _toolboxOpening;
        private AnimationBinderComponent _cameraAnimationBinder;
        private AnimatedLoaderComponent _toolboxAnimatedLoader;
        private EmbeddedAnimatorComponent _toolboxVfxAnimation;

        private RaceEndPopupArgs _data;
        /// <summary>
        /// Reward tokens without the score and blueprint-dust tokens, passed to the toolbox
        /// animation.
        /// </summary>
        private List<ITokenTableEntry> _toolboxTokens;
        /// <summary>
        /// Taken in Show before the reward is collected, and compared with the race index to set
        /// the replayFlag parameter.
        /// </summary>
        private int _lastRaceUnlockedInThisChapter;

        // Audio
        private AudioGlobalActorComponent _audioGlobalComponent;        

        /// <summary>
        /// Resolves the progression and the race-end menu room once; the room stays null if Stage
        /// is null or the found component is not a MenuRoomComponent.
        /// </summary>
        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            _racingProgression = GameApplication.Instance.World.GetRacingProgression();
            _raceEndRoom = Stage?.World.Root.FindComponent("/raceRelated/MenuRacingRoom:RaceEndRoom") as MenuRoomComponent;
        }

        /// <summary>
        /// Expects data.Data to be a RaceEndPopupArgs, since its event and chapter are read without
        /// a null check.
        /// </summary>
        public override void Show(PopupData data)
        {
            base.Show(data);

            _data = data.Data as RaceEndPopupArgs;
            var raceData = data.Data as RaceEndPopupArgs;
            _currentEvent = raceData.currentEvent;
            _chapter = raceData.config.Chapter;

            // If the loaded file is not an EventEndRacePopupUI, the popup stays null and no close
            // handler is wired.
            _popup = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/event_end_race.ui") as EventEndRacePopupUI;
            if (_popup != null)
            {
                AddChild(_popup);
                _popup.Init(raceData);
                _popup.onClose += OnClosePopup;
            }

            // Created hidden; it only becomes visible from OnClosePopup when there are toolboxes
            // to open, and its completion closes this popup.
            _toolboxOpening = new ToolboxOpeningManager(ToolboxOpeningManager.ToolboxType.MetalBox);
            _toolboxOpening.Visible = false;
            _toolboxOpening.onComplete += Hide;
            AddChild(_toolboxOpening);

            // update racing progression
            _lastRaceUnlockedInThisChapter = _racingProgression.GetLastRaceIndexUnlocked(_chapter?.RaceChapterID);
            // Subscribed before CollectRaceReward is called, so the handler is in place when the
            // reward is collected.
            _racingProgression.OnPostCollectRaceReward += SetUpgradeToolsRewards;

            _racingProgression.CollectRaceReward(0);

            // Audio
            _audioGlobalComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();            
        }

        /// <summary>
        /// Ignores results arriving without a toolbox manager, which only exists once Show has run.
        /// </summary>
        private void SetUpgradeToolsRewards(InventoryComponent.OperationResult result)
        {
            if (result == null || _toolboxOpening == null)
                return;

			// Null propagation guards the token lookup and the filters below, so a missing score
			// token filters nothing out.
			var scoreToken = _currentEvent.EventData.ScoreToken?.Data;
			var blueprintShopToken = _currentEvent.Event.BPDustToken;
			_toolboxTokens = result.Context.Tokens.Where(t => t.Token.ID != scoreToken?.ID && t.Token.ID != blueprintShopToken.ID)?.ToList() ?? new List<ITokenTableEntry>();
            // Takes the amount of the first original token that is neither score nor blueprint
            // dust; for example, original tokens [score 100, toolbox 3] give a count of 3, and no
            // such token gives 0.
            _toolboxCount = result.Context.OriginalTokens.FirstOrDefault(t => t.Token.ID != scoreToken?.ID && t.Token.ID != blueprintShopToken.ID)?.Amount ?? 0;
			// Analytics receives the full reward token list, not the filtered toolbox list.
			TrackSpecialEvent(new BaseTokenTable(result.Context.Tokens));
        }

        /// <summary>
        /// Looks up the entry cost only when the current config names a special event; otherwise
        /// the cost table stays empty and raceEntry is reported as 0.
        /// </summary>
        private void TrackSpecialEvent(BaseTokenTable reward)
        {
            var raceinfos = _data.raceManager.RaceInformations;
            Token eventEnergyToken = null;
            RacingEventBase baseEvent = null;
            BaseTokenTable  costToUnlockRace = new BaseTokenTable();

            if (!string.IsNullOrEmpty(_data.raceManager.currentConfig.SEId))
            {
                var _gametle = Stage.World.GetGameTLE();
                baseEvent = _gametle?.GetEventById<RacingEventBase>(_data.raceManager.currentConfig.SEId);
                eventEnergyToken = baseEvent?.EventData?.EnergyToken?.Data;
                costToUnlockRace = _racingProgression.GetCostForRace(ref raceinfos, eventEnergyToken);
            }

            TrackingRacingResult(_data, costToUnlockRace, reward, 0, _racingProgression, _lastRaceUnlockedInThisChapter, ref raceinfos);
        }

        private void TrackingRacingResult(
            RaceEndPopupArgs data,
            BaseTokenTable costToUnlockRace,
            BaseTokenTable reward,
            int nbTrophies,
            RacingProgression racingProgression,
            int lastRaceUnlocked,
            ref Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> raceinfos)
        {
            // Only races reached through special-event access record anything; other access types
            // return without sending an event.
            if (data.raceManager.RacingModeRules.racingAccess == RacingProgression.RacingAccess.SpecialEvent)
            {

                // The finishing position is the default status, replaced below in catch-up mode.
                int raceStatus = data.PathCompletedsArg.Position;

                if (data.raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.CatchUp && raceinfos.Item3 != null)
                {
                    // The time is converted to seconds and compared against thresholds from best
                    // to worst: Gold gives 1, Silver 2, Bronze 3, otherwise 0. For example, 45 s
                    // with Gold 50 and Silver 40 gives 2.
                    float time = (data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault() / 1000);
                    raceStatus = time >= raceinfos.Item3.ListTrophyConditions.Gold
                        ? 1
                        : (
                            time >= raceinfos.Item3.ListTrophyConditions.Silver
                                ? 2
                                : (time >= raceinfos.Item3.ListTrophyConditions.Bronze ? 3 : 0)
                        );
                }

                var deltaddn = Singleton<DDNA>.Instance as GameDDNAComponent;
                int? activeBlueprintAmount = GameDll.World.GetInventoryProfile()?.GetToken(Constants.BLUEPRINT_CURRENCY);

                CarControllerBase car = data.raceManager.GetPlayerCarController();

                // replayFlag is 1 when the last unlocked index is past this race, e.g. last
                // unlocked 5 and race index 3. In catch-up mode, playerTime takes the first AI
                // time and aiTime is 0. offRoadTracker is cut to 510 characters, and autoDriveTime
                // is the share of progress made on autopilot, e.g. 250 of 1000 gives 0.25, guarded
                // against zero progress.
                GameEvent gameEvent = new GameEvent("racingCompletion")
                    .AddPlayerProgress(Stage.World.GetPlayerProfile())
                    .AddParam("playerCarID", car.CarId)
                    .AddParam("racetrackID", data.raceManager.RaceInformations.Item3.TrackID.Data.Id)
                    .AddParam("raceChapter", data.raceManager.RaceInformations.Item1.RaceChapterID)
                    .AddParam("raceNumber", data.raceManager.RaceInformations.Item3.Index)
                    .AddParam("raceStatus", 1)
                    .AddParam("raceMode", (string)data.raceManager.RacingModeRules.racingMode.ToString())
                    .AddParam("carRank", car.CarInfo.Rank)
                    .AddParam("carTier", car.CarInfo.Tier)
                    .AddParam("numberofLaps", data.raceManager.RacingModeRules.nbLap)
                    .AddParam("playerBestLapTime", car.BestTimeInMilliseconds)
                    .AddParam("trophyEarned", (int)nbTrophies)
                    .AddParam("researchpointsAmount", (int)(reward.Where(t => t.Token.Type == Token.EType.Currency).FirstOrDefault()?.Amount ?? 0))
                    .AddParam("replayFlag", lastRaceUnlocked > data.raceManager.RaceInformations.Item3.Index ? 1 : 0)
                    .AddParam("raceEntry", (int)(costToUnlockRace.FirstOrDefault()?.Amount ?? 0))
                    .AddParam("blueprintName", (string)(reward.Where(t => t.Token.Type == Token.EType.Blueprint).FirstOrDefault()?.Token.ID ?? string.Empty))
                    .AddParam("blueprintAmount", (int)(reward.Where(t => t.Token.Type == Token.EType.Blueprint).FirstOrDefault()?.Amount ?? 0))
                    .AddParam("researchpointBalance", activeBlueprintAmount ?? 0)
                    .AddParam("playerFinishRank", (int)raceStatus)
                    .AddParam("carPR", GameMath.RoundInt(car.CarInfo.Stats.ToPowerRating()))
                    .AddParam("playerTime", (float)(data.raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.CatchUp
                        ? data.PathCompletedsArg.TotalTimeInMilliseconds
                        : data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault()))
                    .AddParam("aiTime", (float)(data.raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.CatchUp
                        ? data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault()
                        : 0))
                    .AddParam("offRoadTracker", (string)car.OffRoadTracker?.WithMaxLength(510))
                    .AddParam("autoDriveTime", (float)(car.CurrentTotalProgress > 0 ? ((float)car.TotalProgressWithAutoPilotActived / car.CurrentTotalProgress) : 0.0f));

                SkillComponent skillComponent = GameApplication.Instance.World.GetSkillComponent();
                // Skill parameters are added only when a skill component exists.
                if (skillComponent != null)
                {
                    gameEvent.AddParam("skillLevel", skillComponent.skillScore);
                    gameEvent.AddParam("skillLevelChange", skillComponent.skillScore - skillComponent.previousSkillScore);
                    gameEvent.AddParam("skillLevelTime", skillComponent.Time);
                }

                // add item balance 
                var inventory = GameDll.World.GetInventoryProfile();
                // Balances are nullable and are sent as null when there is no inventory profile.
                int? fuelTokenBalance = inventory?.GetToken(Constants.CURRENCYID_FUEL);
				int? scoreTokenBalance = inventory?.GetToken(Constants.CURRENCYID_SE_SCORE);
                int? researchTokenBalance = inventory?.GetToken(Constants.CURRENCYID_SE_BPMURCIELAGO);
                gameEvent
                    .AddParam("eventEnergyBalance", (int?) fuelTokenBalance)
                    .AddParam("eventPointBalance", (int?) scoreTokenBalance)
                    .AddParam("eventResearchPointBalance", (int?) researchTokenBalance)
                    .AddParam("eventPoint", (int)(reward.Where(t => t.Token.ID == Constants.CURRENCYID_SE_SCORE).FirstOrDefault()?.Amount ?? 0))
                    .AddParam("eventResearchPoint", (int)(reward.Where(t => t.Token.ID == Constants.CURRENCYID_SE_BPMURCIELAGO).FirstOrDefault()?.Amount ?? 0));

                deltaddn.RecordEvent(gameEvent);
            }
        }

        /// <summary>
        /// Removes the handlers added in Show; the popup is checked because it may not have been
        /// created.
        /// </summary>
        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            _racingProgression.OnPostCollectRaceReward -= SetUpgradeToolsRewards;
            if (_popup != null) _popup.onClose -= OnClosePopup;
            _toolboxOpening.onComplete -= Hide;
        }

        /// <summary>
        /// Also reached from the back key with null arguments, so the sender and touch event are
        /// not used.
        /// </summary>
        private void OnClosePopup(object sender, TouchEventArgs touchEvent)
        {
            _raceEndRoom.Hide();
            _popup.Visible = false;
            // With toolboxes to open, the animation runs and its onComplete later calls Hide;
            // otherwise the popup closes immediately.
            if (_toolboxCount == 0)
            {
                Hide();
            }
            else
            {
                _toolboxOpening.Visible = true;
                _toolboxOpening.StartAnimation(_toolboxTokens, _toolboxCount);
            }
        }

        /// <summary>
        /// Resetting the chapter's random event list here means it happens on both close paths.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            _toolboxOpening.HideRoom();
            _chapter?.ResetRandEventList();
            OnQuit?.Invoke();
        }

        /// <summary>
        /// The first back press acts like the close button; later presses advance the toolbox
        /// opening only while it is visible and accepting input, and otherwise do nothing.
        /// </summary>
        public override void OnBackKeyPress()
        {
            if (_popup.Visible)
            {
                OnClosePopup(null, null);
            }
            else if (_toolboxOpening.Visible && _toolboxOpening.MouseEnabled)
            {
                _toolboxOpening.ContinueToolboxOpening();
            }
        }
    }

}
