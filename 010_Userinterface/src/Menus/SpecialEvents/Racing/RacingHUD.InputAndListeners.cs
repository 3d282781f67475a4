/*
 * Handles player input, listener registration and teardown for the racing HUD, along with
 * callbacks that dress loaded car and boss UI objects. Stage touches record the last position,
 * advance the tap-to-start step, shake the speed readout under autopilot and release both pedals
 * once no tracked touch is left. The back key goes first to the open prompt, then the open popup,
 * then the top menu, and otherwise shows a warning. Losing focus or minimizing the app pauses the
 * race, and regaining focus resumes music. Quitting marks the race as Quit, sends a
 * racingCompletion analytics event and calls OnQuitRace, while replaying waits for the next scene
 * to load. Each Register method has a matching Unregister method, and the two must stay in step.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using static Ixtarex.Engine.Keyboard;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Graphics.VFX;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Components.Settings;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Newtonsoft.Json;
using UserInterface.Components;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Components.Racing;
using UserInterface.Components.Generic;
using UserInterface.Managers;
using UserInterface.Menus.Racing;
using UserInterface.Menus.Racing.Components;
using UserInterface.Popups;
using UserInterface.Popups.NewRaceEndPopup;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Aspects;
using Ixtarex.Cinematic.Player;
using System;
using Ixtarex.Logs;
using Game.Components.Graphics;
using UserInterface.Menus.Garage;
using Game.Data.Cars.Extensions;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, IFastAccess
    {
        /// <summary>
        /// Finds four light anchors under a fixed chassis path. Only when all four exist and a car
        /// in the cars table has this carId does it spawn the "Rearlight" effect on both rear
        /// anchors and the "Frontlight" effect on both front anchors. If any anchor is missing, no
        /// effect is spawned at all.
        /// </summary>
        public void LoadVfxLights(GameObject carLoaded, string carId)
        {
            // Stage can be null here, so the manager may come back null, and then the method does
            // nothing.
            var _vFXManagerComponent = Stage?.World.GetGlobalComponent<VFXManager>();
            if (carLoaded != null && _vFXManagerComponent != null)
            {
                GameObject _lRearLightFx = carLoaded.FindObject(carLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
                GameObject _rRearLightFx = carLoaded.FindObject(carLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
                GameObject _rFrontLightFx = carLoaded.FindObject(carLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Front_Light_FX");
                GameObject _lFrontLightFx = carLoaded.FindObject(carLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Front_Light_FX");

                if (_lRearLightFx != null && _rRearLightFx != null && _rFrontLightFx != null && _lFrontLightFx != null)
                {
                    var cars = Game.Data.Cars.Cars.Table;
                    // Takes the first row whose CarID matches; any later rows with the same ID are
                    // ignored.
                    var car = cars?.Where(c => c.CarID == carId).FirstOrDefault();
                    if (car != null)
                    {
                        var rearVFX = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight").FirstOrDefault();
                        string _rearLightsVFX_id = rearVFX?.VFXPath;
                        var frontVFX = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight").FirstOrDefault();
                        string _frontLightsVFX_id = frontVFX?.VFXPath;
                        var _lRearLightsVFX_GO = _vFXManagerComponent?.SpawnVFXOnObject(_lRearLightFx, _rearLightsVFX_id);
                        var _rRearLightsVFX_GO = _vFXManagerComponent?.SpawnVFXOnObject(_rRearLightFx, _rearLightsVFX_id);
                        var _rFrontLightsVFX_GO = _vFXManagerComponent?.SpawnVFXOnObject(_rFrontLightFx, _frontLightsVFX_id);
                        var _lFrontLightsVFX_GO = _vFXManagerComponent?.SpawnVFXOnObject(_lFrontLightFx, _frontLightsVFX_id);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the pending boss clip in _bossUIAnim to the loaded UI object and holds it on its
        /// first frame. TimeScale 0 and TimeMS 0 freeze it at time zero, and Loop is off. Nothing
        /// is applied if the load was cancelled or no clip is pending.
        /// </summary>
        private void AsyncTaskSetBossUIAnim(VisualLoaderComponent.LoadedObject uiLoaded)
        {
            string animClip = _bossUIAnim;
            if (!uiLoaded.CancellationTokenSource.IsCancellationRequested && !string.IsNullOrEmpty(animClip))
            {
                GameObject goToActivate = uiLoaded.GameObject;
                if (goToActivate != null)
                {
                    // The binder may sit on the loaded object itself or on its parent, so both are
                    // checked in that order.
                    AnimationBinderComponent bindComp = goToActivate.GetComponent<AnimationBinderComponent>() ?? goToActivate.Parent?.GetComponent<AnimationBinderComponent>();
                    if (bindComp != null)
                    {
                        bindComp.CurrentClipName = animClip;
                        bindComp.TimeScale = 0;
                        bindComp.TimeMS = 0;
                        bindComp.Loop = false;
                    }
                }
            }
            // Cleared on every path, including cancellation, so a later load cannot pick up a
            // stale clip.
            _bossUIAnim = null;
        }

        /// <summary>
        /// Finishing the cinematic and failing to start it are handled the same way. The intro is
        /// hidden, the racing camera becomes main and the race moves to its next phase, so the race
        /// goes on either way.
        /// </summary>
        private void OnCinematicStop(object sender, Game.Components.Gameplay.Animations.CinematicManager.CinematicEventArgs e)
        {
            hideMenuRoomIntro();
            _raceManager.RacingCamera.Main = true;
            _raceManager.GoToNextPhase();
        }
        private void OnCinematicStarFailed(object sender, Game.Components.Gameplay.Animations.CinematicManager.CinematicEventArgs e)
        {
            hideMenuRoomIntro();
            _raceManager.RacingCamera.Main = true;
            _raceManager.GoToNextPhase();
        }

        /// <summary>
        /// Adapts the EventArgs-style event to the parameterless RaceReady.
        /// </summary>
        private void OnRaceReady(object sender, EventArgs e)
        {
            RaceReady();
        }

        /// <summary>
        /// Detaches the dialog and scene handlers and stops the shake timers. It then unloads
        /// images and removes the pause screen, pause button and optional autoplay box from
        /// Root.LayerPopUps, since they live on that layer rather than under this HUD. base.Destroy
        /// runs last.
        /// </summary>
        protected override void Destroy()
        {
            if(_dialogManager != null)
            {
                _dialogManager.OnDialogFinished -= OnDialogFinished;
                _dialogManager.OnDialogIndexShown -= OnDialogIndexShown;
            }

            // A replay's wait for the next scene (OnPopupReplay) ends with this HUD: the replayed race has its own.
            Stage.World.LoadedScene -= OnLevelLoaded;

            // Both are null-conditional because the shake may never have started.
            _autoShakeDelay?.Stop();
            _autoShake?.StopAnimation();

            MenuUtils.UnloadImages(_pauseScreen);
            Root.LayerPopUps.RemoveChild(_pauseScreen);

            MenuUtils.UnloadImages(_buttonPause);
            Root.LayerPopUps.RemoveChild(_buttonPause);

            if (_autoplayBox != null)
            {
                MenuUtils.UnloadImages(_autoplayBox);
                Root.LayerPopUps.RemoveChild(_autoplayBox);
            }

            _autoModeSpeedButtonAnim?.StopAnim();
            _autoModeButtonAnim?.StopAnim();
            _autoBoxLabelAnim?.Stop();
            base.Destroy();
        }


        /// <summary>
        /// Subscribes OnKeyPressed on the global input manager. UnregisterBaseListeners must remove
        /// the same handler, or a second registration would deliver each key twice.
        /// </summary>
        protected override void RegisterBaseListeners()
        {
           
            base.RegisterBaseListeners();
            GameInputManagerComponent _gameInputManager = GameDll.World.GetGlobalComponent<GameInputManagerComponent>() as GameInputManagerComponent;
            _gameInputManager.KeyPressedEvent += OnKeyPressed;
        }

        protected override void UnregisterBaseListeners()
        {
            
            base.UnregisterBaseListeners();
            GameInputManagerComponent _gameInputManager = GameDll.World.GetGlobalComponent<GameInputManagerComponent>() as GameInputManagerComponent;
            _gameInputManager.KeyPressedEvent -= OnKeyPressed;
        }
        
        /// <summary>
        /// Tries its steps in order. A visible menu-room intro is simply hidden. Before the race
        /// starts, it toggles the pause screen and pauses or resumes the countdown and the
        /// automatic tap timer directly. During an unfinished race it hides the pause screen and
        /// resumes, or pauses. Once the race is over it does nothing.
        /// </summary>
        public override void OnBackKeyPress()
        {
            if (_menuRoomIntro != null && _menuRoomIntro.Isvisible) 
            {
                hideMenuRoomIntro();
                return;
            }

            if (!_raceManager.RaceStarted)
            {
                if (_pauseScreen.Visible)
                {
                    _pauseScreen.Visible = false;
                    _countdownAnim.Resume();
                    _tapMeDelayedAuto?.Resume();
                }
                else
                {
                    _pauseScreen.Visible = true;
                    _countdownAnim.Pause();
                    _tapMeDelayedAuto?.Pause();
                }
            }

            else if (!_isRaceOver)
            {
                if (_pauseScreen.Visible)
                {
                    _pauseScreen.Visible = false;
                    OnRaceResume();
                }
                else
                {
                    PauseGame();
                }
            }
        }

        /// <summary>
        /// Only the Back key is handled. A prompt takes priority over a popup, and a popup over the
        /// top menu. Any of them that does not accept Back, or an empty stack, gets the
        /// back-disabled warning instead.
        /// </summary>
        private void OnKeyPressed(Key key)
        {
            if (key == Key.Back)
            {
                if (Root != null && Root.PromptManager.CurrentPrompt != null)
                {
                    if (Root.PromptManager.CurrentPrompt.data.closeOnBackButton)
                    {
                        Root.PromptManager.ClosePrompt();
                    }
                    else
                    {
                        ShowBackButtonDisabledPrompt();
                    }
                }
                else if (Root != null && Root.PopupManager.CurrentPopup != null)
                {
                    if (Root.PopupManager.CurrentPopup.data.closeOnBackButton)
                    {
                        // The end-of-race popup runs its own back handling instead of a plain
                        // Hide.
                        if (Root.PopupManager.CurrentPopup is UserInterface.Popups.NewRaceEndPopup.EndRacePopup)
                        {
                            (Root.PopupManager.CurrentPopup as UserInterface.Popups.NewRaceEndPopup.EndRacePopup).OnBackButton();
                        }
                        else
                        {
                            Root.PopupManager.CurrentPopup.Hide();
                        }
                    }
                    else
                    {
                        ShowBackButtonDisabledPrompt();
                    }
                }
                else if (MenuStack != null && MenuStack.Count > 0 && (this.MenuStack.Top as MenuBase).EnableBackButton)
                {
                    (this.MenuStack.Top as MenuBase).OnBackKeyPress();
                }
                else
                {
                    ShowBackButtonDisabledPrompt();
                }
            }
        }

        /// <summary>
        /// Builds an alert with a single OK button. Its callback is null, so pressing it only
        /// dismisses the prompt.
        /// </summary>
        private void ShowBackButtonDisabledPrompt()
        {
            PromptData promptData = new PromptData();
            promptData.title = "menu.WARNING_BACK_BUTTON_DISABLED_TITLE".LocString();
            promptData.desc = "menu.WARNING_BACK_BUTTON_DISABLED_DESC".LocString(true);
            promptData.promptType = PromptType.Alert;
            promptData.buttons.Add(new PromptData.ButtonData() { name = "menu.OK".LocString(), img = "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, callback = null });
            Root.PromptManager.ShowPrompt(promptData);
        }

        /// <summary>
        /// Touch capture covers begin, end and move. Minimizing the app and losing focus both pause
        /// the game, and gaining focus and resuming the app both go to OnFocusGained.
        /// </summary>
        protected override void RegisterFocusedListeners()
        {
            base.RegisterFocusedListeners();
            Stage.CaptureTouchBegin += StageTouchBeginHandler;
            Stage.CaptureTouchEnd += StageTouchEndHandler;
            Stage.CaptureTouchMove += StageTouchMoveHandler;

            Ixtarex.Engine.GameApplication.Instance.AppMinimized += PauseGame;
            Ixtarex.Engine.GameApplication.Instance.AppFocusLost += PauseGame;
            Ixtarex.Engine.GameApplication.Instance.AppFocusGained += OnFocusGained;
            Ixtarex.Engine.GameApplication.Instance.AppResumed += OnFocusGained;
        }


        /// <summary>
        /// Stage is checked because it may already be gone during teardown. The four pause-screen
        /// handlers are also detached here.
        /// </summary>
        protected override void UnregisterFocusedListeners()
        {
            base.UnregisterFocusedListeners();

            if(Stage != null)
            {
                Stage.CaptureTouchBegin -= StageTouchBeginHandler;
                Stage.CaptureTouchEnd -= StageTouchEndHandler;
                Stage.CaptureTouchMove -= StageTouchMoveHandler;
            }

            Ixtarex.Engine.GameApplication.Instance.AppMinimized -= PauseGame;
            Ixtarex.Engine.GameApplication.Instance.AppFocusLost -= PauseGame;
            Ixtarex.Engine.GameApplication.Instance.AppFocusGained -= OnFocusGained;
            Ixtarex.Engine.GameApplication.Instance.AppResumed -= OnFocusGained;

            _pauseScreen.QuitRace -= OnRaceQuit;
            _pauseScreen.ResumeRace -= OnRaceResume;
            _pauseScreen.HowToPlay -= OnHowToPlay;
            _pauseScreen.ChangePedalSide -= ChangePedalSide;
        }


        /// <summary>
        /// Ignores touches whose sender's exact runtime type is neither Stage nor RacingHUD;
        /// subclasses do not match this comparison.
        /// </summary>
        protected void StageTouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            if (sender.GetType() != typeof(Stage) && sender.GetType() != typeof(RacingHUD))
                return;

            _lastPos = touchEvent.LocalPos;

            if (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingGameplay)
            {
                // During gameplay with autopilot both available and active, every tap shakes the
                // speed display.
                if (_canAutopilot && _autopilotActivated)
                {
                    StartShakeAnim();
                }
            }

            if (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingTapToStart)
            {
                // Tapping during RacingTapToStart skips the pending automatic tap-to-continue so it cannot
                // fire a second time.
                if (_tapMe.Visible)
                {
                    _tapMeDelayedAuto?.Stop();
                    _tapMe.OnTapToContinue();
                    
                }
            }


            if (_menuRoomIntro != null && _menuRoomIntro.Isvisible)
            {
                hideMenuRoomIntro();
            }
        }

        /// <summary>
        /// Stops any pending delay first, so a tap during an ongoing shake restarts the 500 ms
        /// window instead of stacking timers. Meanwhile the speed text turns red.
        /// </summary>
        private void StartShakeAnim()
        {
            _autoShakeDelay?.Stop();
            _autoShake.StartAnimation();
            _speedValue.TextColor = 0xFF5F5F;
            // The delay is given in milliseconds: 0.5f * 1000 is 500 ms.
            _autoShakeDelay = Tween.DelayedCall(0.5f * 1000, OnStopShakeAnim);
        }

        private void ResetPosition(object sender)
        {
            _autoShake.ResetPos();
        }

        /// <summary>
        /// Restores the normal speed color and resets the position. It resets again 20 ms later
        /// through _autoShakeDelay, so a new tap within those 20 ms cancels the second reset.
        /// </summary>
        private void OnStopShakeAnim(object sender)
        {
            _autoShake.StopAnimation();
            _autoShake.ResetPos();
            _speedValue.TextColor = 0xEAECF6;
            _autoShakeDelay = Tween.DelayedCall(0.02f * 1000, ResetPosition);
        }

        private void hideMenuRoomIntro()
        {
            _menuRoomIntro.HideMenuRoom(true);
        }

        /// <summary>
        /// The ended touch leaves _validTouch before the sender filter runs, so it is cleared
        /// whichever object raised the event.
        /// </summary>
        protected void StageTouchEndHandler(object sender, TouchEventArgs touchEvent)
        {
            if (_validTouch.ContainsKey(touchEvent.TouchID))
            {
                _validTouch[touchEvent.TouchID] = false;
                _validTouch.Remove(touchEvent.TouchID);
            }

            // The pedal release runs when the cheat flag is off. With the flag on, it runs only if
            // the first active SWFComponent reports an active controller.
            if (_raceManager != null &&
                (!RC_Cheat_RemoveDoubleInputThingy || Stage.World.EnumerateActiveComponents<SWFComponent>().FirstOrDefault().Input.HasActiveController))
            {
                CarControllerBase carController = _raceManager.GetPlayerCarController();

                if (carController != null)
                {
                    // Acts only when no remaining touch is still valid. For example, {3: true}
                    // blocks the release, while an empty dictionary allows it.
                    if(HasNoValidTouch())
                    {
                        // With nothing pressed, the car keeps accelerating only in MAIN_RACE after
                        // the race has started; in other modes or before the start, acceleration
                        // stops.
                        carController.AccelatingPressed = (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.MAIN_RACE
                        && _raceManager.RaceStarted) ? true : false;

                        _pedalAssetRight.SetIsUp(true);
                        _pedalAssetLeft.SetIsUp(true);
                    }
                }
            }

            if (sender.GetType() != typeof(Stage) && sender.GetType() != typeof(RacingHUD))
                return;

            if (_isPanning)
            {
                _isPanning = false;
            }
        }

        /// <summary>
        /// Returns true for an empty dictionary or when every value is false, and false as soon as
        /// any value is true.
        /// </summary>
        private bool HasNoValidTouch()
        {
            foreach (var item in _validTouch)
            {
                if (item.Value)
                {
                    return false;
                }
            }
            return true;
        }

        protected void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent)
        {
            _lastPos = touchEvent.LocalPos;
        }

        /// <summary>
        /// The pedals are only animated when autopilot is off, or when the current race's row
        /// disables auto drive. The IsPedalRight setting shows one pedal and hides the other. The
        /// map is realigned in every case.
        /// </summary>
        protected void ChangePedalSide()
        {
            if (!_autopilotActivated || (_raceManager.RaceInformations.Item3 != null && !_raceManager.RaceInformations.Item3.AutoDriveEnabled))
            {
                if (_gameSettings.SavedSettings.IsPedalRight)
                {
                    _pedalAssetRight.AnimateIn();
                    _pedalAssetLeft.AnimateOut();
                }
                else
                {
                    _pedalAssetLeft.AnimateIn();
                    _pedalAssetRight.AnimateOut();
                }
            }

            AlignMap();
        }

        protected void OnHowToPlay()
        {
            ShowHowToPlaySlides(true);
        }

        /// <summary>
        /// Music resumes only if it was paused and the race is not sitting in pause mid-race. For
        /// example, started and in pause gives (false || false), so the music stays silent until
        /// OnRaceResume.
        /// </summary>
        private void OnFocusGained()
        {
            if ((!_raceManager.RaceInPause || !_raceManager.RaceStarted) && _musicPaused && _audioGlobalActorComponent != null)
            {
                _musicPaused = false;
                _audioGlobalActorComponent.StartAction("Unpause_Global_Racing");
            }
        }

        /// <summary>
        /// Restores the pause button's icon over its back icon, unpauses the music and clears
        /// RaceInPause. Before the start, it also resumes the countdown and the automatic tap
        /// timer.
        /// </summary>
        protected void OnRaceResume()
        {
            if (_buttonPause != null)
            {
                (_buttonPause.additionalContent as DisplayObjectContainer).GetChildByName("icon").Visible = true;
                (_buttonPause.additionalContent as DisplayObjectContainer).GetChildByName("backIco").Visible = false;
            }

            if (_musicPaused && _audioGlobalActorComponent != null)
            {
                _musicPaused = false;
                _audioGlobalActorComponent.StartAction("Unpause_Global_Racing");
            }

            _raceManager.RaceInPause = false;
            if (!_raceManager.RaceStarted)
            {
                _countdownAnim.Resume();
                _tapMeDelayedAuto?.Resume();
            }            
        }

        /// <summary>
        /// Before OnQuitRace, the quit is recorded against the current racing config as a loss.
        /// That step is skipped when there is no progression or no current config.
        /// OnQuitRace(false) runs in every case.
        /// </summary>
        protected void OnRaceQuit()
        {
            if (_musicPaused && _audioGlobalActorComponent != null)
            {
                _audioGlobalActorComponent.StartAction("Unpause_Global_Racing");
            }

            RacingProgression racingProgression = Game.Utils.Extensions.GameExt.GetRacingProgression(Ixtarex.Engine.GameApplication.Instance.World);

            // INFO: Lose a race if quitted
            if (racingProgression != null && racingProgression.__CurrentRacingConfig != null)
            {
                // Racing Cost Start
                var raceInformations = _raceManager.RaceInformations;
                // The race cost and last unlocked index are read before raceState is set to Quit.
                // GetCostForRace takes the race information by ref, hence the local copy.
                Game.Utils.TokenTables.BaseTokenTable costToUnlockRace = racingProgression.GetCostForRace(ref raceInformations);
                int lastRaceUnlocked = racingProgression.GetLastRaceIndexUnlocked(racingProgression.__CurrentRacingConfig.chapterId);
                // End

                racingProgression.__CurrentRacingConfig.raceState = RacingProgression.RacingConfig.RaceState.Quit;
                // A reward is collected with 0 and null for the quit race.
                racingProgression.CollectRaceReward(0, null);
                TrackingRacingResult(costToUnlockRace, racingProgression, lastRaceUnlocked);
            }

            OnQuitRace(false);
        }

        /// <summary>
        /// Sends a racingCompletion event describing a loss. The status, finish rank, times, lap
        /// time and trophies are all 0, and the car, track, chapter, race index, mode, rank, tier,
        /// lap count, power rating and balances are filled from the live race.
        /// </summary>
        private void TrackingRacingResult(Game.Utils.TokenTables.BaseTokenTable costToUnlockRace, RacingProgression racingProgression, int lastRaceUnlocked)
        {
            // Analytics are only recorded for permanent and special-event access modes; any other mode sends
            // nothing.
            if (_raceManager.RacingModeRules.racingAccess == RacingProgression.RacingAccess.Permanent || _raceManager.RacingModeRules.racingAccess == RacingProgression.RacingAccess.SpecialEvent)
            {
                var ddnaComp = DDNA.Instance as GameDDNAComponent;
                int? blueprintBalance = (GameDll.World)?.GetInventoryProfile()?.GetToken(Constants.BLUEPRINT_CURRENCY);
                var car = _raceManager.GetPlayerCarController();
                GameEvent id = (new GameEvent("racingCompletion"))
                    .AddPlayerProgress(Stage.World.GetPlayerProfile())
                    .AddParam("playerCarID", car.CarId)
                    .AddParam("racetrackID", _raceManager.RaceInformations.Item3.TrackID.Data.Id)
                    .AddParam("raceChapter", _raceManager.RaceInformations.Item1.RaceChapterID)
                    .AddParam("raceNumber", _raceManager.RaceInformations.Item3.Index)
                    .AddParam("raceStatus", 0) // 0 if a loss
                    .AddParam("raceMode", _raceManager.RacingModeRules.racingMode.ToString())
                    .AddParam("carRank", car.CarInfo.Rank)
                    .AddParam("carTier", car.CarInfo.Tier)
                    .AddParam("numberofLaps", _raceManager.RacingModeRules.nbLap)
                    .AddParam("playerBestLapTime", 0) // Will always be 0 for now since we don't have laps
                    .AddParam("trophyEarned", 0) // Will always be 0 for now since we don't have Trophy progression
                    .AddParam("researchpointsAmount", 0) // Doesn't exist anymore
                    .AddParam("replayFlag", lastRaceUnlocked > _raceManager.RaceInformations.Item3.Index ? 1 : 0)
                    .AddParam("raceEntry", costToUnlockRace.FirstOrDefault()?.Amount ?? 0)
                    .AddParam("blueprintName", "")
                    .AddParam("blueprintAmount", 0)
                    .AddParam("researchpointBalance", blueprintBalance ?? 0)
                    .AddParam("playerFinishRank", 0)
                    .AddParam("carPR", GameMath.RoundInt(car.CarInfo.Stats.ToPowerRating()))
                    .AddParam("playerTime", 0)
                    .AddParam("aiTime", 0)
                    .AddParam("offRoadTracker", car.OffRoadTracker?.WithMaxLength(510)) // Off road tracker
                    .AddParam("autoDriveTime", car.CurrentTotalProgress > 0 ? car.TotalProgressWithAutoPilotActived / car.CurrentTotalProgress : 0f);
                // Special events also report fuel, event score and event research-point balances.
                // Each is null when no inventory profile is available.
                if (_raceManager.RacingModeRules.racingAccess == RacingProgression.RacingAccess.SpecialEvent)
                {
                    var inventory = (GameDll.World)?.GetInventoryProfile();
                    int? energyBalance = inventory?.GetToken(Constants.CURRENCYID_FUEL);
                    int? eventPointBalance = inventory?.GetToken(Constants.CURRENCYID_SE_SCORE);
                    int? eventResearchPointBalance = inventory?.GetToken(Constants.CURRENCYID_SE_BPMURCIELAGO);
                    id.AddParam("eventEnergyBalance", energyBalance).AddParam("eventPointBalance", eventPointBalance).AddParam("eventResearchPointBalance", eventResearchPointBalance);
                }
                ddnaComp.RecordEvent(id);
            }
        }

        /// <summary>
        /// Ends this race as a replay, stops listening for popup display and waits for the next
        /// scene through OnLevelLoaded.
        /// </summary>
        private void OnPopupReplay()
        {
            OnQuitRace(true);
            Root.PopupManager.OnPopupPostShown -= PopupPostShown;
            Stage.World.LoadedScene += OnLevelLoaded;
        }

        /// <summary>
        /// Unlike OnRaceQuit, quitting from the popup records no Quit state or analytics and only
        /// ends the race.
        /// </summary>
        private void OnPopupQuit()
        {
            OnQuitRace(false);
        }
    }
}
