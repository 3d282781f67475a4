/*
 * Runs the racing HUD through a race. StartRace shows the in-race widgets and picks the pedal side
 * from saved settings. It then subscribes to the player car controller's lap, completion, action,
 * perfect-turn, warning-strip, ticking-clock and gear events, whose handlers drive text
 * animations, driving-signal visuals, the lap label and audio. OnRaceCompleted hides the widgets,
 * then either restarts for the next drag-race opponent or marks the race over and advances the
 * race manager's phase. SetUpRaceCarCustomization runs once; it paints the player and AI cars and
 * attaches LOD batching or ghost components, which OnQuitRace removes along with every handler
 * StartRace attached. The _hudVisible flag set by HideHud gates the driving-signal visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Concurrent;

using Ixtarex.Atlas;
using Ixtarex.VSS;
using Ixtarex.Engine;

using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Media;


using Game.Utils;
using Game.Utils.Extensions;
using Game.Online;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics._3D;
using Game.Data.Racing;
using Game.Components.PlayerProfile;
using Ixtarex.Sequences;
using Game.Components.Utils;
using UserInterface.Controls;
using System.Collections;
using Ixtarex.Aspects;
using EngineOnline;
using EngineOnline.Engine;
using Ixtarex.Util;
using System.IO.Pipes;
using UserInterface.Popups.NewRaceEndPopup;
using static Game.Components.Gameplay.MiniGames.racing.RaceManager;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, IFastAccess
    {
        #region LOGIC
        /// <summary>
        /// Tears down the race scene. When replay is false it also switches audio to the tycoon
        /// mode and loads the tycoon for the authenticated user; when true it only prepares a fade
        /// onto the next level.
        /// </summary>
        protected void OnQuitRace(bool replay = false)
        {
            // The menu room cut-scene object is re-enabled with saving turned off; the
            // null-conditional on Stage means nothing happens when there is no stage or no such
            // child.
            GameObject menuRoomParent = Stage?.World.Root.GetChildByName("MenuRoomCutScenes");
            if (menuRoomParent != null)
            {
                menuRoomParent.CanSave = false;
                menuRoomParent.Enabled = true;
            }

            // Removes the batching component that the customization callback in
            // SetUpRaceCarCustomization adds to the player's car model; each removal is guarded by
            // a presence check.
            GameObject carObj = _raceManager.GetPlayerCarController().GameObject.GetChildByName("CarRot", false)
                ?.GetChildByName("CarModel", false);
            if (carObj != null)
            {
                if (carObj.GetComponent<VehicleLod3UnitBatchingComponent>() != null)
                {
                    carObj.RemoveComponents<Game.Components.Graphics._3D.VehicleLod3UnitBatchingComponent>();
                }
            }

            // Strips the LOD3 collectors or ghost components that SetUpRaceCarCustomization
            // attached to each AI car model; only the set chosen by RC_ActiveLOD3Cars will be
            // present, and absent ones are skipped.
            foreach (var ai in _raceManager.GetAICarsController())
            {
                GameObject aiCarObj = ai.GameObject.GetChildByName("CarRot", false)
                    ?.GetChildByName("CarModel", false);
                if (aiCarObj != null)
                {
                    if (aiCarObj.GetComponent<VehicleLod3BatchingCollector>() != null)
                    {
                        aiCarObj.RemoveComponents<Game.Components.Graphics._3D.VehicleLod3BatchingCollector>();
                    }
                    if (aiCarObj.GetComponent<VehicleLod3GhostMaskCollector>() != null)
                    {
                        aiCarObj.RemoveComponents<Game.Components.Graphics._3D.VehicleLod3GhostMaskCollector>();
                    }
                    if (aiCarObj.GetComponent<GhostComponent>() != null)
                    {
                        aiCarObj.RemoveComponents<Game.Components.Graphics._3D.GhostComponent>();
                    }
                    if (aiCarObj.GetComponent<GhostMaskComponent>() != null)
                    {
                        aiCarObj.RemoveComponents<Game.Components.Graphics._3D.GhostMaskComponent>();
                    }
                }
            }

            // Name objects are disabled and destroyed before the name entries are cleared and
            // disposed; entries in _carNames may be null, hence the null-conditionals.
            foreach (var carName in _carNamesGo)
            {
                carName.Enabled = false;
                carName.Destroy();
            }

            foreach (var carName in _carNames)
            {
                carName?.Clear();
                carName?.Dispose();
            }

            // Emptying both lists after the loops means a second call finds nothing left to
            // destroy or dispose.
            _carNames.Clear();
            _carNamesGo.Clear();

            _raceManager.OnRacingPhaseChanged -= _raceManager_OnRacingPhaseChanged;
            // Falls back to the cached _endRacePopup when the popup on screen is not an
            // EndRacePopup, so its quit and replay handlers are detached either way.
            var endRacePopup = Root.PopupManager.CurrentPopup as EndRacePopup ?? _endRacePopup;
            if (endRacePopup != null)
            {
                endRacePopup.OnQuit -= OnPopupQuit;
                endRacePopup.OnReplay -= OnPopupReplay;
                _endRacePopup = null;
            }

            _buttonPause.TouchTap -= OnPause;

            // Detaching these handlers mirrors the subscriptions made in StartRace; the whole
            // block is skipped when the race manager has no player controller.
            CarControllerBase playerCarCtrl = _raceManager.GetPlayerCarController();
            if (playerCarCtrl != null)
            {
                playerCarCtrl.OnAFK -= PauseGame;

                GameObject childObj = playerCarCtrl.GameObject.GetChildByName("CarRot", false)?.GetChildByName("CarModel", false);
                if (childObj != null)
                {
                    CustomizationComponent customizationProfileComponent = Game.GameDll.World.GetCustomizationProfile();

                    customizationProfileComponent?.StopAllProjector(childObj);
                }

                playerCarCtrl.OnLapCompleted -= OnPathCompleted;
                playerCarCtrl.OnRaceCompleted -= OnRaceCompleted;
                playerCarCtrl.OnActionNeeded -= OnActionNeeded;
                playerCarCtrl.OnPerfectTurnFinished -= OnPerfectTurnFinished;
                playerCarCtrl.OnWarningStripTriggered -= TriggerWarningStrip;

                // Only the ticking-clock controller exposes OnTimeAdded, so this removal is
                // type-checked the same way as the subscription.
                if (playerCarCtrl is CarControllerTickingClock)
                {
                    (playerCarCtrl as CarControllerTickingClock).OnTimeAdded -= OnTimeAdded;
                }
                playerCarCtrl.CarRMPEngine.OnGearShifted -= OnGearShifted;
            }

            // Stops projectors on the cars loaded by the four end-menu loaders; a missing loader
            // or an empty LastObjectLoaded passes null to StopAllProjector.
            CustomizationComponent playerprofile = Game.GameDll.World.GetCustomizationProfile();
            playerprofile?.StopAllProjector(_menuRoomEnd.GetLoaderByName("AnimatedCarLoader")?.LastObjectLoaded);
            playerprofile?.StopAllProjector(_menuRoomEnd.GetLoaderByName("AnimatedCarLoader2")?.LastObjectLoaded);
            playerprofile?.StopAllProjector(_menuRoomEnd.GetLoaderByName("AnimatedCarLoader3")?.LastObjectLoaded);
            playerprofile?.StopAllProjector(_menuRoomEnd.GetLoaderByName("AnimatedCarLoader4")?.LastObjectLoaded);


            // The end menu room is hidden while it is still loading as well as when it is visible.
            if (_menuRoomEnd.Isvisible || _menuRoomEnd.IsLoading)
            {
                _menuRoomEnd.HideMenuRoom(false);
            }
            var hudComponent = Stage.World.GetGlobalComponent<HUDCommandComponent>();
            // ShowFadeScreen(0f) puts the fade up at once; the replay flag then decides whether
            // the fade carries onto the next level.
            hudComponent?.ShowFadeScreen(0f);
            hudComponent?.ShowFadeScreenOnNextLevel(replay);

            if (!replay)
            {
                _audioGlobalActorComponent?.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");

                Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(
                    Stage.World.GetAuthentication().FedId, true);
            }
        }

        /// <summary>
        /// Starts the race manager first, then shows the HUD and wires the player controller's
        /// events. OnQuitRace undoes these subscriptions.
        /// </summary>
        void StartRace()
        {
            _audioGlobalActorComponent?.SetState("AE_ST_Race_Sections", "AE_ST_Race_Start");

            _raceManager.StartRace();

            _timeBox.Visible = true;
            _buttonPause.Visible = true;
            _footer.Visible = true;
            // The autoplay box is never shown in drag races.
            if (_autoplayBox != null && _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace)
            {
                _autoplayBox.Visible = true;
            }
            // Touch pedals are shown only without mouse and keyboard control, and only on the side
            // chosen in the game settings; the other side is always hidden.
            if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
            {
                if (_gameSettings.SavedSettings.IsPedalRight)
                {
                    // Example: outside a drag race with autopilot off, the pedal shows. With
                    // autopilot on, it shows only if Item3 exists and its AutoDriveEnabled is
                    // false. If Item3 is null it stays hidden.
                    _pedalAssetRight.Visible = (_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace) && (!_autopilotActivated || (_raceManager.RaceInformations.Item3 != null && !_raceManager.RaceInformations.Item3.AutoDriveEnabled));
                    if (_pedalAssetRight.Visible)
                        _pedalAssetRight.AnimateIn();
                    _pedalAssetLeft.Visible = false;
                }
                else
                {
                    _pedalAssetRight.Visible = false;
                    _pedalAssetLeft.Visible = (_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace) && (!_autopilotActivated || (_raceManager.RaceInformations.Item3 != null && !_raceManager.RaceInformations.Item3.AutoDriveEnabled));
                    if (_pedalAssetLeft.Visible)
                        _pedalAssetLeft.AnimateIn();
                }
            }
            else
            {
                _pedalAssetLeft.Visible = false;
                _pedalAssetRight.Visible = false;
            }

            Game.Components.Gameplay.MiniGames.racing.CarControllerBase playerCarCtrl = _raceManager.GetPlayerCarController();
            if (playerCarCtrl != null)
            {
                // The speedometer is configured only while it is still hidden, so its limits are
                // set once. MaxRPM and MaxGear fall back to 0 when the car has no RPM engine.
                if (_speedometer != null && _speedometer.Visible == false && RaceManager.Rc_ShowSpeedometer)
                {
                    _speedometer.Visible = true;

                    _speedometer.MaxSpeed = playerCarCtrl.StatMaxSpeed;
                    _speedometer.MaxRPM = playerCarCtrl.CarRMPEngine?.MaxRPM ?? 0;
                    _speedometer.MaxGear = playerCarCtrl.CarRMPEngine?.MaxGear ?? 0;
                }

                playerCarCtrl.OnLapCompleted += OnPathCompleted;
                playerCarCtrl.OnRaceCompleted += OnRaceCompleted;
                playerCarCtrl.OnActionNeeded += OnActionNeeded;
                playerCarCtrl.OnPerfectTurnFinished += OnPerfectTurnFinished;
                playerCarCtrl.OnWarningStripTriggered += TriggerWarningStrip;

                if (playerCarCtrl is CarControllerTickingClock)
                {
                    (playerCarCtrl as CarControllerTickingClock).OnTimeAdded += OnTimeAdded;
                }
                playerCarCtrl.CarRMPEngine.OnGearShifted += OnGearShifted;
            }
            // Syncs the autopilot toggles to the current state. The speed-up toggle follows the
            // saved progression setting only while autopilot is on, and the label is refreshed
            // afterwards.
            if (_autoplayBox != null)
            {
                _autoModeButton.isOn = _autopilotActivated;
                // Passing the autopilot flag hides the pedals and driving signals while autopilot
                // drives.
                HideHud(_autopilotActivated);

                if (_autopilotActivated)
                {
                    RacingProgression racingCurrent = GameApplication.Instance.World.GetRacingProgression();
                    _autoModeSpeedButton.isOn = racingCurrent?.EnableAutoPilotSpeedUp ?? false;
                }
                else
                {
                    _autoModeSpeedButton.isOn = false;
                }
                UpdateSpeedLabel();
            }
            // A drag race opens with start feedback taken from the last gear state the engine
            // recorded. GreatShiftUpZone and GoodShiftUpZone get their own colour and text; any
            // other state falls to the miss case.
            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                Game.Components.Gameplay.MiniGames.racing.CarControllerBase ply = _raceManager.GetPlayerCarController();
                Color32 shiftColor = ply.CarRMPEngine.LastGearStateChanged switch
                {
                    CarEngineV2.GearState.GreatShiftUpZone => Color32.FromARGB(0xFF00FF00),
                    CarEngineV2.GearState.GoodShiftUpZone => Color32.FromARGB(0xFF88F7B2),
                    _ => Color32.FromARGB(0xFFFF0000)
                };
                string shiftText = ply.CarRMPEngine.LastGearStateChanged switch
                {
                    CarEngineV2.GearState.GreatShiftUpZone => LocStringExtensions.LocString("race.GreatStart"),
                    CarEngineV2.GearState.GoodShiftUpZone => LocStringExtensions.LocString("race.GoodStart"),
                    _ => LocStringExtensions.LocString("race.MissStart")
                };

                // The start message is displayed with a 2000 duration argument.
                _raceTrackTextAnim.StartAnim(shiftText, false, shiftColor, 2000f);
            }

        }

        /// <summary>
        /// "x3" requires the speed toggle to be both on and interactable; any other combination
        /// shows "x1".
        /// </summary>
        void UpdateSpeedLabel()
        {
            if (_autoModeSpeedButton.isOn && _autoModeSpeedButton.interactable)
                _autoModeSpeedButtonLabel.Text = "x3";
            else
                _autoModeSpeedButtonLabel.Text = "x1";
        }

        /// <summary>
        /// Ignored in drag races and whenever HideHud has hidden the HUD. Each case hides the
        /// signals that do not apply and shows or highlights the one that does.
        /// </summary>
        void OnActionNeeded(object sender, CarControllerBase.ActionNeededEventArgs e)
        {
            if (_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace && _hudVisible)
            {
                switch (e.action)
                {
                    // Nothing clears all three signals and removes the pedal highlight; Accelerate
                    // shows the accelerate signal and highlights both pedals.
                    case CarControllerBase.ActionNeededEventArgs.Action.Nothing:
                        _brakeVisual.Hide(350f);
                        _slowDownVisual.Hide(350f);
                        _accelerateVisual.Hide(350f);
                        _pedalAssetLeft.SetAnimHighLigth(false);
                        _pedalAssetRight.SetAnimHighLigth(false);
                        break;
                    case CarControllerBase.ActionNeededEventArgs.Action.Accelerate:
                        _slowDownVisual.Hide(350f);
                        _brakeVisual.Hide(350f);
                        _accelerateVisual.Show();
                        _pedalAssetLeft.SetAnimHighLigth(true);
                        _pedalAssetRight.SetAnimHighLigth(true);
                        break;
                    case CarControllerBase.ActionNeededEventArgs.Action.SlowDown:
                        // The slow-down tutorial dialog is attempted only once, because the flag
                        // is set before the lookup. If no chapter matches this race's ID and
                        // trigger, it is never tried again. When one is found, the race is paused
                        // and all signals are hidden.
                        if (!_tutoRaceSlowDownShown)
                        {
                            _tutoRaceSlowDownShown = true;

                            DialogChapter chap = _raceManager.RaceInformations.Item1.DialogTablecRef?.Where(d => d.RaceID == _raceManager.RaceInformations.Item3.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceSlowDown).FirstOrDefault();
                            if (chap != null)
                            {
                                _dialogManager.LoadNewChapterDialog(Root, chap);
                                _raceManager.RaceInPause = true;

                                _brakeVisual.Hide(350f);
                                _slowDownVisual.Hide(350f);
                                _accelerateVisual.Hide(350f);
                            }
                        }
                        break;
                    case CarControllerBase.ActionNeededEventArgs.Action.Brake:
                        // Brake tutorial works the same way, but the brake signal below is shown
                        // whether or not the dialog ran.
                        if (!_tutoRaceBrakeShown)
                        {
                            _tutoRaceBrakeShown = true;

                            DialogChapter chap = _raceManager.RaceInformations.Item1.DialogTablecRef?.Where(d => d.RaceID == _raceManager.RaceInformations.Item3.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceBrake).FirstOrDefault();
                            if (chap != null)
                            {
                                _dialogManager.LoadNewChapterDialog(Root, chap);
                                _raceManager.RaceInPause = true;
                            }
                        }
                        _slowDownVisual.Hide(350f);
                        _accelerateVisual.Hide(350f);
                        _brakeVisual.Show();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Suppresses turn feedback while autopilot is both activated and allowed; other turn
        /// states produce no text.
        /// </summary>
        void OnPerfectTurnFinished(object sender, CarControllerBase.PerfectTurnEventArgs e)
        {
            if (_autopilotActivated && _canAutopilot) return;

            if (e.State == CarControllerBase.PerfectTurnEventArgs.perfectTurn.perfect)
                _raceTrackTextAnim.StartAnim("PerfectTurn");
            else if (e.State == CarControllerBase.PerfectTurnEventArgs.perfectTurn.good)
                _raceTrackTextAnim.StartAnim("GoodTurn");
        }

        /// <summary>
        /// Only the activating edge of a warning strip shows the drift warning and plays the crash
        /// sound; deactivation does nothing here.
        /// </summary>
        void TriggerWarningStrip(object sender, CarControllerBase.WarningStripEventArgs e)
        {
            if (e.Active)
            {
                _driftSpeedWarning.Show();
                _audioGlobalActorComponent.StartAction("Play_sfx_race_crash_big");
            }
        }

        /// <summary>
        /// Stores the lap time and writes a one-based lap counter. For example, CurrentLap 0 with
        /// nbLap 3 shows "1/3".
        /// </summary>
        void OnPathCompleted(object sender, CarControllerBase.PathCompletedEventArgs e)
        {
            _timeObject = Time.FromMilliseconds(e.TimeInMilliseconds);

            _lapValue.HtmlText = $"<span class='bigText'>{e.CurrentLap + 1}/{_raceManager.RacingModeRules.nbLap}</span> {LocStringExtensions.LocString("menu.LAPS")}";
        }

        /// <summary>
        /// Skipped under active autopilot. Otherwise it bumps the time display and shows the
        /// floored seconds, so 4.7 becomes 4.
        /// </summary>
        void OnTimeAdded(object sender, CarControllerTickingClock.TimeAddedEventArgs e)
        {
            if (_autopilotActivated && _canAutopilot) return;

            BumpTime();
            _raceTrackTextTimeAnim.StartAnim(LocStringExtensions.LocString("menu.TICKINGCLOCK_SECONDS", GameMath.Floor(e.timeSec)), true);
        }


        /// <summary>
        /// In drag races, only upshifts give feedback text; downshifts and unlisted gear states
        /// show nothing.
        /// </summary>
        void OnGearShifted(object sender, CarEngineV2.ShiftGearEventArgs e)
        {
            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                if (e.upShift)
                {
                    switch (e.gearState)
                    {
                        case CarEngineV2.GearState.GoodShiftUpZone:
                            _raceTrackTextAnim.StartAnim(LocStringExtensions.LocString("race.GoodShift"), false, Color32.FromARGB(0xFF00FF00));
                            break;
                        case CarEngineV2.GearState.GreatShiftUpZone:
                            _raceTrackTextAnim.StartAnim(LocStringExtensions.LocString("race.GreatShift"), false, Color32.FromARGB(0xFF88F7B2));
                            break;
                        case CarEngineV2.GearState.BadShiftZone:
                            _raceTrackTextAnim.StartAnim(LocStringExtensions.LocString("race.BadShift"), false, Color32.FromARGB(0xFFFF0000));
                            break;
                    }
                }
            }

            // The gear sound plays in every mode, but only between race start and finish and only
            // if the player car has an audio actor.
            AudioActorComponent audioActor = _raceManager.GetPlayerCarController().GameObject.GetComponent<AudioActorComponent>();
            if (audioActor != null && _raceManager.RaceStarted && !_raceManager.RaceFinished)
            {
                audioActor.StartAction("Play_AE_Veh_Gear");
            }
        }

        void HideTimeAdded(object sender)
        {
            _timeBoxAdded.Visible = false;
        }
        /// <summary>
        /// Sets the _hudVisible flag that OnActionNeeded checks and animates only the pedal on the
        /// configured side. Showing the HUD again does not restore signals; they wait for the next
        /// action event.
        /// </summary>
        void HideHud(bool hide)
        {
            _hudVisible = !hide;
            if (_gameSettings.SavedSettings.IsPedalRight)
            {
                if (hide)
                {
                    _pedalAssetRight.AnimateOut();
                }
                else
                {
                    _pedalAssetRight.AnimateIn();
                }
                _pedalAssetLeft.Visible = false;
            }
            else
            {
                _pedalAssetRight.Visible = false;
                if (hide)
                {
                    _pedalAssetLeft.AnimateOut();
                }
                else
                {
                    _pedalAssetLeft.AnimateIn();
                }
            }
            if (hide)
            {
                //hide Engine signalisation
                _brakeVisual?.Hide(350f);
                _accelerateVisual.Hide(350f);
                _slowDownVisual?.Hide(350f);
                _pedalAssetLeft.SetAnimHighLigth(false);
                _pedalAssetRight.SetAnimHighLigth(false);
            }

        }

        /// <summary>
        /// Saves the completion args and hides every in-race widget and signal. A drag race with
        /// heats left then reloads for the next opponent and returns early, before the race is
        /// marked over.
        /// </summary>
        void OnRaceCompleted(object sender, CarControllerBase.PathCompletedEventArgs e)
        {
            _raceEndEvent = e;

            if (_racingLineMap != null)
            {
                _racingLineMap.Visible = false;
            }
            if (_racingMiniMap != null)
            {
                _racingMiniMap.Visible = false;
            }

            _timeBox.Visible = false;
            _buttonPause.Visible = false;
            _footer.Visible = false;
            if (_autoplayBox != null)
            {
                _autoplayBox.Visible = false;
            }
            _pedalAssetLeft.Visible = false;
            _pedalAssetRight.Visible = false;

            //resset 
            _brakeVisual.Hide(350f);
            _accelerateVisual.Hide(350f);
            _slowDownVisual.Hide(350f);
            _pedalAssetLeft.SetAnimHighLigth(false);
            _pedalAssetRight.SetAnimHighLigth(false);

            if (_gearDownImg != null && _gearUpImg != null)
            {
                _gearDownImg.Visible = false;
                _gearUpImg.Visible = false;
            }

            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                if (_speedometer != null)
                {
                    _speedometer.Visible = false;
                }

                CarControllerDragRace playerCtrl = _raceManager.GetPlayerCarController() as CarControllerDragRace;
                // A null controller yields a null IsAllRacesEnded, the negation stays null and ??
                // turns it into false, so a missing drag-race controller ends the race normally.
                if (!playerCtrl?.IsAllRacesEnded ?? false)
                {
                    // Sets up the opponent for the controller's current heat index, reinitialises
                    // the controller and rewinds to the pre-gameplay phase before calling
                    // RaceReady.
                    _raceManager.SetupDragRaceOpponent(playerCtrl.currentRaceIdx);
                    playerCtrl.ReInit();
                    _raceManager.ResetToPhase(RacingPhase.RacingPreGameplay);
                    RaceReady();
                    return;
                }
            }

            // Reached when the race is not a drag race or no heats remain; the flag is set before
            // the phase advances.
            _isRaceOver = true;
            _raceManager.GoToNextPhase();
        }

        /// <summary>
        /// Unsubscribes before Init, so one load event triggers Init exactly once.
        /// </summary>
        void OnLevelLoaded(object sender, EventArgs args)
        {
            Stage.World.LoadedScene -= OnLevelLoaded;

            Init();
        }

        /// <summary>
        /// Guarded by _isCustomizationApply, so repeated calls do nothing after the first.
        /// </summary>
        void SetUpRaceCarCustomization()
        {
            if (_isCustomizationApply)
                return;

            _isCustomizationApply = true;
            GameObject carObj = _raceManager.GetPlayerCarController().GameObject.GetChildByName("CarRot", false)
                    ?.GetChildByName("CarModel", false);
            // Customization is applied only when the car model is found. Its callback removes the
            // fade and attaches the batching component that OnQuitRace later strips.
            if (carObj != null) Stage.World.GetCustomizationProfile()?.ApplyAllCustomization(_raceManager.GetPlayerCarController().CarId, carObj, true, new Action(() =>
            {
                Stage.World.GetGlobalComponent<HUDCommandComponent>()?.HideFadeScreen(0f);
                carObj.GetOrAddComponent<VehicleLod3UnitBatchingComponent>();
            }));

            CustomizationComponent customizationProfileComponent = Stage.World.GetCustomizationProfile();

            //AI Colors
            foreach (var item in _raceManager.GetAICarsController())
            {
                // AI cars with an empty ColorPreset or an unknown preset keep their paint.
                if (!string.IsNullOrEmpty(item.ColorPreset))
                {
                    CustomizationComponent.MaterialPreset preset = customizationProfileComponent?.GetStaticPreset(item.ColorPreset);

                    if (preset != null)
                    {

                        // If CarRot is missing, the null-conditional short-circuits the whole
                        // chain to null; refs?.Count() > 0 is then false and no paint is applied.
                        IEnumerable<Component> refs = item.GameObject.GetChildByName("CarRot", false)
                            ?.GetChildByName("CarModel", false).GetChildByName("Materials", false)
                            ?.AllComponents;

                        if (refs?.Count() > 0)
                        {
                            // The preset is applied to the two materials found by name;
                            // FirstOrDefault yields null for a name that is not present.
                            MaterialComponent refMat = refs.Where(c => c.Name == "CarPaintRefl").FirstOrDefault() as MaterialComponent;
                            MaterialComponent refMatCustom = refs.Where(c => c.Name == "CarPaintRefl_custom01").FirstOrDefault() as MaterialComponent;

                            preset.Apply(refMat, refMatCustom);
                        }
                    }
                }

                //Lod & Ghost 
                if (_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace && _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DRIFT_RACE)
                {
                    GameObject carObjAi = item.GameObject.GetChildByName("CarRot", false)
                        ?.GetChildByName("CarModel", false);
                    if (RaceManager.RC_ActiveLOD3Cars)
                    {
                        if (carObjAi.GetComponent<VehicleLod3BatchingCollector>() == null)
                        {
                            // The batching collector is given the "LOD3_Vehicle" rule only when it
                            // is newly added; an existing collector keeps its rule.
                            var comp = carObjAi.AddComponent<VehicleLod3BatchingCollector>();
                            comp.RuleID = "LOD3_Vehicle";
                        }
                        carObjAi.GetOrAddComponent<VehicleLod3GhostMaskCollector>();
                    }
                    else
                    {
                        carObjAi.GetOrAddComponent<GhostComponent>();
                        carObjAi.GetOrAddComponent<GhostMaskComponent>();
                    }
                    // Writes 1 and then 0, so CollidingProgress ends at 0.
                    item.CollidingProgress = 1;
                    item.CollidingProgress = 0;
                }
            }

            // After customization, every car the race manager returns, player and AI alike, spawns
            // its VFX.
            List<CarControllerBase> carsCtrl = _raceManager.GetCars();
            carsCtrl.ForEach(x => x.spawnVfx());
        }

        #endregion
    }
}
