/*
 * Drives the racing HUD through the race's phases, from the pre-race setup to the end-race popup.
 * RaceReady builds the intro data panel, the tap-to-start control, the speedometer, either a line
 * map (drag race) or a mini map, and the drag-race controls, then advances the race manager's
 * phase. _raceManager_OnRacingPhaseChanged reacts to each new phase by showing the intro, a
 * dialog, the start screen, pedals or the countdown. When autopilot skips a phase or no dialog
 * exists, it calls GoToNextPhase itself. At the end cutscene it configures the end menu room, and
 * OnCinematicEndStart schedules the end-race popup partway into that cutscene. The
 * AsyncTaskSetCarRoot callbacks run as cars load into a menu room: each car's root animation clip
 * is set and frozen, and opponents get a paint preset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.VSS;
using UserInterface.Bridges;
using UserInterface.Menus.Racing;
using UserInterface.Popups;
using UserInterface.Tutorial;
using Game.Components.Gameplay.MiniGames.racing;
using Ixtarex.DeltaDNA;
using Game.Components.Gameplay.Animations;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Utils;
using Game.Data;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Data.Racing;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Rect = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Vector3 = Ixtarex.Engine.Vector3;
using UserInterface.Components.Racing;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using UserInterface.Widgets;
using UserInterface.Menus.EventMenu;
using Tween = Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Flash.Display;
using RaceEndPopup = UserInterface.Popups.RaceEndPopup;
using NewRaceEndPopup = UserInterface.Popups.NewRaceEndPopup;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, IFastAccess
    {
        /// <summary>
        /// Creates the gas button and the two gear buttons only in DragRace mode. In other modes
        /// this method leaves _dragRaceGazBtn unset, and the RacingPreGameplay branch relies on
        /// that null check.
        /// </summary>
        private void setupDragRaceHud()
        {
            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                _dragRaceGazBtn = new BitmapBase();
                _dragRaceGazBtn.Img = GazBtnImg;
                AddChild(_dragRaceGazBtn);
                // The gas button sits flush with the viewport's right edge, and its bottom edge
                // lies at the vertical middle of the viewport.
                _dragRaceGazBtn.X = LocalViewport.X + LocalViewport.Width - _dragRaceGazBtn.Width;
                _dragRaceGazBtn.Y = LocalViewport.Height / 2 - _dragRaceGazBtn.Height;

                _gearDownImg = new BitmapBase();
                _gearDownImg.Img = GearDownImg;
                _gearDownImg.Scale = new Vector3(1.5f,1.5f,1.5f);
                AddChild(_gearDownImg);
                _gearDownImg.X = LocalViewport.X + 30;
                _gearDownImg.Y = LocalViewport.Height - _gearDownImg.Height;

                _gearUpImg = new BitmapBase();
                _gearUpImg.Img = GearUpImg;
                _gearUpImg.Scale = new Vector3(1.5f, 1.5f, 1.5f);
                AddChild(_gearUpImg);
                _gearUpImg.X = LocalViewport.X + LocalViewport.Width - _gearUpImg.Width-30;
                // The gear-up button takes its Y from the gear-down button's height, so the two
                // buttons share one baseline. This matches because both use the same 1.5 scale.
                _gearUpImg.Y = LocalViewport.Height - _gearDownImg.Height;

                _gearDownImg.TouchTap += _gearDownImg_TouchTap;
                _gearUpImg.TouchTap += _gearUpImg_TouchTap;

                _dragRaceGazBtn.TouchBegin += _dragRaceGazBtn_Touchbegin;
                _dragRaceGazBtn.TouchEnd += _dragRaceGazBtn_TouchEnd;
                // All three controls start hidden. The gas button is made visible at
                // RacingPreGameplay.
                _gearDownImg.Visible = false;
                _gearUpImg.Visible = false;
                _dragRaceGazBtn.Visible = false;

                if (_speedometer != null)
                {
                    // Centres the speedometer horizontally. For example, viewport X 0, width 1920
                    // and anchor width 400 give 960 - 200 = 760.
                    _speedometer.X = LocalViewport.X + LocalViewport.Width * 0.5f - _speedometer.AnchorBounds.Width * 0.5f;
                }
            }
        }
        private void _raceManager_OnRacingPhaseChanged(object sender, RaceManager.RacingPhaseArgs e)
        {
            // Fetched once per phase change. It can be null, which both fade-hiding branches check
            // before use.
            var hudCommand = Stage.World.GetGlobalComponent<HUDCommandComponent>();
            
            switch (e.NewPhase)
            {
                case RaceManager.RacingPhase.RacingStartCutScene:
                    // Without autopilot, the cinematic stop and start-failed handlers are
                    // subscribed before the intro is shown, so either outcome is caught. With
                    // autopilot, the intro is skipped by advancing at once.
                    if (!_autopilotActivated)
                    {
                        _cinematicManager.CinematicStop += OnCinematicStop;
                        _cinematicManager.CinematicStartFailed += OnCinematicStarFailed;
                        _raceManager.RacingCamera.Main = true;
                        // The intro race-data panel is hidden only for races whose
                        // trophy-conditions Id is "Boss".
                        _introRaceDataDisplayer.Visible = _raceManager.RaceInformations.Item3.ListTrophyConditions.Id != "Boss";
                        ShowRaceIntro();
                    }
                    else
                    {
                        _raceManager.GoToNextPhase();
                    }
                    break;

                case RaceManager.RacingPhase.RacingDialog:
                    // Car customization is applied here and again at RacingPostCutScene. The second call
                    // covers runs that skip the intro phases.
                    SetUpRaceCarCustomization();
                    _audioGlobalActorComponent.StartAction("stop_race_intro_all");
                    // Picks the first dialog for this race tagged BeginRace, the pre-race intro
                    // dialog. With no dialog table or no match, the phase advances immediately.
                    var preRaceDialog = _raceManager.RaceInformations.Item1.DialogTablecRef?
                        .Where(d => d.RaceID == _raceManager.RaceInformations.Item3.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.BeginRace)
                        .FirstOrDefault();
                    if (preRaceDialog != null)
                    {
                        // In this branch nothing here calls GoToNextPhase, so advancing past the
                        // dialog is left to the dialog flow.
                        _dialogManager.LoadNewChapterDialog(Root, preRaceDialog);
                    }
                    else
                    {
                        _raceManager.GoToNextPhase();
                    }
                    break;

                case RaceManager.RacingPhase.RacingPostCutScene:
                    _raceManager.RacingCamera.Main = true;
                    SetUpRaceCarCustomization();
                    _introRaceDataDisplayer.Visible = false;
                    // Autopilot skips the start screen by advancing straight to the next phase.
                    if (!_autopilotActivated)
                        ShowStartScreen();
                    else
                        _raceManager.GoToNextPhase();
                    break;

                case RaceManager.RacingPhase.RacingPreGameplay:
                    if(hudCommand != null)
                        hudCommand.HideFadeScreen(hudCommand.FadingTimeDefault);
                    // The speedometer setup is nested inside the gas-button check. Because the gas
                    // button exists only in drag races, this branch shows the speedometer only in
                    // drag races, even when Rc_ShowSpeedometer is set.
                    if (_dragRaceGazBtn != null)
                    {
                        _dragRaceGazBtn.Visible = true;
                        if (_speedometer != null && (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace || RaceManager.Rc_ShowSpeedometer))
                        {
                            _speedometer.Visible = true;
                            _speedometer.MaxSpeed = _raceManager.GetPlayerCarController().StatMaxSpeed;
                            // A car with no RPM engine gets a max RPM and max gear of 0 through
                            // the null-conditional fallback.
                            _speedometer.MaxRPM = _raceManager.GetPlayerCarController().CarRMPEngine?.MaxRPM ?? 0;
                            _speedometer.MaxGear = _raceManager.GetPlayerCarController().CarRMPEngine?.MaxGear ?? 0;
                        }
                    }
                    break;

                case RaceManager.RacingPhase.RacingTapToStart:
                    _tapMe.Visible = true;
                    // The show animation plays only when the autoplay box is not yet visible, so
                    // it runs once rather than on every entry to this phase.
                    if (_autoplayBox != null && !_autoplayBox.Visible)
                    {
                        PlayShowAutoButtonAnim();
                        _autoplayBox.Visible = true;
                    }
                    if (_canAutopilot && _autopilotActivated)
                    {
                        // With autopilot, a tap is simulated 2000 ms later through
                        // OnPretendWeClicked. The handle is kept in _tapMeDelayedAuto.
                        _tapMeDelayedAuto = Tween.DelayedCall(2000, OnPretendWeClicked);
                    }
                    // Pedals apply only to touch control, and IsPedalRight picks the side. Since
                    // && binds tighter than ||, a pedal shows outside drag races when autopilot is
                    // off, or when the race exists with AutoDriveEnabled false. For example,
                    // autopilot on with AutoDriveEnabled true keeps both pedals hidden.
                    if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
                    {
                        if (_gameSettings.SavedSettings.IsPedalRight)
                        {
                            _pedalAssetRight.Visible = _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace &&
                                                       (!_autopilotActivated || _raceManager.RaceInformations.Item3 != null &&
                                                       !_raceManager.RaceInformations.Item3.AutoDriveEnabled);
                            if (_pedalAssetRight.Visible)
                            {
                                _pedalAssetRight.AnimateIn();
                            }
                            _pedalAssetLeft.Visible = false;
                        }
                        else
                        {
                            _pedalAssetRight.Visible = false;
                            _pedalAssetLeft.Visible = _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace &&
                                                       (!_autopilotActivated ||
                                                        _raceManager.RaceInformations.Item3 != null &&
                                                       !_raceManager.RaceInformations.Item3.AutoDriveEnabled);
                            if (_pedalAssetLeft.Visible)
                            {
                                _pedalAssetLeft.AnimateIn();
                            }
                        }
                    }
                    else
                    {
                        _pedalAssetRight.Visible = false;
                        _pedalAssetLeft.Visible = false;
                    }
                    break;

                // The fade screen is hidden again here as well as at RacingPreGameplay, in case
                // that phase was not reached.
                case RaceManager.RacingPhase.RacingGameplay:
                    if (hudCommand != null)
                        hudCommand.HideFadeScreen(hudCommand.FadingTimeDefault);
                    // The countdown starts only once gameplay begins, after the fade screen has
                    // been asked to hide.
                    LaunchCountDown();
                    break;

                case RaceManager.RacingPhase.RacingEndCutScene:
                    // The end-room configuration is applied before its clip, loader callback and
                    // overrides are set below.
                    _menuRoomEnd.ApplyConfiguration();
                    
                    var racingProgression = GameApplication.Instance.World.GetRacingProgression();
                    // The cutscene clip depends on whether the trophies include Gold (first place). A missing
                    // progression or config counts as a loss.
                    string raceResultClip = (racingProgression?.__CurrentRacingConfig != null && racingProgression.__CurrentRacingConfig.raceTrophies.HasFlag(RacingProgression.RaceProg.RaceTrophy.Gold)) ? "race_finish" : "race_finish_lose";
                    
                    _menuRoomEnd.ClipAnimationCamera = raceResultClip;
                    // Registers the player car at loader index 0 with its colour preset and car
                    // id, so AsyncTaskSetCarRootAnimPlayer handles it once loaded.
                    SetLoaderAnimCallback(_menuRoomEnd, 0, raceResultClip, _raceManager.GetPlayerCarController().ColorPreset, _raceManager.GetPlayerCarController()?.CarInfo?.Data?.CarID);
                    var overrideCars = new Dictionary<string, string>();
                    // The animated-car loader is always overridden with the current config's car
                    // model. The background loader is overridden only when the race defines a
                    // cutscene decor.
                    overrideCars.Add(VisualLoaderDefinitions.AnimatedCarLoader, _raceManager.currentConfig.cars.Data.ModelPath);

                    var raceCutsceneDecor = _raceManager.RaceInformations?.Item1?.RaceCutsceneDecor;
                    if (!string.IsNullOrEmpty(raceCutsceneDecor))
                    {
                        overrideCars.Add(VisualLoaderDefinitions.BackgroundLoader, raceCutsceneDecor);
                    }
                    
                    // Subscribed before ShowMenuRoom so the cutscene's start is not missed.
                    // OnCinematicEndStart removes this subscription itself.
                    _menuRoomEnd.CinematicManager.CinematicStart += OnCinematicEndStart;

                    ClearValidTouches();
                    _menuRoomEnd.ShowMenuRoom(overrideCars,"", false);
                    break;
            }
        }

        /// <summary>
        /// Delayed callback used by autopilot at RacingTapToStart. It triggers the same continue
        /// path as a real tap.
        /// </summary>
        private void OnPretendWeClicked(object sender)
        {
            _tapMe.OnTapToContinue();
        }

        private void OnCinematicEndStart(object sender, CinematicManager.CinematicEventArgs e)
        {
            // Unsubscribing first means a later cinematic start on the same manager does not
            // schedule the end sequence again.
            _menuRoomEnd.CinematicManager.CinematicStart -= OnCinematicEndStart;
            float cutsceneLength = e.Cutscene.CinematicLength;
            // CinematicLength is multiplied by 1000 for the delay, so the end sequence starts 40%
            // of the way in. For example, a 10 s cutscene gives 10 * 1000 * 0.4 = 4000.
            _endRaceDelay = Tween.DelayedCall(cutsceneLength*1000*0.4f, OnShowEndSequence);
        }
        
        private void OnShowEndSequence(object sender)
        {
            OnCinematicFinished(null, null);
        }
        
        /// <summary>
        /// Picks the post-race dialog by trigger id: 2 when the trophies are nonzero and not just
        /// Completition, otherwise 3. If a dialog is found the popup is built but not shown here,
        /// so the dialog flow must show _popupDatEndRace.
        /// </summary>
        private void OnCinematicFinished(object sender, EventArgs e)
        {
            // Traced: trophies of Gold give a nonzero value that is not Completition, so the
            // trigger is 2. Trophies of exactly Completition, or 0, give 3.
            var result = _raceManager.RaceInformations.Item1.DialogTablecRef?
                .Where(d => d.RaceID == _raceManager.RaceInformations.Item3.RaceID && (int)d.MomentTriggerID == ((int)_raceManager.Trophies != 0 && _raceManager.Trophies != RacingProgression.RaceProg.RaceTrophy.Completition ? 2 : 3))
                .FirstOrDefault();
            if (result != null)
            {
                _dialogManager.LoadNewChapterDialog(Root, result);
            }

            var raceEndPopupArgs = new RaceEndPopup.RaceEndPopupArgs(_raceEndEvent.hasWin, _raceEndEvent.racingModeRules.racingMode, _raceManager.currentConfig);
            raceEndPopupArgs.PathCompletedsArg = _raceEndEvent;
            raceEndPopupArgs.Race = _raceManager.currentConfig.Race;
            // Uses the first AI's total time as the ghost time, or the element type's default when
            // the list is empty.
            raceEndPopupArgs.GhostTime = _raceEndEvent.AIsTotalTimeInMilliseconds.FirstOrDefault();
            raceEndPopupArgs.endCutscene = _menuRoomEnd;
            raceEndPopupArgs.trophies = _raceManager.Trophies;
            raceEndPopupArgs.raceManager = _raceManager;
            raceEndPopupArgs.currentEvent = _currentEvent;
           
            // Races with a non-empty SEId (special events) use EventEndRacePopup. All others use
            // the standard end-race popup.
            var popupResultType = !string.IsNullOrEmpty(_raceManager.currentConfig.SEId) ? typeof(EventEndRacePopup) : typeof(NewRaceEndPopup.EndRacePopup);

            _popupDatEndRace = new PopupData(popupResultType, raceEndPopupArgs);
            _popupDatEndRace.closeOnBackButton = true;
            if(result == null)
                Root.PopupManager.ShowPopup(_popupDatEndRace);
        }

        /// <summary>
        /// Called once the race is ready. It builds the HUD pieces in order and then advances the
        /// phase. At the end it removes the OnRaceReady subscription, so a later ready event does
        /// not rebuild the HUD.
        /// </summary>
        public void RaceReady()
        {
            Ixtarex.Engine.PlatformInfo.SafeAreaInsets s = Ixtarex.Engine.PlatformInfo.SafeArea;

            _introRaceDataDisplayer = new IntroRaceDataDisplayer(_raceManager.RaceInformations.Item1, _raceManager.RaceInformations.Item3, _raceManager);
            AddChild(_introRaceDataDisplayer);
            _introRaceDataDisplayer.AnchorBounds = new Rect(0, 0, _introRaceDataDisplayer.Width, _introRaceDataDisplayer.Height);
            _introRaceDataDisplayer.AnchorReference = AnchorReference.SafeArea;
            _introRaceDataDisplayer.HAnchor = HorizontalAnchor.Center;
            _introRaceDataDisplayer.VAnchor = VerticalAnchor.Bottom;
            // The last padding value follows the safe area's left inset.
            _introRaceDataDisplayer.Padding = new Borders(0, 0, 40, s.Left);
            // The chained assignment disables child input and hides the panel in one step. The
            // panel is made visible again at RacingStartCutScene for non-Boss races.
            _introRaceDataDisplayer.MouseChildren = _introRaceDataDisplayer.Visible = false;

            _tapMe = new RaceTapToStart(_raceManager.RaceInformations.Item3);
            // Tap-to-start is created non-interactive and hidden. It is shown at RacingTapToStart.
            _tapMe.MouseEnabled = _tapMe.MouseChildren = false;
            AddChild(_tapMe);
            _tapMe.Visible = false;
            // Puts the race audio into its pre-race section before the intro menu room is set up.
            _audioGlobalActorComponent.SetState("AE_ST_Race_Sections", "AE_ST_Race_Pre_Race");
            SetIntroMenuRoom();

            // Created here when either the flag is set or the race is a drag race.
            // setupDragRaceHud recentres it later for drag races.
            if (RaceManager.Rc_ShowSpeedometer || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
                createSpeedometer();

            // create mini map
            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                // Drag races get a line map placed 5 units below the pause button. Car names are
                // drawn for the player and the first AI car only.
                _racingLineMap = new RacingLineMap(_raceManager.RacingModeRules.nbCars, _raceManager);
                _racingLineMap.X = LocalViewport.X + 32;
                _racingLineMap.Y = _buttonPause.Y + _buttonPause.Height + 5;
                AddChild(_racingLineMap);
                _racingLineMap.MouseEnabled = _racingLineMap.MouseChildren = false;
                _racingLineMap.Visible = false;
                DrawNameCar(_raceManager.GetPlayerCarController());
                DrawNameCar(_raceManager.GetFirstAICarController());
            }
            else
            {
                // Other modes get a mini map sized to the track's map size. AlignMap positions it
                // after it is added to the display list.
                _racingMiniMap = new RacingMiniMap(_raceManager.RacingModeRules.nbCars, _raceManager, _raceManager.RaceInformations.Item3.Track.MapSize);
                AddChild(_racingMiniMap);
                AlignMap();
                _racingMiniMap.Visible = false;
                _racingMiniMap.MouseEnabled = _racingMiniMap.MouseChildren = false;
            }            

            Interactions.StateChanged(MenusTypes.RacingHUD, MenuInteractions.MenuStates.Shown);

            // Must run after createSpeedometer, because it recentres _speedometer when one exists.
            setupDragRaceHud();
            // Shows CurrentLap + 1 over the lap count. For example, CurrentLap 0 with nbLap 3
            // renders "1/3".
            _lapValue.HtmlText = "<span class='bigText'>" + (_raceManager.GetPlayerCarController().CurrentLap + 1) + "/" + _raceManager.RacingModeRules.nbLap + "</span> "
                                 + LocStringExtensions.LocString("menu.LAPS");
            _positionlabel.HtmlText = "<span class='bigText'>" + _raceManager.RacingModeRules.playerStartPosition + "/" + _raceManager.GetNbCarRacing() + "</span> "
                + LocStringExtensions.LocString("menu.POSITION");
            // Reset before the possible SetUpRaceCarCustomization call below.
            _isCustomizationApply = false;
            // A player simulation starts the race directly. Autopilot applies the customization
            // now. In every case the phase is advanced afterwards.
            if (_raceManager.IsPlayerSimulation == true)
            {
                StartRace();
            }else if (_autopilotActivated)
            {
                  SetUpRaceCarCustomization();
            }
            _raceManager.GoToNextPhase();

            UpdateTextColor();
            _raceManager.OnRaceReady -= OnRaceReady;
        }

        private void UpdateTextColor()
        {
            // SCARDesert is the only mode that gets the highlight colour on the time label.
            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.SCARDesert)
            {
                _timeBoxLabel.TextColor = 0x6BE4FF;
            }
            else
            {
                _timeBoxLabel.TextColor = 0xEAECF6;
            }

            // With the double negation removed, the position label gets the highlight colour when
            // the mode is Overtake, Showdown, CaptureTheFlag or Evolution.
            if (!(_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.Overtake
                && _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.Showdown
                && _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.CaptureTheFlag)
                || _raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.Evolution)
            {
                _positionlabel.TextColor = 0x6BE4FF;
            }
            else
            {
                _positionlabel.TextColor = 0xEAECF6;
            }
        }

        private void AsyncTaskSetCarRootAnimPlayer(VisualLoaderComponent.LoadedObject carLoaded) => AsyncTaskSetCarRootAnim(carLoaded, 0);
        private void AsyncTaskSetCarRootAnimOpponent1(VisualLoaderComponent.LoadedObject carLoaded) => AsyncTaskSetCarRootAnim(carLoaded, 1);
        private void AsyncTaskSetCarRootAnimOpponent2(VisualLoaderComponent.LoadedObject carLoaded) => AsyncTaskSetCarRootAnim(carLoaded, 2);
        private void AsyncTaskSetCarRootAnimOpponent3(VisualLoaderComponent.LoadedObject carLoaded) => AsyncTaskSetCarRootAnim(carLoaded, 3);

        /// <summary>
        /// idx 0 is the player car and 1 to 3 are opponents, matching the four wrapper callbacks
        /// above. It indexes _carRootLoaderData with that slot.
        /// </summary>
        private void AsyncTaskSetCarRootAnim(VisualLoaderComponent.LoadedObject carLoaded, int idx)
        {
            string animName = _carRootLoaderData[idx].AnimName;

            // Does nothing if the load was cancelled or the slot has no animation name.
            if (!carLoaded.CancellationTokenSource.IsCancellationRequested &&
                !string.IsNullOrEmpty(animName))
            {
                if (idx == 0)
                {
                    // The player car's object is stored for later customization. Opponents instead
                    // get a static paint preset looked up by ColorId.
                    _setMenuRoomCustomization = carLoaded.GameObject;
                }
                else
                {
                    if (_carRootLoaderData[idx].ColorId != null)
                    {
                        var customizationComponent = Stage.World.GetCustomizationProfile();

                        var staticPreset = customizationComponent?.GetStaticPreset(_carRootLoaderData[idx].ColorId);

                        if (staticPreset != null)
                        {
                            // Searches the car's "Materials" child for the two paint materials by
                            // name. Either one can reach Apply as null if it is not found.
                            var col = carLoaded.GameObject.GetChildByName("Materials", false)?.AllComponents;
                            var carPaintRefl =
                                col?.Where(c => c.Name == "CarPaintRefl").FirstOrDefault() as
                                    MaterialComponent;
                            var carPaintReflCustom =
                                col?.Where(c => c.Name == "CarPaintRefl_custom01").FirstOrDefault() as
                                    MaterialComponent;

                            staticPreset.Apply(carPaintRefl, carPaintReflCustom);

                        }
                    }
                }


                // The pilot mesh is attached under the first object matching PilotBone. CanSave is
                // set to false on the attached pilot object.
                var paintMarkerList = carLoaded.GameObject.FindObjects(PilotBone);
                var paintmarker = paintMarkerList.FirstOrDefault();

                if (paintmarker != null)
                {
                    var pilotGameObject = paintmarker.AddGameObjectFromFile(PilotMesh);
                    pilotGameObject.CanSave = false;
                }

                //Find CarRoot
                var carRootObj = carLoaded.GameObject;
                // Walks up from the loaded object, itself included, to the first ancestor named
                // "Car_Root". It ends as null when none exists.
                while(carRootObj != null && carRootObj.Name != "Car_Root")
                {
                    carRootObj = carRootObj.Parent;
                }

                if (carRootObj != null)
                {
                    var binderComponent = carRootObj.GetComponent<AnimationBinderComponent>();
                    // The animation binder is looked for on Car_Root first, then on its parent.
                    if(binderComponent == null)
                    {
                        binderComponent = carRootObj.Parent?.GetComponent<AnimationBinderComponent>();
                    }

                    if (binderComponent != null)
                    {
                        // Sets the slot's clip with time scale 0, time 0 and no looping, which
                        // holds the car on the clip's first frame.
                        binderComponent.CurrentClipName = animName;
                        binderComponent.TimeScale = 0;
                        binderComponent.TimeMS = 0;
                        binderComponent.Loop = false;
                    }
                }

                // Loads the light effects for this car with its id, whether or not a binder was
                // found.
                LoadVfxLights(carLoaded.GameObject, _carRootLoaderData[idx].CarId);
            }
        }
    }
}
