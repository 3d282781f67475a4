/*
 * Drives the racing HUD each frame and lays it out on resize. Advance applies a queued menu-room
 * customization once and turns a finished start-screen task into either a tutorial dialog or the
 * next race phase. Once the race manager is ready, it refreshes the speed, time, position, map
 * markers, speedometer and drag-race gear cues from the player's car and engine. OnResize places
 * the HUD pieces against LocalViewport and ends with AlignMap and AlignDragRaceHud. DrawNameCar
 * attaches name plates to cars and records them in _carNamesGo and _carNames, which Advance
 * empties in a drag race after 4 seconds of race time; SetFastValue writes this class's fields by
 * numeric token.
 */
using Game;
using Game.Components;
using Game.Components.Gameplay.Animations;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Settings;
using Game.Data;
using Game.Data.Generic.Cells;
using Game.Data.Racing;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Animations;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Components.Racing;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus;
using UserInterface.Menus.Racing.Components;
using UserInterface.Popups;
using UserInterface.Popups.NewRaceEndPopup;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static Game.Components.Gameplay.MiniGames.racing.CarEngineV2;
using UserInterface.Menus.Racing;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, Ixtarex.Aspects.IFastAccess
    {
        [Debug("Racing")]
        private static bool RC_Cheat_RemoveDoubleInputThingy { get; set; } = false;

        /// <summary>
        /// Per-frame update. dt is not read; every step is driven by race manager state and by
        /// fields set elsewhere. There are three independent stages: a pending customization, a
        /// finished start-screen task, and the HUD refresh while the race manager is ready.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            // Set true on every call, so nothing in this method ever turns it off.
            NeedsAdvance = true;

            // _setMenuRoomCustomization is a one-shot request. It is applied for the current car's
            // data id and then cleared, so it runs on a single frame. If GetCustomizationProfile
            // returns null, the ?. skips the apply, but the request is still cleared.
            if (_setMenuRoomCustomization != null)
            {
                Stage.World.GetCustomizationProfile()?.ApplyAllCustomization(_raceManager.currentConfig.cars.Data.Id, _setMenuRoomCustomization);
                _setMenuRoomCustomization = null;
            }

            // The task is polled rather than awaited. IsCompleted is also true for faulted or
            // cancelled tasks. The field is cleared first, so this block runs once per task.
            if (_startScreenTask?.IsCompleted == true)
            {
                _startScreenTask = null;
                //search for a start race screen dialog chapter

                DialogChapter c = _raceManager.RaceInformations.Item1.DialogTablecRef?.Where(d => d.RaceID == _raceManager.RaceInformations.Item3.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.TutorialRaceStart).FirstOrDefault();
                // c is the first entry in the race's dialog table whose RaceID matches Item3's
                // RaceID and whose trigger is TutorialRaceStart. A null table also yields null
                // through the ?. and falls to the else branch.
                if (c != null)
                {
                    // Contains looks for a list entry exactly equal to the accelerate id; the
                    // Select then rewrites that text inside every entry. The new list is stored
                    // back on the chapter object taken from the table, so the change stays on that
                    // chapter.
                    if (_greaseSettings.SavedSettings.UseMouseKeyboardControl && (c.BodyID != null && c.BodyID.Contains("tutorial.TUT_RACE_ACCELERATE")))
                    {
                        c.BodyID = c.BodyID.Select(x => x.Replace("tutorial.TUT_RACE_ACCELERATE", "tutorial.TUT_RACE_ACCELERATE_CLICK")).ToList();
                    }
                    // The dialog is opened under Root, and the phase is not advanced here, unlike
                    // the else branch.
                    _dialogManager.LoadNewChapterDialog(Root, c);
                }
                else
                {
                    //there is no chapter to launch so need to move 
                    _raceManager.GoToNextPhase();
                }
            }

            // The labels, maps, speedometer and drag-race cues below are touched only once the
            // race manager reports ready; before that the HUD keeps whatever it last showed.
            if (_raceManager.IsReady)
            {
                // The engine may be null; later uses of it are guarded by ?. or by an explicit
                // engine != null check.
                CarEngineV2 engine = _raceManager.GetPlayerCarController().CarRMPEngine;
                // The live labels change only between race start and finish, so after the finish
                // they keep their final values.
                if (_raceManager.RaceStarted && !_raceManager.RaceFinished)
                {
                    // The unit key defaults to kilometres. Settings are fetched from the
                    // application here on each frame, separately from the cached _greaseSettings
                    // field.
                    string unitLabel = "race.race_KPH";
                    GreaseSettingsComponent greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
                    if (greaseSettings != null && greaseSettings.SavedSettings.IsImperialSystem == true)
                    {
                        unitLabel = "race.race_MPH";
                    }
                    // The AUTO text replaces the speed only when autopilot is both activated and
                    // allowed. The unit label is blanked so that only the localized AUTO text
                    // shows.
                    if (_autopilotActivated && _canAutopilot)
                    {
                        _speedLabel.Text = "";
                        _speedValue.Text = "race.AUTO".LocString();
                    }
                    else
                    {
                        // The on-screen speed is shown unchanged for imperial units and divided by
                        // 0.621371 (miles per kilometre) otherwise, then rounded to a whole
                        // number. For example, 60 becomes 96.56, shown as 97.
                        _speedLabel.Text = unitLabel.LocString();
                        //display speed in mph or kph
                        _speedValue.Text = Math.Round(greaseSettings.SavedSettings.IsImperialSystem == true ? _raceManager.GetPlayerCarController().GetSpeedOnScreen() : _raceManager.GetPlayerCarController().GetSpeedOnScreen() / 0.621371F).ToString();
                    }

                    // Update time
                    float time = _raceManager.GetPlayerCarController().GetTimeToShow();
                    // Outside StayInZone the value is milliseconds, formatted as a minutes timer.
                    // In StayInZone the same value is a fraction printed as a percentage against
                    // minScoreToReach: 0.5 with a target of 0.75 prints "Stay In Zone : 50 / 75
                    // %".
                    if (_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.StayInZone)
                    {
                        _timeObject = Time.FromMilliseconds(time);
                        _timeBoxLabel.Text = TextUtilities.GetMachineTimer(_timeObject, TextUtilities.TimeType.Minutes);
                    }
                    else
                    {
                        _timeBoxLabel.Text = $"Stay In Zone : {time * 100} / {_raceManager.RacingModeRules.minScoreToReach * 100} %";
                    }
                    // Update position
                    _positionlabel.HtmlText = $"<span class='bigText'>{_raceManager.GetCarPosition(_raceManager.GetPlayerCarController())}/{_raceManager.GetNbCarRacing()}</span> {"menu.POSITION".LocString()}";

                    // Update minimap pos
                    if (_racingMiniMap != null)
                    {
                        // Marker index i stands for the i-th car in GetCars order. Only one map is
                        // fed: the minimap takes precedence when both exist.
                        int iCar = 0;
                        foreach (CarControllerBase car in _raceManager.GetCars())
                        {
                            _racingMiniMap.UpdatePosition(iCar, car.GameObject.WorldPosition);
                            ++iCar;
                        }
                    }
                    else if (_racingLineMap != null)
                    {
                        int ii = 0;
                        foreach (CarControllerBase car in _raceManager.GetCars())
                        {
                            // Each car's total progress is divided by the lap count before being
                            // passed on. For example, a progress of 1.5 with nbLap 3 passes 0.5.
                            _racingLineMap.UpdatePosition(ii, car.CurrentTotalProgress / _raceManager.RacingModeRules.nbLap);
                            ii++;
                        }
                    }
                }

                // Update speedometer info
                if (_speedometer == null && RaceManager.Rc_ShowSpeedometer)
                {
                    // The speedometer is created lazily on the first ready frame on which the
                    // static Rc_ShowSpeedometer switch is on, even before the race starts. Nothing
                    // here removes it if the switch is later turned off.
                    createSpeedometer();
                }

                if (_speedometer != null)
                {
                    // The int cast truncates instead of rounding like the speed label, so 96.9
                    // shows as 96 here.
                    _speedometer.Speed = (int)_raceManager.GetPlayerCarController().GetSpeedOnScreen();
                    _speedometer.RPM = engine?.RPM ?? 0;
                    _speedometer.Gear = engine?.CurrentGear ?? 0;

                    // A missing engine reads as Invalid, like the 0 fallbacks above.
                    GearState g = engine?.GetGearState() ?? GearState.Invalid;
                    // _lastGearState2 only drives the shift-zone display. It is updated only
                    // during the RacingGameplay phase, so a change seen in another phase is
                    // applied again once that phase begins.
                    if (_lastGearState2 != g)
                    {
                        if ((_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingGameplay))
                        {
                            // change zone display and update color LEDs
                            if (engine.RangeRPMToShiftTonextGear.Count >= 3)
                            {
                                // With at least three thresholds, the first three values and
                                // MaxRPM define the shift zone, and any further entries are
                                // ignored. With fewer than three, the else branch calls
                                // hideRPMZone with false and draws no zone.
                                _speedometer.hideRPMZone(true);
                                _speedometer.changeShiftingZone(engine.RangeRPMToShiftTonextGear[0], engine.RangeRPMToShiftTonextGear[1], engine.RangeRPMToShiftTonextGear[2], engine.MaxRPM);
                            }
                            else
                            {
                                _speedometer.hideRPMZone(false);
                            }

                            _lastGearState2 = g;
                        }
                    }
                }

                // Update DragRace informations
                if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace && engine != null && !_raceManager.RaceFinished)
                {
                    // These cues update only in the RacingGameplay phase after the start. The
                    // enclosing check already guarantees a non-null engine for the engine calls
                    // below.
                    if (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingGameplay && _raceManager.RaceStarted)
                    {
                        // After more than 4000 ms of player race time, the name plates built by
                        // DrawNameCar are torn down. Emptying both lists makes this a one-time
                        // cleanup, because the Count check fails on later frames.
                        if (_raceManager.GetPlayerCarController().TotalTimeInMilliseconds > 4000) // 4s display the carnames
                        {
                            if (_carNamesGo.Count > 0)
                            {
                                foreach (GameObject tempGameObj in _carNamesGo)
                                {
                                    tempGameObj.Enabled = false;
                                    tempGameObj.Destroy();
                                }
                                // Each bitmap was bound as a plate texture in DrawNameCar. The
                                // plates are destroyed first, and then their bitmaps are cleared
                                // and disposed.
                                foreach (BitmapData tempBitMapData in _carNames)
                                {
                                    tempBitMapData?.Clear();
                                    tempBitMapData?.Dispose();
                                }
                                _carNames.Clear();
                                _carNamesGo.Clear();
                            }
                        }

                        // _lastGearState is the drag-race copy of the last gear state, separate
                        // from _lastGearState2. Colours and tints are changed only on a state
                        // change, so a steady state does no work here.
                        CarEngineV2.GearState currentState = engine.GetGearState();
                        if (_lastGearState != currentState)
                        {

                            if (_speedometer != null)
                            {
                                _speedometer.UpdateColors(currentState);
                            }

                            if (_gearUpImg != null)
                            {
                                // GearState is tested as bit flags. The order sets priority:
                                // a great or good shift zone gives green, which outranks a bad shift zone,
                                // which outranks over speed (too late to shift up).
                                if ((currentState & CarEngineV2.GearState.GreatShiftUpZone) != 0 || (currentState & CarEngineV2.GearState.GoodShiftUpZone) != 0)
                                {
                                    _gearUpImg.Tint(0xFF00, 75); // green
                                }
                                else if ((currentState & CarEngineV2.GearState.BadShiftZone) != 0) // a bit dark green for mistake
                                {
                                    _gearUpImg.Tint(0x88F7B2, 75); // dark green
                                }
                                else if ((currentState & CarEngineV2.GearState.OverSpeedNeedGearUp) != 0) // red
                                {
                                    _gearUpImg.Tint(0xFF0000, 75);
                                }
                                else
                                {
                                    // None of the tested flags is set, so the tint is removed.
                                    _gearUpImg?.ClearColorTransform();
                                }
                            }

                            if (_gearDownImg != null)
                            {
                                // Gear-down turns green only for UnderSpeedNeedGearDown, whatever
                                // other bits are set.
                                if ((currentState & CarEngineV2.GearState.UnderSpeedNeedGearDown) != 0)
                                {
                                    _gearDownImg.Tint(0xFF00, 75); // green
                                }
                                else
                                {
                                    _gearDownImg?.ClearColorTransform();
                                }
                            }




                            // Recorded after the tints are applied. If a gear image is null, the
                            // state is still recorded and is not applied to that image later.
                            _lastGearState = currentState;
                        }

                        // Visibility is recomputed every frame, outside the change check. Gear-up
                        // hides at MaxGear and gear-down hides at gear 0.
                        _gearUpImg.Visible = engine.CurrentGear != engine.MaxGear;
                        _gearDownImg.Visible = engine.CurrentGear != 0;
                    }
                }
            }
        }

        #region Screen Management
        /// <summary>
        /// Lays out the HUD against LocalViewport after the base resize. _timeBox is read here but
        /// not placed, so its position must already be current when this runs.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            Rectangle rect = LocalViewport;

            // The HUD's anchor bounds take the whole viewport, and the danger overlay is stretched
            // to cover it.
            AnchorBounds = rect;
            _dangerScreen.Width = rect.Width;
            _dangerScreen.Height = rect.Height;

            // Brake, accelerate and slow-down visuals share one spot: centred horizontally and 32
            // px below the time box. Centering is left + half the width - half the element: with a
            // viewport at X 0 and 1920 wide, a 400-wide visual gets X = 960 - 200 = 760.
            _brakeVisual.X = rect.X + rect.Width * 0.5f - _brakeVisual.AnchorBounds.Width * 0.5f;
            _brakeVisual.Y = _timeBox.Y + _timeBox.AnchorBounds.Height + 32;

            _accelerateVisual.X = rect.X + rect.Width * 0.5f - _accelerateVisual.AnchorBounds.Width * 0.5f;
            _accelerateVisual.Y = _timeBox.Y + _timeBox.AnchorBounds.Height + 32;

            _slowDownVisual.X = rect.X + rect.Width * 0.5f - _slowDownVisual.AnchorBounds.Width * 0.5f;
            _slowDownVisual.Y = _timeBox.Y + _timeBox.AnchorBounds.Height + 32;

            // Both track text animations are centred vertically and then raised by 100 px; their X
            // is not changed here.
            _raceTrackTextAnim.Y = rect.Y + rect.Height * 0.5f - _raceTrackTextAnim.AnchorBounds.Height * 0.5f - 100;
            _raceTrackTextTimeAnim.Y = rect.Y + rect.Height * 0.5f - _raceTrackTextTimeAnim.AnchorBounds.Height * 0.5f - 100;

            if (_introRaceDataDisplayer != null)
            {
                // Pinned to the viewport's left edge, with its bottom 40 px above the bottom edge.
                _introRaceDataDisplayer.X = LocalViewport.X;
                _introRaceDataDisplayer.Y = LocalViewport.Y + LocalViewport.Height - _introRaceDataDisplayer.Height - 40;
            }

            // Tap me
            if (_tapMe != null)
            {
                _tapMe.Resize();
            }

            // Speedometer
            if (_speedometer != null)
            {
                // Placed 50 px in from the left edge, with its bottom flush with the viewport
                // bottom.
                _speedometer.X = LocalViewport.X + 50;
                _speedometer.Y = LocalViewport.Y + LocalViewport.Height - _speedometer.AnchorBounds.Height;
            }
            // Map and drag-race placement run last. AlignMap reads _buttonPause's position, which
            // this method does not set.
            AlignMap();
            AlignDragRaceHud();
        }

        /// <summary>
        /// Places whichever map exists. The line map sits 32 px from the left edge, 5 px below the
        /// pause button.
        /// </summary>
        private void AlignMap()
        {
            // Line map
            if (_racingLineMap != null)
            {
                _racingLineMap.X = LocalViewport.X + 32;
                _racingLineMap.Y = _buttonPause.Y + _buttonPause.Height + 5;
            }
            // RacingMiniMap (minimap of the track that displays the cars)
            if (_racingMiniMap != null)
            {
                // When IsPedalRight is true the minimap goes at the left edge, otherwise at the
                // right, inset by the track's XOffset. Its bottom sits YOffset above the viewport
                // bottom. For example, with a width of 1920, a 300-wide map and an XOffset of 20,
                // the right-side X is 1920 - 300 - 20 = 1600.
                if (_gameSettings.SavedSettings.IsPedalRight == true)
                    _racingMiniMap.X = LocalViewport.X + _racingMiniMap.CurrentTrack.XOffset;
                else
                    _racingMiniMap.X = LocalViewport.X + LocalViewport.Width - _racingMiniMap.AnchorBounds.Width - _racingMiniMap.CurrentTrack.XOffset;
                _racingMiniMap.Y = LocalViewport.Y + LocalViewport.Height - _racingMiniMap.AnchorBounds.Height - _racingMiniMap.CurrentTrack.YOffset;
            }

        }

        /// <summary>
        /// Only drag races place these controls; in other modes they are left untouched. The gas
        /// button sits on the right edge, 70 px above the bottom, and the two gear images sit 30 px
        /// in from either side.
        /// </summary>
        private void AlignDragRaceHud()
        {
            if (_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                _dragRaceGazBtn.X = LocalViewport.X + LocalViewport.Width - _dragRaceGazBtn.Width;
                _dragRaceGazBtn.Y = LocalViewport.Height - _dragRaceGazBtn.Height - 70;

                _gearDownImg.X = LocalViewport.X + 30;
                _gearDownImg.Y = LocalViewport.Height - _gearDownImg.Height;

                _gearUpImg.X = LocalViewport.X + LocalViewport.Width - _gearUpImg.Width - 30;
                // Gear-up takes the same Y as gear-down, computed from the gear-down image's
                // height, so both sit on one row.
                _gearUpImg.Y = LocalViewport.Height - _gearDownImg.Height;
            }

        }

        #endregion

        #region Car names
        /// <summary>
        /// Builds a name plate above a car: it loads the plate mesh as a child of the car, renders
        /// a text panel into a bitmap, and binds that bitmap as the mesh's diffuse texture. It
        /// returns the plate on success and null when the mesh fails to load or the material is not
        /// found. In that second case the plate is already in _carNamesGo.
        /// </summary>
        private GameObject DrawNameCar(CarControllerBase carController)
        {
            GameObject billboard = GameObject.CreateFromFile(Stage.World, "3d/Menus/Mesh/carName.tx", carController.GameObject, "carName");

            if (billboard != null)
            {
                Game.Data.Cars.Car carData = carController.CarInfo.Data;
                ContainerControl container = new ContainerControl();
                container.Width = 200;
                container.Height = 200;

                // The player shows the profile's empire name and opponents a localized label. A
                // null profile or an empty name falls back to the default empire name on the next
                // line.
                string playerName = carController.IsPlayer ? Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile(Game.GameDll.World)?.EmpireName : "menu.OPPONENT".LocString();

                playerName = String.IsNullOrEmpty(playerName) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : playerName;

                // The text has two lines: the driver name, then the brand name and the car's short
                // name separated by a bar.
                Textfield text = new Textfield
                {
                    TextColor = 0xFFFFFF,
                    Multiline = true,
                    WordWrap = false,
                    Align = TextFormatAlign.CENTER,
                    VAlign = TextFormatVAlign.CENTER,
                    AntiSpillType = AntiSpillType.None,
                    Width = 200,
                    Height = 200,
                    Filters = UserInterface.Config.TextColors.BlackShadowRace,
                    FontSize = 15,
                    FontName = "Raleway_SemiBoldItalic",
                    Text = $"{playerName}\n{carData.BrandID.GameData.Data.Name.LocString()} | {carData.ShortName.LocString()}"
                };
                // Index 7 is counted from the start of the whole text, which begins with the
                // driver name line.
                if (carData.ShortName == "cars.MASER_QUATTRO_SHORT")
                {
                    //Insert a space to attempt to fix mirroring 
                    text.Text = text.Text.Insert(7, " ");
                }
                text.BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode.Normal;
                container.AddChild(text);

                // The bitmap is larger than the 200x200 container and is cleared before drawing,
                // so no stale pixels remain around the text.
                BitmapData temp = new BitmapData(250, 250, true);

                temp.Clear();
                temp.Draw(container);

                // The plate sits 1.7 units above the car's origin. It is added to _carNamesGo
                // before the material lookup, so Advance's cleanup destroys it even if texturing
                // fails.
                billboard.LocalPosition = new Vector3(0, 1.7f, 0);
                _carNamesGo.Add(billboard);
                if (billboard != null)
                {
                    IEnumerable<Component> materials = billboard.GetChildByName("Materials")?.AllComponents;
                    // The material is found through the "Materials" child and the name
                    // "_1_-_Default". A missing child or material gives null, and the bitmap is
                    // then released below.
                    MaterialComponent material = materials?.Where(c => c.Name == "_1_-_Default").FirstOrDefault() as MaterialComponent;
                    if (material != null)
                    {
                        IMaterialParameter materialParam = material.Material.GetParameter("DiffuseSampler");
                        // Only on this path is the bitmap kept in _carNames. It stays alive as the
                        // plate's texture until Advance's cleanup disposes it.
                        materialParam.SetValueTexture(temp.TextureHandle);
                        _carNames.Add(temp);

                        // Billboard
                        BillboardComponent tempBillboardComponent = billboard.AddComponent<BillboardComponent>();
                        tempBillboardComponent.Type = BillboardComponent.TypeEnum.UpOnly;
                        tempBillboardComponent.Orientation = BillboardOrientation.TowardCamera;
                        tempBillboardComponent.Front = new Vector3(-1, 0, -1);


                        return billboard;
                    }
                }

                // Reached when no material took the texture; nothing else holds the bitmap, so it
                // is released here.
                temp?.Clear();
                temp?.Dispose();
                temp = null;
            }

            return null;
        }
        #endregion


        #region Fast access
        /// <summary>
        /// This class's tokens start at 86; SetFastValue here handles 86 through 176.
        /// </summary>
        int Ixtarex.Aspects.IFastAccess.FA_TokenStart => 86;
        /// <summary>
        /// Sets one field by token. A nonzero level forwards to the base class with the level
        /// reduced by one, so level 0 means this class. Each case casts value to the field's type,
        /// so a boxed value of another type throws InvalidCastException.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
            else switch (token)
                {
                    // Token 86 goes through the TimeLabelTint property, while 87 writes
                    // _timeLabelTint directly and skips whatever that property does.
                    case 86:
                        TimeLabelTint = (float)value;
                        break;
                    case 87:
                        _timeLabelTint = (float)value;
                        break;
                    case 88:
                        _isPanning = (bool)value;
                        break;
                    case 89:
                        _isRaceOver = (bool)value;
                        break;
                    case 90:
                        _isCustomizationApply = (bool)value;
                        break;
                    case 91:
                        PilotMesh = (string)value;
                        break;
                    case 92:
                        PilotBone = (string)value;
                        break;
                    case 93:
                        GazBtnImg = (string)value;
                        break;
                    case 94:
                        GearDownImg = (string)value;
                        break;
                    case 95:
                        GearUpImg = (string)value;
                        break;
                    case 96:
                        // Tokens 96 to 112 replace HUD controls, tweens and the time object. The
                        // replaced controls are not re-laid out until the next OnResize.
                        _lastPos = (Vector2)value;
                        break;
                    case 97:
                        _labelContainerBumpAnim = (Tween)value;
                        break;
                    case 98:
                        _labeContainerlColorAnim = (Tween)value;
                        break;
                    case 99:
                        _timeBox = (ContainerControl)value;
                        break;
                    case 100:
                        _labelContainer = (ContainerControl)value;
                        break;
                    case 101:
                        _timeBoxLabel = (TextBase)value;
                        break;
                    case 102:
                        _footer = (ContainerControl)value;
                        break;
                    case 103:
                        _positionlabel = (TextBase)value;
                        break;
                    case 104:
                        _speedValue = (TextBase)value;
                        break;
                    case 105:
                        _speedLabel = (TextBase)value;
                        break;
                    case 106:
                        _lapValue = (TextBase)value;
                        break;
                    case 107:
                        _timeBoxAdded = (TextBase)value;
                        break;
                    case 108:
                        _speedometer = (SpeedometerV2)value;
                        break;
                    case 109:
                        _hudVisible = (bool)value;
                        break;
                    case 110:
                        _timeAddedTween = (Tween)value;
                        break;
                    case 111:
                        _dangerScreen = (Sprite)value;
                        break;
                    case 112:
                        _timeObject = (Time)value;
                        break;
                    case 113:
                        // Token 113 swaps the race manager that Advance, OnResize and
                        // AlignDragRaceHud read from.
                        _raceManager = (RaceManager)value;
                        break;
                    case 114:
                        _driftSpeedWarning = (DriftSpeedWarning)value;
                        break;
                    case 115:
                        _brakeVisual = (GenericFadableContent)value;
                        break;
                    case 116:
                        _accelerateVisual = (GenericFadableContent)value;
                        break;
                    case 117:
                        _slowDownVisual = (GenericFadableContent)value;
                        break;
                    case 118:
                        _pedalAssetLeft = (PedalAssetV3)value;
                        break;
                    case 119:
                        _pedalAssetRight = (PedalAssetV3)value;
                        break;
                    case 120:
                        _validTouch = (Dictionary<int, bool>)value;
                        break;
                    case 121:
                        _raceTrackTextAnim = (RaceTrackTextAnim)value;
                        break;
                    case 122:
                        _raceTrackTextTimeAnim = (RaceTrackTextAnim)value;
                        break;
                    case 123:
                        _buttonPause = (FancyButton)value;
                        break;
                    case 124:
                        _pauseScreen = (PauseScreen)value;
                        break;
                    case 125:
                        _dragRaceContainer = (ContainerControl)value;
                        break;
                    case 126:
                        _boostAccBar = (LabeledProgressBar)value;
                        break;
                    case 127:
                        _bossUIAnim = (string)value;
                        break;
                    case 128:
                        _menuRoomIntro = (MenuRoomComponent)value;
                        break;
                    case 129:
                        _menuRoomEnd = (MenuRoomComponent)value;
                        break;
                    case 130:
                        _endRaceDelay = (Tween)value;
                        break;
                    case 131:
                        // Token 131 replaces the task Advance polls. Setting it to a completed
                        // task makes the next Advance run the start-screen handling again.
                        _startScreenTask = (Task)value;
                        break;
                    case 132:
                        // Token 132 queues a customization that the next Advance applies once and
                        // then clears.
                        _setMenuRoomCustomization = (GameObject)value;
                        break;
                    case 133:
                        _introRaceDataDisplayer = (IntroRaceDataDisplayer)value;
                        break;
                    case 134:
                        _tapMe = (RaceTapToStart)value;
                        break;
                    case 135:
                        _tapMeDelayedAuto = (Tween)value;
                        break;
                    case 136:
                        _raceEndEvent = (CarControllerBase.PathCompletedEventArgs)value;
                        break;
                    case 137:
                        _cinematicManager = (CinematicManager)value;
                        break;
                    case 138:
                        _readyToReceivedInput = (bool)value;
                        break;
                    case 139:
                        _countdownAnim = (CountdownAnim)value;
                        break;
                    case 140:
                        _autoBoxLabel = (TextBase)value;
                        break;
                    case 141:
                        _autoBoxLabelAnim = (Tween)value;
                        break;
                    case 142:
                        _autoplayBox = (ContainerControl)value;
                        break;
                    case 143:
                        _gearDownImg = (BitmapBase)value;
                        break;
                    case 144:
                        _gearUpImg = (BitmapBase)value;
                        break;
                    case 145:
                        _dragRaceGazBtn = (BitmapBase)value;
                        break;
                    case 146:
                        _autoShakeDelay = (Tween)value;
                        break;
                    case 147:
                        _autoShake = (ShakeAnim)value;
                        break;
                    case 148:
                        // Tokens 148 and 149 set the two gear-state caches. A value that differs
                        // from the engine's state makes the next Advance redraw the matching
                        // indicators.
                        _lastGearState = (CarEngineV2.GearState)value;
                        break;
                    case 149:
                        _lastGearState2 = (CarEngineV2.GearState)value;
                        break;
                    case 150:
                        _lastStateAccBoost = (int)value;
                        break;
                    case 151:
                        _preventStartRace = (bool)value;
                        break;
                    case 152:
                        _shouldShowStartScreenOnClosePopup = (bool)value;
                        break;
                    case 153:
                        // Tokens 153 and 154 set the maps that Advance feeds and AlignMap places;
                        // a non-null minimap takes precedence over the line map.
                        _racingLineMap = (RacingLineMap)value;
                        break;
                    case 154:
                        _racingMiniMap = (RacingMiniMap)value;
                        break;
                    case 155:
                        _popupShown = (bool)value;
                        break;
                    case 156:
                        _greaseSettings = (GreaseSettingsComponent)value;
                        break;
                    case 157:
                        _musicPaused = (bool)value;
                        break;
                    case 158:
                        _dialogManager = (DialogManager)value;
                        break;
                    case 159:
                        _tutoRaceBrakeShown = (bool)value;
                        break;
                    case 160:
                        _tutoRaceSlowDownShown = (bool)value;
                        break;
                    case 161:
                        _popupDatEndRace = (PopupData)value;
                        break;
                    case 162:
                        _audioGlobalActorComponent = (AudioGlobalActorComponent)value;
                        break;
                    case 163:
                        _canAutopilot = (bool)value;
                        break;
                    case 164:
                        _autopilotActivated = (bool)value;
                        break;
                    case 165:
                        _canSpeedUp = (bool)value;
                        break;
                    case 166:
                        _speedUpActivated = (bool)value;
                        break;
                    case 167:
                        _autoModeButton = (Toggle)value;
                        break;
                    case 168:
                        _autoModeButtonAnim = (ButtonInAnim)value;
                        break;
                    case 169:
                        _autoModeSpeedButton = (Toggle)value;
                        break;
                    case 170:
                        _autoModeSpeedButtonAnim = (ButtonInAnim)value;
                        break;
                    case 171:
                        _autoModeSpeedButtonLabel = (TextBase)value;
                        break;
                    case 172:
                        // Tokens 172 and 173 replace the lists that DrawNameCar fills and Advance
                        // empties. An empty _carNamesGo skips the 4-second cleanup.
                        _carNames = (List<BitmapData>)value;
                        break;
                    case 173:
                        _carNamesGo = (List<GameObject>)value;
                        break;
                    case 174:
                        _boostLabel = (TextBase)value;
                        break;
                    case 175:
                        _popupMgr = (PopupManager)value;
                        break;
                    case 176:
                        _endRacePopup = (EndRacePopup)value;
                        break;
                    default:
                        // Any other token at this level throws.
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
        }
        #endregion

    }
}
