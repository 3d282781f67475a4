/*
 * Runs the racing HUD's pre-race and pause flow. It handles the autopilot and speed-up toggles,
 * reacts to tutorial and end-race dialogs, builds the intro cutscene room for each racing mode,
 * and pauses and resumes the race. It also holds back the start screen while other popups are
 * showing, handles the drag-race gear and gas controls, and starts the race once the countdown
 * ends. SetIntroMenuRoom must run before ShowRaceIntro and ShowStartScreen, which both read
 * _menuRoomIntro without a null check. ShowStartScreen either shows the tutorial slides, loads a
 * TutorialRaceStart dialog whose end advances the race phase in OnDialogFinished, or advances the
 * phase directly. The popup handlers share _preventStartRace and
 * _shouldShowStartScreenOnClosePopup, so a start screen requested while a popup blocks it runs
 * later from OnPopupClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Components.Graphics;
using Game.Components.Graphics.MenuRoom;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay.Animations;
using Ixtarex.Engine.Graphics;
using static Ixtarex.Engine.Localization;
using Ixtarex.Engine.UI.Flash.Media;

using Game;
using Game.Data;
using Game.Data.Racing;
using Game.UI;
using Game.Components;
using Game.Components.Gameplay;
using Game.Utils;
using Game.Utils.Extensions;

using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Components.Racing;
using UserInterface.Menus.Racing;
using UserInterface.Popups;
using UserInterface.Popups.RaceTutorial;
using UserInterface.Popups.NewRaceEndPopup;
using UserInterface.Utilities;
using Newtonsoft.Json.Linq;
using UserInterface.Menus.EventMenu;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, IFastAccess
    {
        /// <summary>
        /// Handles the speed toggle. The static fast-forward flag is set to isOn whenever
        /// _canSpeedUp is true, before the autopilot check, so it is set even when the method
        /// returns early below. The first time the toggle is turned on while autopilot is off, it
        /// switches autopilot on instead of speeding up. It turns the speed button back off and
        /// returns without calling SetAutpilotSpeedUp or UpdateSpeedLabel.
        /// </summary>
        private void OnAutoPlaySpeedToggle(bool isOn)
        {
            _autoModeSpeedButtonAnim?.StopAnim();
            RacingProgression progression = GameExt.GetRacingProgression(GameApplication.Instance.World);
            if (_canSpeedUp)
            {
                RaceManager.Rc_Cheat_fastforward = isOn;
            }
            // Takes the player car from the first active RaceManager in the world. If any step of
            // the chain is null, the result is null, the autopilot branch is skipped, and the
            // toggle is handled as a plain speed-up.
            CarControllerBase playerCar = GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>(ComponentGroupOptions.None)?.FirstOrDefault()?.GetPlayerCarController();
            // Once _autopilotActivated is true, and on any toggle-off, control falls through to
            // the speed-up path only.
            if (!_autopilotActivated && isOn)
            {
                if (playerCar != null)
                {
                    playerCar.ForceAutoPilot = isOn;
                    _autopilotActivated = isOn;
                    _autoModeButton.isOn = isOn;
                    progression?.SetAutpilot(isOn);
                    _autoModeButtonAnim?.StopAnim();
                    _autoModeSpeedButton.isOn = false;
                    return;
                }
            }
            progression?.SetAutpilotSpeedUp(isOn);

            UpdateSpeedLabel();
        }

        /// <summary>
        /// Called with the chapter and the index of the line just shown. The autoplay box is
        /// revealed only on index 1 of the TutorialRaceStartAutoMode chapter, and only if that box
        /// exists.
        /// </summary>
        private void OnDialogIndexShown(DialogChapter dialogChapter, int lastIndexShown)
        {
            if (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingDialog)
            {
                // The intro race-data panel is hidden while any dialog is shown during the
                // RacingDialog phase.
                _introRaceDataDisplayer.Visible = false;
            }

            if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceStartAutoMode && lastIndexShown == 1)
            {
                if (_autoplayBox != null)
                {
                    _autoplayBox.Visible = true;
                    PlayShowAutoButtonAnim();
                }
            }

            if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceStart)
            {
                // Both pedals are highlighted during the start tutorial. OnCountdownDone clears
                // the highlight.
                _pedalAssetLeft.SetAnimHighLigth(true);
                _pedalAssetRight.SetAnimHighLigth(true);
            }
        }

        /// <summary>
        /// The checks are not exclusive. For example, a TutorialRaceStart chapter that ends during
        /// the RacingDialog phase calls GoToNextPhase twice: once for the phase and once for the
        /// chapter.
        /// </summary>
        private void OnDialogFinished(DialogChapter dialogChapter)
        {
            if (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingDialog)
            {
                _raceManager.GoToNextPhase();
            }

            if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceStart)
            {
                _raceManager.RaceInPause = false;
                _raceManager.GoToNextPhase();
            }
            if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceSlowDown || dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceBrake)
            {
                // After a slow-down or brake tutorial, the slow-down visual fades out with a 2000f
                // argument and the race is unpaused.
                _slowDownVisual.Hide(2000f);
                _raceManager.RaceInPause = false;
            }
            if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.EndRaceWin || dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.EndRaceLose)
            {
                // The end-race win and lose dialogs come after the race, so the prepared end-race popup is
                // shown right after them.
                Root.PopupManager.ShowPopup(_popupDatEndRace);
            }

            if (_raceManager != null)
            {
                CarControllerBase playerCar = _raceManager.GetPlayerCarController();

                if (playerCar != null)
                {
                    playerCar.OnAFK += PauseGame;
                    // The car starts accelerating on its own only after LaunchCountDown has set
                    // _readyToReceivedInput and while the intro room is absent or hidden. Both
                    // pedals are then shown pressed down.
                    if (_readyToReceivedInput && (_menuRoomIntro == null || !_menuRoomIntro.Isvisible))
                    {
                        playerCar.AccelatingPressed = true;
                        _pedalAssetRight.SetIsUp(false);
                        _pedalAssetLeft.SetIsUp(false);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which intro room to use. The three face-off variants, CatchUp and DragRace use
        /// RaceIntro2Room, and every other mode uses RaceIntroDefaultRoom. If Stage is null or the
        /// lookup fails, _menuRoomIntro ends up null.
        /// </summary>
        private void SetIntroMenuRoom()
        {
            List<CarControllerBase> opponents = _raceManager.GetAICarsController();
            
            bool modeIs_2vs1 = _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.Faceoff || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.FACE_OFF_1v2 || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.FACE_OFF_2v1;
            bool modeIs_CatchUp = _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.CatchUp;
            if (modeIs_2vs1 || modeIs_CatchUp || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                _menuRoomIntro = Stage?.World.Root.FindComponent("/raceRelated/MenuRacingRoom:RaceIntro2Room") as MenuRoomComponent;
            }
            else
            {
                _menuRoomIntro = Stage?.World.Root.FindComponent("/raceRelated/MenuRacingRoom:RaceIntroDefaultRoom") as MenuRoomComponent;
            }
        }

        /// <summary>
        /// Builds a map from loader name to asset path and sets a clip for each car loader through
        /// SetLoaderAnimCallback. It sets the camera clip, starts the matching audio action, and
        /// then shows the room with that map. Branches are tried in order: boss (only with
        /// opponents), face-off, catch-up, drag race, then no opponents or SOLO_RUN. If there are
        /// opponents and the mode matches none of these, no branch runs and the map holds at most
        /// the background entry.
        /// </summary>
        private void ShowRaceIntro()
        {

            bool isBoss = _raceManager.RaceInformations.Item3.ListTrophyConditions.Id == "Boss";
            _menuRoomIntro.ApplyConfiguration();
            Dictionary<string, string> dicAlloader = new Dictionary<string, string>();
            
            List<CarControllerBase> opponents = _raceManager.GetAICarsController();
            
            // The single & evaluates both operands. This has no side effect here, since both are
            // plain reads.
            if (opponents.Count > 0 & isBoss)
            {
                // In the boss intro, the player loader gets an empty path and loader 2 carries the
                // boss car model.
                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader, "");

                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader2, opponents[0].CarInfo.Data.ModelPath);
                // The boss character is the first one whose CarID matches the first opponent's
                // car. Its cutscene is looked up by that character and by the Item1 chapter id. If
                // either lookup finds nothing, the opponent loader and the camera fall back to the
                // "race_intro" clip.
                Character npcBoss = Characters.Table
                                            .Where(c => c.CarID.Value == opponents[0].CarId)
                                            .FirstOrDefault();
                                            if (npcBoss != null)
                                            {
                    BossCutscene previsousRaceBossCutScene = Game.Data.BossCutscenes.Table
                        .Where(b => b.CharacterBossID == npcBoss.ID && b.RaceChapterID == _raceManager.RaceInformations.Item1.Id)
                        .FirstOrDefault();
                    if (previsousRaceBossCutScene != null)
                    {
                        SetLoaderAnimCallback(_menuRoomIntro, 1, previsousRaceBossCutScene.BossClipName, opponents[0].ColorPreset, opponents[0].CarInfo?.Data?.CarID);
                        _menuRoomIntro.ClipAnimationCamera = previsousRaceBossCutScene.BossClipName;

                        // Boss UI
                        dicAlloader.Add(VisualLoaderDefinitions.BossUILoader, previsousRaceBossCutScene.BossUIPath);

                        _bossUIAnim = previsousRaceBossCutScene.BossClipName;


                        // The boss UI loader is frozen at time 0 and given AsyncTaskSetBossUIAnim
                        // as its external task. This is the same pattern SetLoaderAnimCallback
                        // uses for car loaders.
                        AnimatedLoaderComponent uiLoader = _menuRoomIntro.GetLoaderByName(VisualLoaderDefinitions.BossUILoader) as AnimatedLoaderComponent;
                        if (uiLoader != null)
                        {
                            uiLoader.AnimClipName = _bossUIAnim;
                            uiLoader.TimeScale = 0;
                            uiLoader.Time = 0;
                            uiLoader.ExternalSynchronousTask = AsyncTaskSetBossUIAnim;
                        }
                        _audioGlobalActorComponent?.StartAction(previsousRaceBossCutScene.VSSAction);
                    }
                    else
                    {
                        SetLoaderAnimCallback(_menuRoomIntro, 1, "race_intro", opponents[0].ColorPreset, opponents[0]?.CarInfo?.Data?.CarID);
                        
                        _menuRoomIntro.ClipAnimationCamera = "race_intro";
                    }
                }
                else
                {
                    SetLoaderAnimCallback(_menuRoomIntro, 1, "race_intro", opponents[0].ColorPreset, opponents[0]?.CarInfo?.Data?.CarID);
                    
                    _menuRoomIntro.ClipAnimationCamera = "race_intro";
                }
            }
            else if (opponents.Count > 0 && (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.Faceoff || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.FACE_OFF_1v2 || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.FACE_OFF_2v1))
            {
                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader, _raceManager.currentConfig.cars.Data.ModelPath);

                // The player's loader has no suffix, and opponents use the suffixes 2 to 4.
                // Because the loop breaks once ++i reaches 5, at most three opponents are loaded,
                // on loader indices 1 to 3. For example, the first opponent gets
                // AnimatedCarLoader2 and the clip "race_intro_opponent_01_position".
                int i = 2;

                string animNameOfPlayerCamRelatedToModeIntros;
                // FACE_OFF_1v2 adds no opponent loaders and uses the "event_intro" camera clip for
                // both the camera and the player car.
                if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.FACE_OFF_1v2)
                {
                    animNameOfPlayerCamRelatedToModeIntros = "event_intro";
                }
                else
                {
                    foreach (CarControllerBase c in opponents)
                    {
                        dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader + i, c.CarInfo.Data.ModelPath);

                        SetLoaderAnimCallback(_menuRoomIntro, i - 1, "race_intro_opponent_0" + (i - 1) + "_position", c.ColorPreset, c?.CarInfo?.Data?.CarID);

                        if (++i >= 5)
                        {
                            break;
                        }
                    }

                    // The count is capped at 3 and gets a plural "s" above 1. One opponent gives
                    // "race_intro_face_off_1_opponent", and five give
                    // "race_intro_face_off_3_opponents".
                    animNameOfPlayerCamRelatedToModeIntros = "race_intro_face_off_" + GameMath.Min(3, opponents.Count) + "_opponent" + (opponents.Count > 1 ? "s" : "");
                }

                _menuRoomIntro.ClipAnimationCamera = animNameOfPlayerCamRelatedToModeIntros;
                SetLoaderAnimCallback(_menuRoomIntro, 0, animNameOfPlayerCamRelatedToModeIntros, _raceManager.GetPlayerCarController().ColorPreset, _raceManager.GetPlayerCarController()?.CarInfo?.Data?.CarID);
                // The audio name follows the same rule without an underscore before "opponent",
                // for example "play_race_intro_faceoff_3opponents". It is started for FACE_OFF_1v2
                // too.
                _audioGlobalActorComponent?.StartAction("play_race_intro_faceoff_" + GameMath.Min(3, opponents.Count) + "opponent" + (opponents.Count > 1 ? "s" : ""));
            }
            else if (opponents.Count > 0 && _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.CatchUp)
            {
                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader, _raceManager.currentConfig.cars.Data.ModelPath);

                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader2, opponents[0].CarInfo.Data.ModelPath);

                // In catch-up, the first opponent plays the "race_intro_catch_up_opponents" clip
                // on loader 1, while the player and the camera share "race_intro_catch_up_main".
                // Only the first opponent is loaded.
                SetLoaderAnimCallback(_menuRoomIntro, 1, "race_intro_catch_up_opponents", opponents[0].ColorPreset, opponents[0]?.CarInfo?.Data?.CarID);

                _audioGlobalActorComponent?.StartAction("play_race_intro_catch_up");

                _menuRoomIntro.ClipAnimationCamera = "race_intro_catch_up_main";
                SetLoaderAnimCallback(_menuRoomIntro, 0, "race_intro_catch_up_main", _raceManager.GetPlayerCarController().ColorPreset, _raceManager.GetPlayerCarController()?.CarInfo?.Data?.CarID);
            }
            else if (opponents.Count > 0 && _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader, _raceManager.currentConfig.cars.Data.ModelPath);

                int i = 2;
                // Same loader numbering and three-opponent cap as the face-off loop. All drag
                // opponents share a single clip.
                foreach (CarControllerBase c in opponents)
                {
                    dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader + i, c.CarInfo.Data.ModelPath);

                    SetLoaderAnimCallback(_menuRoomIntro, i - 1, "race_drag_intro_opponent", c.ColorPreset, c.CarInfo?.Data?.CarID);

                    if (++i >= 5)
                    {
                        break;
                    }
                }

                _menuRoomIntro.ClipAnimationCamera = "race_drag_intro_main";
                SetLoaderAnimCallback(_menuRoomIntro, 0, "race_drag_intro_main", _raceManager.GetPlayerCarController().ColorPreset, _raceManager.GetPlayerCarController()?.CarInfo?.Data?.CarID);

                _audioGlobalActorComponent?.StartAction("play_race_intro_drag");
            }
            else if (opponents.Count == 0 || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.SOLO_RUN)
            {
                dicAlloader.Add(VisualLoaderDefinitions.AnimatedCarLoader, _raceManager.currentConfig.cars.Data.ModelPath);

                // Next(1, 4) returns 1, 2 or 3. A roll of 1 gives "race_intro", 2 gives
                // "race_intro_02" and 3 gives "race_intro_03". The audio action uses the same
                // roll, from "play_race_intro_solo_1" to "play_race_intro_solo_3".
                Random rand = new Random();
                int randInt = rand.Next(1, 4);

                string animNameOfPlayerCam = "race_intro" + (randInt > 1 ? string.Format("_0{0}", randInt) : "");
                _menuRoomIntro.ClipAnimationCamera = animNameOfPlayerCam;
                SetLoaderAnimCallback(_menuRoomIntro, 0, animNameOfPlayerCam, _raceManager.GetPlayerCarController().ColorPreset, _raceManager?.GetPlayerCarController()?.CarInfo?.Data?.CarID);

                _audioGlobalActorComponent?.StartAction(string.Format("play_race_intro_solo_{0}", randInt));
            }
            // The background is taken from the race chapter's RaceCutsceneDecor and is only added
            // when it is non-empty. Each branch adds every key at most once, so Dictionary.Add
            // does not meet a duplicate key.
            string background = _raceManager.RaceInformations?.Item1?.RaceCutsceneDecor;
            if (!string.IsNullOrEmpty(background))
            {
                dicAlloader.Add(VisualLoaderDefinitions.BackgroundLoader, background);
            }
            _menuRoomIntro.ShowMenuRoom(dicAlloader, "", false);
        }

        /// <summary>
        /// Stores the clip, color preset and car id in _carRootLoaderData for loader indices 0 to 3
        /// (0 is the player, 1 to 3 are opponents) and ignores any other index. The loader is
        /// looked up on _menuRoomIntro, and the room argument is not read. Index 0 maps to
        /// AnimatedCarLoader and index n above 0 to AnimatedCarLoader plus n+1, for example index 2
        /// gives AnimatedCarLoader3. The loader is frozen at time 0, and index 0 falls under the
        /// default case, which uses the player task.
        /// </summary>
        private void SetLoaderAnimCallback(MenuRoomComponent room, int loaderIdx, string animName, string carColorPreset, string carId)
        {
            if (loaderIdx >= 0 && loaderIdx < 4)
            {
                _carRootLoaderData[loaderIdx] = new LoaderData(animName, carColorPreset, carId);

                AnimatedLoaderComponent carLoader = _menuRoomIntro.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader + (loaderIdx > 0 ? (loaderIdx + 1).ToString() : "")) as AnimatedLoaderComponent;

                if (carLoader != null)
                {
                    carLoader.AnimClipName = animName;
                    carLoader.TimeScale = 0;
                    carLoader.Time = 0;
                    switch (loaderIdx)
                    {
                        case 1:
                            carLoader.ExternalSynchronousTask = AsyncTaskSetCarRootAnimOpponent1;
                            break;
                        case 2:
                            carLoader.ExternalSynchronousTask = AsyncTaskSetCarRootAnimOpponent2;
                            break;
                        case 3:
                            carLoader.ExternalSynchronousTask = AsyncTaskSetCarRootAnimOpponent3;
                            break;
                        default:
                            carLoader.ExternalSynchronousTask = AsyncTaskSetCarRootAnimPlayer;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the speedometer once. It is placed 50 units in from the viewport's left edge
        /// with its bottom on the viewport's bottom, ignores input, and starts hidden.
        /// </summary>
        private void createSpeedometer()
        {
            if (_speedometer == null)
            {
                _speedometer = new SpeedometerV2();

                AddChild(_speedometer);
                _speedometer.X = LocalViewport.X + 50;
                _speedometer.Y = LocalViewport.Y + LocalViewport.Height - _speedometer.AnchorBounds.Height;
                _speedometer.MouseChildren = _speedometer.MouseEnabled = false;
                _speedometer.Visible = false;
            }
        }

        /// <summary>
        /// The popup manager is kept here so OnPop removes PopupPostShown from the same manager and
        /// then drops the reference.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _popupMgr = Root.PopupManager;
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);

            if (_popupMgr != null)
            {
                _popupMgr.OnPopupPostShown -= PopupPostShown;
                _popupMgr = null;
            }
            _tapMeDelayedAuto?.Stop();
        }
        /// <summary>
        /// Subscribed to OnPopupShown, as its removal in OnPopupClosed shows. Outside the dialog
        /// phase, any popup other than PopupRaceStart blocks the start screen, and a PopupRaceStart
        /// clears the block.
        /// </summary>
        private void PopUpWillBeShown(PopupData data)
        {
            if (_raceManager.CurrentPhase != RaceManager.RacingPhase.RacingDialog)
            {
                _preventStartRace = (data.Type != typeof(PopupRaceStart));
            }
        }

        /// <summary>
        /// Outside the dialog phase, hooks replay and quit on an EndRacePopup and keeps it in
        /// _endRacePopup. An EventEndRacePopup gets only the quit handler.
        /// </summary>
        private void PopupPostShown(PopupData data)
        {
            if (_raceManager.CurrentPhase != RaceManager.RacingPhase.RacingDialog)
            {
                EndRacePopup end = Root.PopupManager.CurrentPopup as EndRacePopup;
                if (end != null)
                {
                    end.OnReplay += OnPopupReplay;
                    end.OnQuit += OnPopupQuit;
                    _endRacePopup = end;
                }
                EventEndRacePopup eventEndRacePopup = Root.PopupManager.CurrentPopup as EventEndRacePopup;
                if(eventEndRacePopup != null)
                {
                    eventEndRacePopup.OnQuit += OnPopupQuit;
                }
            }
        }

        /// <summary>
        /// Lifts the block only when at most one popup is left in the queue. It then unsubscribes
        /// both gating handlers and runs any ShowStartScreen call that was deferred while blocked.
        /// </summary>
        private void OnPopupClosed(PopupEventArgs e)
        {
            if (_raceManager.CurrentPhase != RaceManager.RacingPhase.RacingDialog)
            {
                if (_preventStartRace && Root.PopupManager.QueueCount <= 1)
                {
                    _preventStartRace = false;
                    Root.PopupManager.OnPopupShown -= PopUpWillBeShown;
                    Root.PopupManager.CurrentPopupClose -= OnPopupClosed;
                    if (_shouldShowStartScreenOnClosePopup)
                    {
                        ShowStartScreen();
                    }
                    _shouldShowStartScreenOnClosePopup = false;
                }
            }
        }

        /// <summary>
        /// The gear and gas handlers act only when the player car is a CarControllerDragRace. In
        /// any other mode the cast yields null and the touch is ignored.
        /// </summary>
        private void _gearUpImg_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            CarControllerDragRace carController = _raceManager.GetPlayerCarController() as CarControllerDragRace;
            if (carController != null)
            {
                carController.IncreaseGear();
            }
        }
        private void _gearDownImg_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            CarControllerDragRace carController = _raceManager.GetPlayerCarController() as CarControllerDragRace;
            if (carController != null)
            {
                carController.DecreaseGear();
            }
        }

        /// <summary>
        /// Holding the gas button raises RPM until the touch ends. OnCountdownDone also stops RPM
        /// and hides this button.
        /// </summary>
        private void _dragRaceGazBtn_Touchbegin(object sender, TouchEventArgs touchEvent)
        {
            CarControllerDragRace carController = _raceManager.GetPlayerCarController() as CarControllerDragRace;
            if (carController != null)
            {
                carController.IncreaseRPM();
            }

        }
        private void _dragRaceGazBtn_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            CarControllerDragRace carController = _raceManager.GetPlayerCarController() as CarControllerDragRace;
            if (carController != null)
            {
                carController.StopIncreaseRPM();
            }
        }

        /// <summary>
        /// Does nothing unless the debug HUD-visibility flag is on. The pause-screen handlers are
        /// attached only while the delegate is still null, so repeated pauses do not stack them.
        /// The music is paused once, tracked by _musicPaused. After the race is over, only those
        /// first two steps run.
        /// </summary>
        private void PauseGame()
        {
            if (!MenuUtils.s_dbgToggleRaceHUDVisibilityIsOn)
            {
                return;
            }

            if (_pauseScreen != null)
            {
                if (_pauseScreen.QuitRace == null)
                {
                    _pauseScreen.QuitRace += OnRaceQuit;
                }
                if (_pauseScreen.ResumeRace == null)
                {
                    _pauseScreen.ResumeRace += OnRaceResume;
                }
                if (_pauseScreen.HowToPlay == null)
                {
                    _pauseScreen.HowToPlay += OnHowToPlay;
                }
            }

            if (!_musicPaused && _audioGlobalActorComponent != null)
            {
                _audioGlobalActorComponent.StartAction("Pause_Global_Racing");
                _musicPaused = true;
            }

            if (!_isRaceOver)
            {
                if (_buttonPause != null)
                {
                    // Swaps the pause button's icon for its back icon while the game is paused.
                    _buttonPause.additionalContent.GetChildByName("icon").Visible = false;
                    _buttonPause.additionalContent.GetChildByName("backIco").Visible = true;
                }

                if (_raceManager != null)
                {
                    CarControllerBase car = _raceManager.GetPlayerCarController();
                    if (car != null)
                    {
                        // Releases the automatic accelerator that OnDialogFinished may have
                        // pressed.
                        car.AccelatingPressed = false;
                    }
                }

                // Pausing goes further only when all of these objects exist and no cutscene is
                // playing. The pause screen appears only when no popup is current, but the race is
                // marked paused either way.
                if (_cinematicManager != null && !_cinematicManager.IsPlayingCutscene && Root != null && _raceManager != null && _pauseScreen != null && Stage != null)
                {
                    ClearValidTouches();

                    if (Root.PopupManager.CurrentPopup == null)
                    {
                        _pauseScreen.Visible = true;
                        //Added to make sure that the pedal will not be animated while pausing
                        _pedalAssetRight?.SetIsUp(true);
                        _pedalAssetLeft?.SetIsUp(true);
                    }

                    _raceManager.RaceInPause = true;

                    // A countdown still playing before the start is paused together with the
                    // delayed tap-me timer.
                    if (!_raceManager.RaceStarted && _countdownAnim.IsPlaying)
                    {
                        _countdownAnim.Pause();
                        _tapMeDelayedAuto?.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Discards the touches tracked before the pause.
        /// </summary>
        private void ClearValidTouches()
        {
            _validTouch.Clear();
        }

        /// <summary>
        /// The pause button acts as a toggle based on whether the pause screen is visible: it
        /// resumes with a resume sound, or pauses with a pause sound.
        /// </summary>
        private void OnPause(object sender, TouchEventArgs touchEvent)
        {
            // Pause button is touched
            if (_pauseScreen.Visible)
            {
                _audioGlobalActorComponent?.StartAction("Play_sfx_resume");
                _pauseScreen.Visible = false;
                OnRaceResume();
            }
            else
            {
                _audioGlobalActorComponent?.StartAction("Play_sfx_pause");
                PauseGame();
            }
        }

        public void ShowStartScreen()
        {
            // While a popup blocks the start, only the deferral flag is set, and OnPopupClosed
            // calls this method again once the queue drains.
            if (_preventStartRace)
            {
                _shouldShowStartScreenOnClosePopup = true;
            }
            else
            {
                if (_menuRoomIntro.Isvisible)
                {
                    hideMenuRoomIntro();
                }

                _cinematicManager.CinematicStop -= OnCinematicStop;
                _cinematicManager.CinematicStartFailed -= OnCinematicStarFailed;

                RacingProgression progression = GameExt.GetRacingProgression(GameApplication.Instance.World);
                // The first race is the one where both the chapter and the race index are 0. The
                // slides show on that race, or whenever the player has not opted out, unless the
                // cheat flag hides them.
                bool isTheFirstRace = _raceManager.RaceInformations.Item1.Index == 0 && _raceManager.RaceInformations.Item3.Index == 0;
                if ((isTheFirstRace || !progression.DoNotShowRaceTutorial) && !RaceManager.Rc_Cheat_HideTutorialPopUp)
                {
                    ShowHowToPlaySlides();
                }
                else
                {
                	// Looks for a TutorialRaceStart dialog for this race id in the chapter's
                	// dialog table. When that dialog finishes, OnDialogFinished unpauses the race
                	// and advances the phase. Without it, the phase is advanced here.
                	DialogChapter dialogChapter = _raceManager.RaceInformations.Item1.DialogTablecRef?.Where(d => d.RaceID == _raceManager.RaceInformations.Item3.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceStart).FirstOrDefault();

                    if (dialogChapter != null)
                    {
                        _dialogManager.LoadNewChapterDialog(Root, dialogChapter);
                    }
                    else
                    {
                        _raceManager.GoToNextPhase();
                    }
                }
            }
        }

        /// <summary>
        /// When opened from the start flow rather than by a button, it creates a completion source
        /// whose task is stored in _startScreenTask, so the closing of the slides can be awaited. A
        /// button-opened slide show leaves that task as it is. The back button cannot close it.
        /// </summary>
        private void ShowHowToPlaySlides(bool isButton = false)
        {
            PopupData popupSlider = new PopupData(typeof(RaceSlidesPopup));
            if (!isButton)
            {
                popupSlider.Closed = new TaskCompletionSource<bool>();
                _startScreenTask = popupSlider.Closed.Task;
            }
            popupSlider.closeOnBackButton = false;
            popupSlider.Data = new PopupSlideData();
            (popupSlider.Data as PopupSlideData).SlideId = "RaceTutorial";
            Root.PopupManager.ShowPopup(popupSlider);
        }

        /// <summary>
        /// Removes both popup-gating handlers so popups no longer hold back the start. It enables
        /// pedal input, plays the countdown animation with OnCountdownDone attached, and then tells
        /// the RaceManager the countdown has started.
        /// </summary>
        private void LaunchCountDown()
        {
            Root.PopupManager.OnPopupShown -= PopUpWillBeShown;

            Root.PopupManager.CurrentPopupClose -= OnPopupClosed;

            _pauseScreen.Visible = false;
            _readyToReceivedInput = true;
            _countdownAnim.Visible = true;
            _countdownAnim.OnCountdownDone += OnCountdownDone;
            
            _countdownAnim.PlayAnim();

            _raceManager.StartCountdown();
        }

        /// <summary>
        /// Unpauses the race and clears the pedal highlight. It shows the gear buttons only if both
        /// exist, and stops RPM and hides the pre-start gas button. It then shows the maps, calls
        /// the HUD's StartRace, and only after that notifies the RaceManager.
        /// </summary>
        private void OnCountdownDone()
        {
            _raceManager.RaceInPause = false;

            _pedalAssetLeft.SetAnimHighLigth(false);
            _pedalAssetRight.SetAnimHighLigth(false);

            _countdownAnim.Visible = false;

            if (_gearUpImg != null && _gearDownImg != null)
            {
                _gearDownImg.Visible = true;
                _gearUpImg.Visible = true;
            }
            if (_dragRaceGazBtn != null)
            {
                CarControllerDragRace carController = _raceManager.GetPlayerCarController() as CarControllerDragRace;

                carController?.StopIncreaseRPM();

                _dragRaceGazBtn.Visible = false;
            }

            if (_racingLineMap != null)
			{
				_racingLineMap.Visible = true;
			}

            if (_racingMiniMap != null)
            {
                _racingMiniMap.Visible = true;
            }

            StartRace();

            _raceManager.CountdownDone();
        }
    }
}
