/*
 * Sets up and runs a racing mini-game on a spline track. OnStart waits for two data loaders, then
 * SetupConfig picks the race from transferred level data, from the current racing config, or from
 * the track that matches the current level, and derives rules, laps, car count and target times.
 * SetupSpline and AddCarController each register a WaitingEvent and load on worker tasks. A
 * background wait on all of those handles leads to OnCarsAndSplineLoaded, which runs the queued
 * completions, readies cars, camera and sounds, and raises OnRaceReady. Each frame OnUpdate moves
 * the cars and scores how close each AI is to the player, while phases step through the rule's
 * phase list.
 */
using BezierSolution;
using EngineOnline.Engine;
using Game.Components.CRM;
using Game.Components.Gameplay.Camera;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Graphics;
using Game.Components.Graphics._3D;
using Game.Components.Graphics.VFX;
using Game.Components.Level;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Components.Utils;
using Game.Data;
using Game.Data.Cars;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Diagnostic;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Gameplay.MiniGames.racing
{
    /// <summary>
    /// Scene component that owns the race's car controllers, spline, camera and trigger cursors,
    /// and drives them from Unity-style lifecycle callbacks.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Ixtarex.Engine.Component("MiniGames/Racing", false)]
    public class RaceManager : Component
    {
        #region Const Values
        /// <summary>
        /// 1 km/h is 1000/3600 m/s, so 215 km/h * 0.277778 gives about 59.72 m/s; ComputeStats uses
        /// this to turn the table's top speeds into m/s.
        /// </summary>
        public const float KmHToMSFactor = 0.277778f;
        /// <summary>
        /// Multiplying by this ratio turns kilometres (or km/h) into miles (or mph), e.g. 100 km/h
        /// gives about 62.1.
        /// </summary>
        public const float KmToKPH = 0.621371f;
        #endregion
        #region Public Variables
        /// <summary>
        /// Filled by ComputeStats with every car table entry, sorted by ascending TopSpeed.
        /// </summary>
        public List<Game.Data.Cars.Car> CarsList;
        /// <summary>
        /// Controllers are added only by the completion action in AddCarController, so this stays
        /// empty until the loads finish; RestartRace destroys their objects and clears it.
        /// </summary>
        private List<CarControllerBase> _cars = new List<CarControllerBase>();
        /// <summary>
        /// Set true at the end of OnCarsAndSplineLoaded, once cars, spline, camera and sounds are
        /// ready.
        /// </summary>
        [TemplateIgnore(true)]
        public bool IsReady { get; set; } = false;
        /// <summary>
        /// Assigned in the spline load continuation, so it is null until that load finishes; car
        /// completion actions and OnCarsAndSplineLoaded read its Spline.
        /// </summary>
        public SplineCreatorComponent SplineCreatorComponent { get; set; }
        #endregion
        #region Private Variables

        /// <summary>
        /// Cursors over the track's triggers, sorted by progress in the driving direction; built
        /// for the player car in AddCarController and advanced by CheckTriggers.
        /// </summary>
        private IOrderedEnumerable<WarningTurnTrigger> warningTurnTriggersOrdered;
        private IEnumerator<WarningTurnTrigger> _currentTrigger = null;
        private IEnumerator<RacingTrigger> _currentFAPRTrigger = null;
        private IEnumerator<RacingTrigger> _currentOIRTrigger = null;
        private IOrderedEnumerable<RacingTrigger> _warningTriggersFAPROrdered;
        private IOrderedEnumerable<RacingTrigger> _warningTriggersOIROrdered;
        /// <summary>
        /// Stored by its loader callback; SetupConfig runs only once both this and
        /// _racingProgression are non-null.
        /// </summary>
        private GameTleDataComponent _gameTleDataComponent;
        /// <summary>
        /// In the editor fallback this holds the last table car; SetupSpline later replaces it with
        /// the stat reference car fed to RaceSimulator.
        /// </summary>
        public PlayerProgressionComponent.CarInfo carInfoSimulator;

        /// <summary>
        /// Difficulty multiplier set in SetupConfig as 1 + SkillOffsetPercentage * MaxSkillOffset;
        /// it stays 1 in editor access or without a skill component.
        /// </summary>
        private float _offsetTime = 0;

        /// <summary>
        /// Both ranges read the GPVariable chosen by SetupRacingModeConfiguration, so they are
        /// valid only after that call.
        /// </summary>
        public float SpeedStartRange { get => _currentGPVariable.SpeedStartRange; }
        public float SpeedEndRange { get => _currentGPVariable.SpeedEndRange; }

        /// <summary>
        /// Candidate tuning sets; SetupRacingModeConfiguration picks the first whose
        /// RacingModeAffected flags include the current mode, else the first flagged Undefined.
        /// </summary>
        public List<GPVariable> GP_Variables { get; set; } = new List<GPVariable>();
        private GPVariable _currentGPVariable;

        /// <summary>
        /// Rebuilt on each SetupConfig call with the player car, chapter and race ids of the
        /// selected race.
        /// </summary>
        public Game.Components.Gameplay.MiniGames.Events.RaceConfig currentConfig;

        public float LoadSmooth { get; set; } = 0.25f;
        public float LoadScale { get; set; } = 5000f;

        /// <summary>
        /// Default threshold; ComputeStats copies it into _visualDriftingMinSpeed each time cars
        /// are loaded.
        /// </summary>
        private float _driftingMinSpeed = 40f;
        private float _visualDriftingMinSpeed;

        private RacingModeRules _racingModeRules;
        private RacingProgression _racingProgression;

        /// <summary>
        /// The default is overwritten in OnCreate with the fastest top speed in the car table;
        /// WorstSpeedKmH likewise gets the slowest.
        /// </summary>
        [Browsable(false)]
        public float BestSpeedKmH { get; set; } = 215;
        [Browsable(false)]
        public float WorstSpeedKmH { get; set; } = 125;
        /// <summary>
        /// SpeedRangeOfChange, the best/worst difference and SpeedRatio are all derived in
        /// ComputeStats; see the worked numbers there.
        /// </summary>
        [Browsable(false)]
        public float SpeedRangeOfChange { get; set; }
        [Browsable(false)]
        public float SpeedDifferenceBetweenBestSpeedAndWorseSpeed { get; set; }
        [Browsable(false)]
        public float SpeedRatio { get; set; }

        /// <summary>
        /// These six curves are filled by RaceSimulator.getCurveStats from the simulated reference
        /// and player runs in the spline continuation.
        /// </summary>
        private Curve carReferenceAccCurve;
        private Curve carReferenceSpeedCurve;
        private Curve carReferenceTimeCurve;
        private Curve carPlayerAccCurve;
        private Curve carPlayerSpeedCurve;
        private Curve carPlayerTimeCurve;

        /// <summary>
        /// Polled by OnUpdate, which calls RestartRace on the next frame and clears the flag.
        /// </summary>
        public bool NeedToRestartRace { get; set; } = false;
        public bool RaceStarted { get; set; } = false;
        public bool RaceFinished { get; set; } = false;
        private bool _raceInPause = false;
        /// <summary>
        /// The setter notifies the player car on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool RaceInPause
        {
            get => _raceInPause;
            set
            {
                _raceInPause = value;
                OnGamePauseChanged();
            }
        }
        public float LengthSpline { get; set; }
        public bool IsGoingForward { get; set; } = true;
        public Curve AccCurve { get => _currentGPVariable.AccCurve; }
        public Curve BrakingCurve { get => _currentGPVariable.BrakingCurve; }
        public float MinimumSpeedOffTheRoad { get => _currentGPVariable.MinimumSpeedOffTheRoad; }
        public float BrakingFactorOffTheRoad { get => _currentGPVariable.BrakingFactorOffTheRoad; }
        public float BrakingFactorOnTheRoad { get => _currentGPVariable.BrakingFactorOnTheRoad; }
        public Vector3 CarsScale { get => _currentGPVariable.CarsScale; }
        /// <summary>
        /// One handle per async load (spline, then each car) in registration order; the background
        /// wait in SetupConfig blocks on all of them, and OnCarsAndSplineLoaded clears the list
        /// afterwards.
        /// </summary>
        private List<WaitingEvent> _loadingEvent = new List<WaitingEvent>();
        public float OffsetTime { get => _offsetTime; }
        public event EventHandler<EventArgs> OnRaceReady;
        [TemplateIgnore(true)]
        public string CarId { get; set; } = "";
        private RacingProgression.RacingMode _currentRacingMode = RacingProgression.RacingMode.TickingClock;
        /// <summary>
        /// Set at the very start of SetupConfig, so the second loader callback in GetDataForCars
        /// does not run setup a second time.
        /// </summary>
        private bool _setupDone = false;

        /// <summary>
        /// Chapter, chapter progress and race; Item3 (the race) supplies mode, laps, opponents,
        /// spline path and reference car.
        /// </summary>
        private Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> _raceInformations = null;
        private DataToTransfert _dataToTransfert = null;
        #endregion

        #region Variables general
        /// <summary>
        /// Backing value for Rc_Cheat_EnableAutoPilot, kept static so the toggle outlives any one
        /// manager.
        /// </summary>
        private static bool rc_Cheat_EnableAutoPilot = false;

        #endregion

        #region Unity runtime

        /// <summary>
        /// Seeds the best/worst top speeds from the car table before any race data loads; Max and
        /// Min throw on an empty table.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            BestSpeedKmH = Game.Data.Cars.Cars.Table.Max(c => c.TopSpeed);
            WorstSpeedKmH = Game.Data.Cars.Cars.Table.Min(c => c.TopSpeed);
            // Paired with the unsubscribe in OnDestroy, so a destroyed manager no longer receives
            // resume notifications.
            World.AppResumed += World_AppResumed;
        }

        protected override void OnDestroy()
        {
            World.AppResumed -= World_AppResumed;
        }

        /// <summary>
        /// Only while the race is still in its loading phase does a resume clear the pause flag and
        /// run the loading debug hook.
        /// </summary>
        private void World_AppResumed()
        {
            if (_currentPhase == RacingPhase.RacingLoading)
            {
                RaceInPause = false;
                Rc_DebugLoading();
            }
        }


        /// <summary>
        /// The two loaders can complete in either order. Each callback stores its own result and
        /// calls SetupConfig only if the other result is already present and setup has not run, so
        /// setup happens once, right after whichever loader finishes last.
        /// </summary>
        private void GetDataForCars(PlayerProgressionComponent.CarInfo carInfo = null)
        {
            RacingProgression.SafeLoader.OnLoad(this, (RacingProgression racingProgression) =>
            {
                _racingProgression = racingProgression;
                if (_gameTleDataComponent != null && !_setupDone)
                {
                    SetupConfig(carInfo);
                }
            });

            GameTleDataComponent.SafeLoader.OnLoad(this, (GameTleDataComponent gameTle) =>
            {
                _gameTleDataComponent = gameTle;

                if (_racingProgression != null && !_setupDone)
                {
                    SetupConfig(carInfo);
                }
            });
        }

        /// <summary>
        /// Forwards the pause state to the player car; a null-conditional call, so it does nothing
        /// before the cars exist.
        /// </summary>
        private void OnGamePauseChanged()
        {
            GetPlayerCarController()?.OnGamePauseChanged();
        }

        #region Debug Info

        public void ClearDebuggerCarInfo()
        {
            foreach (var car in _cars)
            {
                car.ClearDebuggerInfo();
            }
        }

        #endregion

        /// <summary>
        /// Ranks only enabled cars by total progress, best first, and returns a 1-based place.
        /// Outside CatchUp the grid offset is removed first: a forward car that started at 0.9 has
        /// 0.1 subtracted, so a total of 1.1 ranks as 1.0, while a backward car has its
        /// StartProgress added back.
        /// </summary>
        public int GetCarPosition(CarControllerBase car)
        {
            var cars = RacingModeRules.racingMode == RacingProgression.RacingMode.CatchUp
                ? _cars.Where(c => c.GameObject.Enabled).OrderByDescending(c => c.CurrentTotalProgressForPosition)
                : _cars.Where(c => c.GameObject.Enabled).OrderByDescending(c => c.CurrentTotalProgressForPosition - (c.IsGoingForward ? 1f - c.StartProgress : -c.StartProgress));
            return cars.IndexOf(car) + 1;
        }

        /// <summary>
        /// Hides the scene behind a fade screen unless one is already showing or the game runs in
        /// the editor, then starts the data loaders that lead to SetupConfig.
        /// </summary>
        public override void OnStart()
        {
            var _hudCmd = World.GetGlobalComponent<HUDCommandComponent>();
            if (_hudCmd != null && !_hudCmd.IsFadeVisible() && !MainLoop.IsEditor)
            {
                _hudCmd.ShowFadeScreen(0);
                _hudCmd.ShowFadeScreenOnNextLevel(true);
            }
            GetDataForCars();
            OfflineStaticBatchingManager ofsbm = OfflineStaticBatchingManager.GetInstance();
            ofsbm.DeactivateBatchFile("Baked|Scenes|templates|actionphase_tycoon.bsm");
            // FXAA is keyed by this type's name, so the saved setting is applied here and OnStop
            // turns off the same key.
            FXAA.TrySetEnableFrom(GetType().Name, GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>().SavedSettings.EnableFXAA);
        }

        public override void OnStop()
        {
            base.OnStop();
            FXAA.TrySetEnableFrom(GetType().Name, false);
        }

        /// <summary>
        /// Runs any pending restart first, then moves every car, then updates the bump closeness of
        /// each AI car relative to the player.
        /// </summary>
        public override void OnUpdate()
        {

            if (NeedToRestartRace)
            {
                RestartRace();
                NeedToRestartRace = false;
            }

            // The low-FPS cheats swap the real frame time for a fixed 0.03 s, or 0.1 s with the
            // very-low flag, to test movement at coarse steps.
            var timeDelta = Rc_Cheat_DebugLowFPS ? (Rc_Cheat_DebugVeryLowFPS ? 0.1f : 0.03f) : World.DeltaTime.Seconds;
            foreach (var car in _cars)
            {
                if (IsPlayerSimulation && RaceStarted && !RaceFinished)
                {
                    // In player simulation the first car in the list is stepped at a fixed 0.02 s
                    // until RaceFinished within a single frame; later cars in that frame then take
                    // the normal branch, because the condition has become false.
                    while (!RaceFinished)
                        car.OnUpdateMove(0.02f);
                }
                else
                {
                    car.OnUpdateMove((float)timeDelta);
                    // Fast forward gives each car three moves per frame once the race has started.
                    if (Rc_Cheat_fastforward && RaceStarted)
                    {
                        car.OnUpdateMove((float)timeDelta);
                        car.OnUpdateMove((float)timeDelta);
                    }
                }
            }

            var carPlayer = GetPlayerCarController();
            // The bump rule is skipped in simulation and in drag races. Progress is treated as a
            // lap fraction in which 1 wraps to 0, so both directions check the plain distance and
            // the distance across the lap line.
            if (!IsPlayerSimulation && carPlayer != null && RacingModeRules != null && RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace)
            {
                //offset value for close cars bump rule
                float offsetForward = 12f / LengthSpline;
                // 12 and 16 spline length units are turned into progress fractions. With
                // LengthSpline 1200, offsetForward is 0.01 and offsetBackward about 0.0133.
                float offsetBackward = 16f / LengthSpline;
                foreach (var carAi in GetAICarsController())
                {
                    // Positive means the AI is ahead of the player on the lap. The result is 1
                    // when the cars overlap and falls to 0 at the edge of the range.
                    var distance = carAi.Progress - carPlayer.Progress;
                    float colliding = 0;

                    if (distance > 0)
                    {
                        if (distance < offsetForward)
                        {
                            // Example: an AI 0.005 ahead with offsetForward 0.01 gives colliding 1
                            // - 0.5 = 0.5.
                            colliding = 1f - (distance / offsetForward);
                        }
                        else if (distance - 1f > -offsetBackward)
                        {
                            //dans le cas de l'autre voiture entre /
                            //                                   x|
                            colliding = 1 - ((distance - 1f) / -offsetBackward);
                        }
                    }
                    else
                    {
                        // Example for the wrapped case: player at 0.998 and AI at 0.003 gives
                        // distance -0.995 and distance + 1 = 0.005, so colliding is 0.5 with
                        // offsetForward 0.01.
                        if (distance + 1f < offsetForward)
                        {
                            //dans le cas de l'autre voiture entre |
                            //                                     x\

                            colliding = 1f - ((distance + 1f) / offsetForward);
                        }
                        else if (-distance < offsetBackward)
                        {
                            //dans le cas de l'autre voiture entre \
                            //                                     x|
                            colliding = 1f - (-distance / offsetBackward);
                        }
                    }

                    // Cars beyond both ranges get 0, so a value left over from a previous frame
                    // never lingers.
                    carAi.CollidingProgress = colliding;
                }
            }
        }

        #endregion

        #region Race
        /// <summary>
        /// racingCamera is assigned in the spline continuation, so this must run after loading; it
        /// also takes the magnification and smoothing effects out of idle.
        /// </summary>
        public void StartRace()
        {
            RaceStarted = true;
            foreach (var car in _cars)
            {
                car.OnRaceStarted();
            }
            racingCamera.Main = true;
            var cems = racingCamera.GetComponent<CameraEffectMagnification>();
            if (cems != null)
            {
                cems.Idle = false;
            }
            var cesc = racingCamera.GetComponent<CameraEffectSmoothing>();
            if (cesc != null)
            {
                cesc.Idle = false;
            }
        }
        /// <summary>
        /// Only drag races have a pre-gameplay step, and only the player car receives it.
        /// </summary>
        public void StartPreGameplayPhase()
        {
            if (RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                GetPlayerCarController().OnStartPreGameplayPhase();
            }
        }

        /// <summary>
        /// Checks _currentRacingMode rather than RacingModeRules, and only CatchUp cars receive the
        /// countdown start.
        /// </summary>
        public void StartCountdown()
        {
            if (_currentRacingMode == RacingProgression.RacingMode.CatchUp)
            {
                foreach (var car in _cars)
                {
                    car.OnStartCountdown();
                }
            }
        }

        /// <summary>
        /// Only the player car is told the countdown is over, and it then rechecks whether
        /// autopilot should take over.
        /// </summary>
        public void CountdownDone()
        {
            foreach (var car in _cars)
            {
                if (car.IsPlayer)
                {
                    car.CountdownFinished = true;
                    car.CheckAutoPilotAfterCountdown();
                }
            }
        }

        /// <summary>
        /// Example with the GPVariable defaults 70 and 100 and top speeds 215 and 125: range 30,
        /// speed difference (215 - 125) * 0.277778 ≈ 25 m/s, so SpeedRatio ≈ 1.2. If every car has
        /// the same top speed, the divisor is 0 and the float result is infinite.
        /// </summary>
        public void ComputeStats()
        {
            _visualDriftingMinSpeed = _driftingMinSpeed;
            SpeedRangeOfChange = SpeedEndRange - SpeedStartRange;
            SpeedDifferenceBetweenBestSpeedAndWorseSpeed = (BestSpeedKmH * KmHToMSFactor) - (WorstSpeedKmH * KmHToMSFactor);
            SpeedRatio = SpeedRangeOfChange / SpeedDifferenceBetweenBestSpeedAndWorseSpeed;

            CarsList = Game.Data.Cars.Cars.Table.OrderBy(c => c.TopSpeed).ToList();
        }

        public void InitSounds()
        {
            foreach (var car in _cars)
            {
                car.InitSounds();
            }
        }

        public void StopSounds()
        {
            foreach (var car in _cars)
            {
                car.StopSounds();
            }
        }

        /// <summary>
        /// Advances each trigger cursor by at most one step per call and wraps to a fresh
        /// enumerator at the end. An empty trigger list leaves Current null, so that cursor is
        /// skipped from then on.
        /// </summary>
        public void CheckTriggers()
        {
            // Turn warnings move on as soon as the current one reports its distance reached.
            if (_currentTrigger != null && _currentTrigger.Current != null && _currentTrigger.Current.CheckDistance())
            {
                if (!_currentTrigger.MoveNext())
                {
                    _currentTrigger = warningTurnTriggersOrdered.GetEnumerator();
                    _currentTrigger.MoveNext();
                }
            }

            // A LapToTrigger of -1 fires on any lap; otherwise a trigger set for a lap other than
            // the player's current lap is passed over.
            if (_currentFAPRTrigger != null && _currentFAPRTrigger.Current != null && (_currentFAPRTrigger.Current.CheckDistance() || (_currentFAPRTrigger.Current.LapToTrigger != GetPlayerCarController().CurrentLap && _currentFAPRTrigger.Current.LapToTrigger != -1)))
            {
                if (!_currentFAPRTrigger.MoveNext())
                {
                    _currentFAPRTrigger = _warningTriggersFAPROrdered.GetEnumerator();
                    _currentFAPRTrigger.MoveNext();
                }
            }


            // In-range triggers are also skipped once the player is far outside their range or
            // they have already fired.
            if (_currentOIRTrigger != null && _currentOIRTrigger.Current != null && ((_currentOIRTrigger.Current.HasFarFromTheProgressRange() || _currentOIRTrigger.Current.CheckDistance() || _currentOIRTrigger.Current.AlreadyTriggered) || (_currentOIRTrigger.Current.LapToTrigger != GetPlayerCarController().CurrentLap && _currentOIRTrigger.Current.LapToTrigger != -1)))
            {
                if (!_currentOIRTrigger.MoveNext())
                {
                    _currentOIRTrigger = _warningTriggersOIROrdered.GetEnumerator();
                    _currentOIRTrigger.MoveNext();
                }
            }
        }

        /// <summary>
        /// Tears the race down and builds it again from the current configuration; the new cars and
        /// spline load asynchronously, as on first setup.
        /// </summary>
        [Verb]
        public void RestartRace()
        {
            RaceStarted = false;
            RaceFinished = false;
            World.GetGlobalComponent<VFXManager>()?.ClearAllVFXs();

            foreach (var car in _cars)
                car.GameObject.Destroy();
            _cars.Clear();

            // One-shot handler: RaceManager_OnRaceReady starts the race and then unsubscribes
            // itself, so the rebuilt race starts on its own once loading finishes.
            OnRaceReady += RaceManager_OnRaceReady;
            PlayerProgressionComponent.CarInfo carInfo = null;
            // A CarId that matches no table entry leaves carInfo null.
            if (CarId != string.Empty)
            {
                var car = Cars.Table.Where(c => c.Id == CarId).FirstOrDefault();
                if (car != null)
                    carInfo = new PlayerProgressionComponent.CarInfo(null, car as Game.Data.Cars.Car, true);
            }
            SetupConfig(carInfo);
            NeedToRestartRace = false;
        }

        #endregion
        #region CarControl

        /// <summary>
        /// Returns null until the car completion actions have run.
        /// </summary>
        public CarControllerBase GetPlayerCarController()
        {
            return _cars.Where(c => c.IsPlayer).FirstOrDefault();
        }

        public CarControllerBase GetFirstAICarController()
        {
            return _cars.Where(c => !c.IsPlayer).FirstOrDefault();
        }

        /// <summary>
        /// With checkEnabled, cars whose GameObject is disabled (such as waiting drag opponents)
        /// are left out.
        /// </summary>
        public List<CarControllerBase> GetAICarsController(bool checkEnabled = false)
        {
            return _cars.Where(c => !c.IsPlayer && (!checkEnabled || c.GameObject.Enabled)).ToList();
        }

        /// <summary>
        /// Enabled AIs plus one for the player, whether or not the player car is enabled.
        /// </summary>
        public int GetNbCarRacing()
        {
            return GetAICarsController(true).Count() + 1;
        }

        /// <summary>
        /// The descending bool sort puts the player first; LINQ ordering is stable, so the AIs keep
        /// their load order.
        /// </summary>
        public List<CarControllerBase> GetCars()
        {
            return _cars.OrderByDescending(c => c.IsPlayer).ToList();
        }

        private void ComputeStatsCar()
        {
            foreach (var car in _cars)
            {
                car.ComputeStats();
            }
        }

        #endregion
        #region RacingSetup
        /// <summary>
        /// Registered only by RestartRace and removed on first call, so later OnRaceReady events do
        /// not restart the race.
        /// </summary>
        private void RaceManager_OnRaceReady(object sender, EventArgs e)
        {
            RaceFinished = false;
            StartRace();
            OnRaceReady -= RaceManager_OnRaceReady;
        }

        public RacingModeRules RacingModeRules { get => _racingModeRules; set => _racingModeRules = value; }
        /// <summary>
        /// False whenever the progression or its current config is missing.
        /// </summary>
        public bool IsPlayerSimulation
        {
            get => _racingProgression?.__CurrentRacingConfig?.isPlayerSimulation ?? false;
        }
        public RacingProgression.RaceProg.RaceTrophy Trophies
        {
            get => _racingProgression?.__CurrentRacingConfig?.raceTrophies ?? default(RacingProgression.RaceProg.RaceTrophy);
        }

        List<Tuple<float, float, float, float, float>> _carPlayerResult = null; //time pos speed acc distToCircleEnd 
        public List<Tuple<float, float, float, float, float>> CarPlayerResult { get => _carPlayerResult; }
        List<Tuple<float, float, float, float, float>> _carReferenceResult = null;  //time pos speed acc distToCircleEnd 
        public List<Tuple<float, float, float, float, float>> CarReferenceResult { get => _carReferenceResult; }
        public RaceSimulator RaceSimulator { get; set; }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        Vector3 _startLinePosition = new Vector3();
        public Vector3 StartLinePosition
        {
            get => _startLinePosition;
            set => _startLinePosition = value;
        }
        public Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> RaceInformations
        {
            get => _raceInformations;
        }

        public Curve CarReferenceAccCurve { get => carReferenceAccCurve; set => carReferenceAccCurve = value; }
        public Curve CarReferenceSpeedCurve { get => carReferenceSpeedCurve; set => carReferenceSpeedCurve = value; }
        public Curve CarReferenceTimeCurve { get => carReferenceTimeCurve; set => carReferenceTimeCurve = value; }
        public CameraComponent RacingCamera { get => racingCamera; set => racingCamera = value; }
        public float BestTimePossible { get; set; }
        public Curve CarPlayerAccCurve { get => carPlayerAccCurve; set => carPlayerAccCurve = value; }
        public Curve CarPlayerSpeedCurve { get => carPlayerSpeedCurve; set => carPlayerSpeedCurve = value; }
        public Curve CarPlayerTimeCurve { get => carPlayerTimeCurve; set => carPlayerTimeCurve = value; }
        /// <summary>
        /// Replaced in the spline continuation by the track's starting line path, which may be
        /// null; a null or empty path skips the spawn.
        /// </summary>
        public string ElementToSpawnOnStartLine { get; set; } = "3d/SpecialEvent/Racing/StartingSign/starting_sign.tx";
        CameraComponent racingCamera;
        SkillComponent _skillComponent;

        /////////////////
        // Racing Mode //       
        /////////////////

        /// <summary>
        /// Setup the racing mode according to the racing mode in parameter or to current racing mode if none is given.
        /// </summary>
        /// <param name="racingMode"></param>
        public void SetupRacingModeConfiguration(RacingProgression.RacingMode racingMode = RacingProgression.RacingMode.Undefined)
        {

            // Undefined means keep _currentRacingMode. Each call creates a new RacingModeRules, so
            // callers set laps, car count and access afterwards.
            _racingModeRules = new RacingModeRules(racingMode == RacingProgression.RacingMode.Undefined ? _currentRacingMode : racingMode);
            // This relies on the RacingMode integer values lining up with the bit positions of
            // RacingModeFlags: a mode whose value is 3 becomes 1 << 3, the TickingClock flag.
            var currentFlagRacingMode = (GPVariable.RacingModeFlags)(1 << EnumExtensions.ToInt(_racingModeRules.racingMode));
            // The fallback is the first set flagged Undefined; if neither query matches,
            // _currentGPVariable is null.
            _currentGPVariable = GP_Variables.Where(gpv => gpv.RacingModeAffected.HasFlag(currentFlagRacingMode)).FirstOrDefault() ?? GP_Variables.Where(gpv => gpv.RacingModeAffected.HasFlag(GPVariable.RacingModeFlags.Undefined)).FirstOrDefault();
        }
        /// <summary>
        /// Index into RacingModeRules.racingPhases; GoToNextPhase increments it and ResetToPhase
        /// looks it up.
        /// </summary>
        private int _currentPhaseIndex = 0;
        private RacingPhase _currentPhase = RacingPhase.RacingLoading;
        private RacingPhase _lastPhase = RacingPhase.None;
        public RacingPhase CurrentPhase => _currentPhase;
        public RacingPhase LastPhase => _lastPhase;
        public event EventHandler<RacingPhaseArgs> OnRacingPhaseChanged;
        /// <summary>
        /// Records the previous phase and raises OnRacingPhaseChanged with both values.
        /// </summary>
        void ChangePhase(RacingPhase NewPhase)
        {
            _lastPhase = _currentPhase;
            _currentPhase = NewPhase;
            OnRacingPhaseChanged?.Invoke(this, new RacingPhaseArgs(_lastPhase, NewPhase));
        }

        /// <summary>
        /// Go back to a previous phase in the list of the rule's phase. Do not trigger on change because it is used by means for re-looping phases.
        /// </summary>
        /// <param name="NewPhase"></param>
        public void ResetToPhase(RacingPhase NewPhase)
        {
            _lastPhase = _currentPhase;
            _currentPhase = NewPhase;
            // List.IndexOf gives -1 for a phase not in the rules, so the next GoToNextPhase would
            // land on index 0.
            _currentPhaseIndex = RacingModeRules.racingPhases.IndexOf(NewPhase);
        }

        public void GoToNextPhase()
        {
            // Past the last phase the index keeps growing, but the phase stays put and no event
            // fires.
            _currentPhaseIndex++;
            if (_currentPhaseIndex < RacingModeRules.racingPhases.Count)
            {
                ChangePhase(RacingModeRules.racingPhases[_currentPhaseIndex]);
            }
        }
        #region RacingSetup
        /// <summary>
        /// Chooses one of three sources: data transferred from the previous level, the
        /// progression's current racing config, or a track lookup for the current level. It then
        /// builds the car setup list and starts the async loads.
        /// </summary>
        private void SetupConfig(PlayerProgressionComponent.CarInfo carInfo = null)
        {
            // May be null; the later difficulty and target-time steps check for that.
            _skillComponent = World.GetSkillComponent();
            List<float> targetTimes = null;
            List<float> aiTime = null;
            List<Tuple<PlayerProgressionComponent.CarInfo, string>> overrideCarInfo = new List<Tuple<PlayerProgressionComponent.CarInfo, string>>();
            PlayerProgressionComponent.CarInfo playerCarInfo = null;
            // Set before any early return, so a failed setup is not retried by the loader
            // callbacks.
            _setupDone = true;


            var levelTransfert = GameApplication.Instance.World.GetGlobalComponent<DataLevelTransfertComponent>();
            RacingProgression.RacingConfig racingConfig = null;
            // First source: a RacingDataTransfert left for this type by TransfertDebugRaceData
            // before the level loaded.
            if (_racingProgression != null && levelTransfert != null && levelTransfert.GetDataForMe(typeof(RaceManager), out _dataToTransfert))
            {
                var racingDataTransfert = _dataToTransfert as RacingDataTransfert;
                if (racingDataTransfert != null && racingDataTransfert.racingConfig != null)
                {
                    _raceInformations = _racingProgression.GetRaceInformations(racingDataTransfert.racingConfig.chapterId, racingDataTransfert.racingConfig.raceIndex);
                    playerCarInfo = _racingProgression.GetCarInfo(racingDataTransfert.racingConfig.carId);
                    var carColor = _raceInformations.Item3.OverrideOpponentCarColor;
                    // The Where keeps car table order, not the order of the ID list, and colors
                    // pair with the found cars by index. IDs [B, A] with table order A, B give
                    // cars A and B matched to colors 0 and 1.
                    if (_raceInformations.Item3.OverrideOpponentCarID?.Count > 0)
                    {
                        var cars = Cars.Table.Where(c => _raceInformations.Item3.OverrideOpponentCarID.Contains(c.Id)).ToList();
                        for (int i = 0; i < cars.Count; i++)
                        {
                            overrideCarInfo.Add(new Tuple<PlayerProgressionComponent.CarInfo, string>(
                                new PlayerProgressionComponent.CarInfo(null, cars[i], true), (carColor.Count > i) ? carColor[i] : null));
                        }
                    }
                    else
                    {
                        // Without overrides there is one opponent template, the chapter's player
                        // car.
                        overrideCarInfo.Add(new Tuple<PlayerProgressionComponent.CarInfo, string>(
                                new PlayerProgressionComponent.CarInfo(null, Cars.Table.Where(c => c.Id == _raceInformations.Item1.PlayerCarID).FirstOrDefault() as Game.Data.Cars.Car, true), null));
                    }
                    currentConfig = new Game.Components.Gameplay.MiniGames.Events.RaceConfig();
                    currentConfig.cars = playerCarInfo;
                    currentConfig.chapterId = _raceInformations.Item1.Id;
                    currentConfig.raceId = _raceInformations.Item3.Id;

                    // Transferred races use the transferred mode and laps, and are marked as Debug
                    // access.
                    _currentRacingMode = racingDataTransfert.racingConfig.racingMode;
                    SetupRacingModeConfiguration(RacingProgression.RacingMode.Undefined);
                    _racingModeRules.racingAccess = RacingProgression.RacingAccess.Debug;
                    _racingModeRules.nbLap = racingDataTransfert.racingConfig.nbLap;
                    // Example: NumberOpponents 3 gives 4 cars, but a transferred nbCar of 2
                    // overrides that; nbCar -1 keeps the 4.
                    if (_raceInformations.Item3.NumberOpponents > 0)
                    {
                        _racingModeRules.nbCars = _raceInformations.Item3.NumberOpponents + 1;
                    }

                    _racingModeRules.nbCars = racingDataTransfert.racingConfig.nbCar != -1 ? racingDataTransfert.racingConfig.nbCar : _racingModeRules.nbCars;
                    // The float is truncated to int. 1 means use the transferred target times and
                    // then becomes -1; a transferred -1 is already -1. Either way the race's own
                    // TargetTime list can fill in later if no times were given.
                    _racingModeRules.activateTargetTime = (int)racingDataTransfert.racingConfig.targetTime;
                    IsGoingForward = (_raceInformations.Item3.DrivingDirection == RacingDirection.forward);

                    // racingConfig is set only here in this branch, so without targetTime 1 the
                    // later race lookup step is skipped entirely.
                    if (_racingModeRules.activateTargetTime == 1)
                    {
                        targetTimes = racingDataTransfert.racingConfig.targetTimes ?? new List<float>();
                        _racingModeRules.activateTargetTime = -1;
                        racingConfig = racingDataTransfert.racingConfig;
                    }
                    SetupSpline(_raceInformations.Item3.SplineRelatedTx);


                    // Transferred setup data is used only when it has entries; otherwise aiTime
                    // stays null.
                    aiTime = (racingDataTransfert.racingConfig.setupData != null && racingDataTransfert.racingConfig.setupData.Any()) ? racingDataTransfert.racingConfig.setupData : aiTime;
                }
            }
            else if (_racingProgression != null && _racingProgression.__CurrentRacingConfig != null)
            {
                // Second source: the progression's current racing config, the normal path when
                // entering a race from the game.
                racingConfig = _racingProgression.__CurrentRacingConfig;
                _raceInformations = _racingProgression.GetRaceInformations(_racingProgression.__CurrentRacingConfig.chapterId, _racingProgression.__CurrentRacingConfig.raceIndex);

                // A required car wins unless the race ignores the requirement once completed;
                // otherwise a Trials chapter forces its player car, and any other chapter uses the
                // config's car.
                var playerCarID = (_raceInformations.Item3.CarIdRequired?.Length > 0 && !_raceInformations.Item3.IgnoreRequirementIfCompleted) ? _raceInformations.Item3.CarIdRequired : (_raceInformations.Item1.Type == ChapterType.Trials ? _raceInformations.Item1.PlayerCarID : _racingProgression.__CurrentRacingConfig.carId);
                // A special event's own car takes precedence, falling back to the progression's
                // car info when the event or its car is missing.
                if (!string.IsNullOrEmpty(racingConfig.SEId))
                {
                    var se = World.GetMiniGameEvent(racingConfig.SEId) as RacingEventBase;
                    playerCarInfo = se?.EventCarInfo ?? _racingProgression.GetCarInfo(playerCarID);
                }
                else
                {
                    playerCarInfo = _racingProgression.GetCarInfo(playerCarID);
                }
                // Returns before any loading, and _setupDone is already true, so nothing more
                // happens for this race.
                if (playerCarInfo == null)
                {
                    Ixtarex.Log.Warning($"<b>{GetType().Name}</b>::SetupConfig -> player car id not found");
                    return;
                }
                var carColor = _raceInformations.Item3.OverrideOpponentCarColor;
                // Unlike the transferred branch, this loop keeps the ID list order, and an unknown
                // ID is replaced by the chapter's player car while keeping its color slot.
                if (_raceInformations.Item3.OverrideOpponentCarID?.Count > 0)
                {
                    for (int i = 0; i < _raceInformations.Item3.OverrideOpponentCarID.Count; i++)
                    {
                        var car = Cars.Table.Where(c => c.Id == _raceInformations.Item3.OverrideOpponentCarID[i]).FirstOrDefault() as Game.Data.Cars.Car;
                        if (car != null)
                        {
                            overrideCarInfo.Add(new Tuple<PlayerProgressionComponent.CarInfo, string>(
                                new PlayerProgressionComponent.CarInfo(null, car, true), (carColor.Count > i) ? carColor[i] : null));
                        }
                        else
                        {
                            overrideCarInfo.Add(new Tuple<PlayerProgressionComponent.CarInfo, string>(
                                new PlayerProgressionComponent.CarInfo(null, Cars.Table.Where(c => c.Id == _raceInformations.Item1.PlayerCarID).FirstOrDefault() as Game.Data.Cars.Car, true), (carColor.Count > i) ? carColor[i] : null));
                        }
                    }
                }
                else
                {
                    // Without overrides the opponent uses the chapter's player car, or the
                    // player's own car when the chapter names none.
                    overrideCarInfo.Add(new Tuple<PlayerProgressionComponent.CarInfo, string>(
                                new PlayerProgressionComponent.CarInfo(null, Cars.Table.Where(c => c.Id == (string.IsNullOrEmpty(_raceInformations.Item1.PlayerCarID) ? playerCarID : _raceInformations.Item1.PlayerCarID)).FirstOrDefault() as Game.Data.Cars.Car, true), null));
                }

                currentConfig = new Game.Components.Gameplay.MiniGames.Events.RaceConfig();
                currentConfig.cars = playerCarInfo;
                currentConfig.chapterId = _raceInformations.Item1.Id;
                currentConfig.raceId = _raceInformations.Item3.Id;
                currentConfig.SEId = racingConfig.SEId;

                _currentRacingMode = _raceInformations.Item3.RacingMode;
                SetupRacingModeConfiguration(RacingProgression.RacingMode.Undefined);
                // A null SEId means a permanent race; any other value counts as a special event
                // and enables the skill adjustment of target times.
                _racingModeRules.racingAccess = racingConfig.SEId == null ? RacingProgression.RacingAccess.Permanent : RacingProgression.RacingAccess.SpecialEvent;
                _racingModeRules.nbLap = _raceInformations.Item3.NumLap;
                IsGoingForward = (_raceInformations.Item3.DrivingDirection == RacingDirection.forward);
                _racingModeRules.nbCars = _raceInformations.Item3.NumberOpponents + 1;
                SetupSpline(_raceInformations.Item3.SplineRelatedTx);

            }
            else
            {
                // Third source, with no progression config: build a CatchUp race on the current
                // level with the last car in the table.
                currentConfig = new Game.Components.Gameplay.MiniGames.Events.RaceConfig();
                var lastCarId = Cars.Table.LastOrDefault();
                carInfoSimulator = new PlayerProgressionComponent.CarInfo(null, lastCarId, true);
                currentConfig.cars = carInfoSimulator;
                if (currentConfig.cars == null)
                {
                    currentConfig.cars = (PlayerProgressionComponent.CarInfo)_racingProgression.PlayerProgression.CarInfos.FirstOrDefault();
                }
                // The current level path selects the track; RaceListsDict is searched first, then
                // each chapter's own race list.
                var currentTrack = Tracks.Table.Where(t => t.LevelPath == World.CurrentLevelPath).FirstOrDefault();
                Race raceInformation = null;
                RaceChapter raceChapter = null;
                if (RaceListsDict.Table.Any())
                {
                    foreach (var racelist in RaceListsDict.Table)
                    {
                        raceInformation = racelist.Value?.Where(rl => rl.TrackID.Data.TrackID == currentTrack.TrackID).FirstOrDefault();
                        if (raceInformation != null)
                        {
                            raceChapter = RaceChapters.Table.Where(rc => rc.RaceListID == racelist.Key).FirstOrDefault();
                            break;
                        }
                    }
                }

                // Second pass: used when the dictionary has no race for this track or no chapter
                // points at the list it came from.
                if (raceInformation == null || raceChapter == null)
                {
                    foreach (var racelist in RaceChapters.Table)
                    {
                        raceInformation = racelist.RaceList.Where(rl => rl.TrackID.Data.TrackID == currentTrack.TrackID).FirstOrDefault();
                        if (raceInformation != null)
                        {
                            raceChapter = racelist;
                            break;
                        }
                    }
                }

                // Both lookups must have found a race and a chapter for this call to have valid
                // ids.
                _raceInformations = _racingProgression.GetRaceInformations(raceChapter.RaceChapterID, raceInformation.Index);

                var splineRelatedTx = currentTrack?.SplineRelatedTx;
                playerCarInfo = currentConfig.cars;
                overrideCarInfo.Add(new Tuple<PlayerProgressionComponent.CarInfo, string>(currentConfig.cars, null));

                // Editor races are CatchUp with 20 laps, forward, against copies of the player's
                // car.
                _currentRacingMode = RacingProgression.RacingMode.CatchUp;
                SetupRacingModeConfiguration(RacingProgression.RacingMode.Undefined);
                _racingModeRules.racingAccess = RacingProgression.RacingAccess.Editor;
                _racingModeRules.nbLap = 20;
                SetupSpline(splineRelatedTx);
                IsGoingForward = true;
            }
            // The phase index is not touched here, so it keeps its current value. The next
            // statement sets _offsetTime: with a skill percentage of 0.4 and MaxSkillOffset 0.25
            // it is 1 + 0.1 = 1.1, and it stays 1 for editor access or a missing skill component.
            _currentPhase = _racingModeRules.racingPhases.FirstOrDefault();
            //Compute the difficulty factor with the mode
            _offsetTime = 1 + ((_racingModeRules.racingAccess == RacingProgression.RacingAccess.Editor || _skillComponent == null) ? 0 : _skillComponent.SkillOffsetPercentage * currentConfig.Race.MaxSkillOffset);
            //Finish the setup with the Cars Informations
            if (playerCarInfo != null)
            {
                var pp = 0;
                // racingConfig is non-null only for a transferred race with targetTime 1 or for
                // the progression branch; the editor branch skips these race data steps.
                if (racingConfig != null)
                {
                    var raceChapter = RaceChapters.TableWithGenerated.Where(rc => rc.Id == racingConfig?.chapterId).FirstOrDefault()?.RaceList;
                    var currentRace = (raceChapter?.Count > racingConfig.raceIndex) ? raceChapter[racingConfig.raceIndex] : null;

                    // The race's own target times are used only when none were supplied and
                    // activateTargetTime is -1.
                    if ((targetTimes is null || !targetTimes.Any()) && currentRace?.TargetTime?.Count > 0 && _racingModeRules.activateTargetTime == -1)
                    {
                        targetTimes = currentRace?.TargetTime;
                    }

                    // The race's SetupData replaces any transferred setup data whenever it has
                    // entries.
                    if (currentRace?.SetupData?.Count > 0)
                    {
                        aiTime = currentRace.SetupData;
                    }
                    // In these modes the player starts last: with 4 cars the player takes grid
                    // index 3.
                    if (_racingModeRules.racingMode == RacingProgression.RacingMode.Faceoff || _racingModeRules.racingMode == RacingProgression.RacingMode.FaceOffBoss || _racingModeRules.racingMode == RacingProgression.RacingMode.CatchUp || _racingModeRules.racingMode == RacingProgression.RacingMode.Derby) _racingModeRules.playerStartPosition = _racingModeRules.nbCars - 1;
                    pp = currentRace?.PlayerCarPPRecommended ?? 0;
                }
                List<CarSetupConfig> cars = new List<CarSetupConfig>();
                // In simulation the player drives the first opponent template, tuned to the race's
                // recommended performance value when one is set.
                if (IsPlayerSimulation && overrideCarInfo.Count > 0)
                {
                    playerCarInfo = overrideCarInfo[0].Item1;
                    if (pp > 0)
                    {
                        playerCarInfo.SetStatsForPPValue(pp);
                    }
                }
                // The player car is always first in the list and gets a target time only in
                // TickingClock with targets; LoadCars passes -1 to the player in any other mode.
                cars.Add(new CarSetupConfig(playerCarInfo, true, _currentRacingMode == RacingProgression.RacingMode.TickingClock && targetTimes != null && targetTimes.Count > 0 ? targetTimes[0] : -1, -1));
                // AI cars are built only outside simulation and only when the rules allow AI cars;
                // nbCars counts the player, so there are nbCars - 1 opponents.
                if (!IsPlayerSimulation && _racingModeRules.hasAICar)
                {

                    var targetTimeAdjusted = AdjustTargetTimes(targetTimes);

                    // i cycles through the opponent templates: 2 templates and 3 AIs use templates
                    // 0, 1, 0.
                    int i = 0;
                    float lastTargetTime = -1;
                    float lastTargetTimeIteration = 0;
                    float lastOffsetPos = -1;
                    float lastOffsetPosIteration = 0;
                    for (int j = 0; j < _racingModeRules.nbCars - 1; ++j)
                    {
                        float offsetTargetTime;
                        if (targetTimes?.Count > 0)
                        {
                            // AdjustTargetTimes returns at most three entries, so the AIs past them
                            // repeat the last gap.
                            offsetTargetTime = (targetTimeAdjusted.Count > j) ? targetTimeAdjusted[j] : lastTargetTime + lastTargetTimeIteration;
                            // Past the adjusted list the last gap repeats, with a 2 s gap if there
                            // was only one time. Targets [30, 35] for 3 AIs give 30, 35, 40; a
                            // single [30] gives 30, 32, 34. With no targets every AI gets -1.
                            lastTargetTimeIteration = lastTargetTime > 0 ? offsetTargetTime - lastTargetTime : 2;
                            lastTargetTime = offsetTargetTime;
                        }
                        float offsetPosition;
                        if (_racingModeRules.racingMode == RacingProgression.RacingMode.CatchUp && aiTime?.Count > 0)
                        {
                            // The same extrapolation for CatchUp start progress, with -0.05 as the
                            // first step. [0.5] for 3 AIs gives 0.5, 0.45, 0.40, and [0.5, 0.6,
                            // 0.7] is used as given. Other modes pass -1.
                            offsetPosition = (aiTime?.Count > j) ? aiTime[j] : lastOffsetPos + lastOffsetPosIteration;
                            lastOffsetPosIteration = lastOffsetPos > 0 ? offsetPosition - lastOffsetPos : (-0.05f);
                            lastOffsetPos = offsetPosition;
                        }


                        // Uses the running last values, which equal the current entry after the
                        // updates above.
                        var ti = overrideCarInfo[i++ % overrideCarInfo.Count];
                        cars.Add(new CarSetupConfig(ti.Item1, false, lastTargetTime, lastOffsetPos, ti.Item2));
                    }
                }
                else if (IsPlayerSimulation && _racingModeRules.typeOfCar != typeof(CarControllerDragRace))
                {
                    // Simulated races use the plain controller type unless the mode already uses
                    // the drag race controller.
                    _racingModeRules.typeOfCar = typeof(CarControllerBase);
                }
                // Registers and starts every car load; the spline load was registered earlier by
                // SetupSpline, so the wait below sees every handle.
                LoadCars(cars);

                ///<summary>
                /// Wait until the all the tasks are done (Spline + All the Cars). <br/>
                /// Call Main Thread to complete the end part of the task, AKA OnCarAndSplineLoaded.
                /// <summary/>
                Task.Run(() =>
                {
                    // Waits on the handles in registration order. The loads run concurrently, so
                    // the total wait is set by the slowest one; null entries are skipped.
                    foreach (var t in _loadingEvent)
                    {
                        if (t == null) continue;
                        t.manualResetEvent?.WaitOne();
                    }
                }).GetAwaiter().OnCompleted(() =>
                {
                    Diagnostic.LogOnSecondarythread();
                    OnCarsAndSplineLoaded();
                });
            }
            else
            {
                Ixtarex.Log.Warning("Failed to build cars information for the current race");
            }
        }

        /// <summary>
        /// Only permanent and special event races with a skill component are adjusted, and only the
        /// first three times. Example [30, 35, 40] with offset 1.1 gives 33, (33 + 5) * 1.1 = 41.8
        /// and (41.8 + 5) * 1.1 = 51.48, so the gaps compound. Other access modes get the list back
        /// unchanged.
        /// </summary>
        private List<float> AdjustTargetTimes(List<float> originalTargetTimes)
        {
            if ((_racingModeRules.racingAccess == RacingProgression.RacingAccess.SpecialEvent || _racingModeRules.racingAccess == RacingProgression.RacingAccess.Permanent)
                && _skillComponent != null && originalTargetTimes != null)
            {
                List<float> adjustedTargetTimes = new List<float>();
                if (originalTargetTimes.Count > 0)
                {
                    adjustedTargetTimes.Add(originalTargetTimes[0] * _offsetTime);
                    // The skill component records how many seconds the lead target time moved, 3 s
                    // in the example above.
                    _skillComponent.Time = adjustedTargetTimes[0] - originalTargetTimes[0];
                }
                if (originalTargetTimes.Count > 1)
                {
                    adjustedTargetTimes.Add((adjustedTargetTimes[0] + originalTargetTimes[1] - originalTargetTimes[0]) * _offsetTime);
                }
                if (originalTargetTimes.Count > 2)
                {
                    adjustedTargetTimes.Add((adjustedTargetTimes[1] + originalTargetTimes[2] - originalTargetTimes[1]) * _offsetTime);
                }
                return adjustedTargetTimes;
            }
            else
            {
                return originalTargetTimes;
            }
        }

        /// <summary>
        /// ComputeStats runs first because it needs the chosen GPVariable. The running position
        /// skips the player's grid slot: with playerStartPosition 0 the AIs take 1, 2, 3, and with
        /// 3 they take 0, 1, 2, 4.
        /// </summary>
        private void LoadCars(List<CarSetupConfig> carList)
        {
            ComputeStats();
            var position = 0;

            foreach (var carSetup in carList)
            {
                if (!carSetup.IsPLayer && position == _racingModeRules.playerStartPosition)
                {
                    ++position;
                }
                // The player's own position is ignored here, since AddCarController replaces it
                // with playerStartPosition.
                AddCarController(carSetup.Info, position, carSetup.IsPLayer, carSetup.IsPLayer && _racingModeRules.racingMode != RacingProgression.RacingMode.TickingClock ? -1f : carSetup.TargetTime, carSetup.StartProgress, carSetup.ColorPreset);
                if (!carSetup.IsPLayer)
                {
                    ++position;
                }
            }

        }

        /// <summary>
        /// Runs after every handle is set. The queued completions add the cars to _cars in
        /// registration order, then the cars, camera, sounds and drag opponent are prepared before
        /// IsReady is set and OnRaceReady fires.
        /// </summary>
        public void OnCarsAndSplineLoaded()
        {
            // An open (non-loop) spline always gives a single lap, whatever the rules asked for.
            _racingModeRules.nbLap = SplineCreatorComponent.IsALoopSpline ? _racingModeRules.nbLap : 1;

            // The spline entry has no completion action; each car entry wires its controller to
            // the spline and adds it to _cars.
            foreach (var t in _loadingEvent)
            {
                if (t.actionOnComplete != null)
                {
                    t.actionOnComplete();
                }
            }
            foreach (var car in _cars)
            {
                car.PostInit();
            }

            // Every active camera behaviour is pointed at the player car's camera target, so the
            // player controller must exist by now.
            var cameraBehaviors = World.EnumerateActiveComponents<CameraBehaviorComponent>();
            racingCamera.Main = true;
            foreach (var camera in cameraBehaviors)
            {
                camera.TargetPath = GetPlayerCarController().CameraTarget.Path;
                camera.ApplyTargetPath();
                camera.ForceUpdate();
            }

            InitSounds();

            foreach (var car in _cars)
            {
                car.setupRacingModeElement();
            }

            //Active Drag start/opponents
            SetupDragRaceOpponent(0);

            // The handle list is cleared so that a restart starts with a fresh list.
            IsReady = true;
            _loadingEvent.Clear();
            // A root object named "ART" is disabled once the race scene is ready, if one exists.
            var art = World.Root.GetChildByName("ART", false);
            if (art != null)
            {
                art.Enabled = false;
            }
            OnRaceReady?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Drag races run one opponent at a time: only the AI at idx in grid order stays enabled.
        /// An idx past the end returns false and changes nothing.
        /// </summary>
        public bool SetupDragRaceOpponent(int idx)
        {
            if (_racingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                var aiCars = GetAICarsController(false);
                //order based to their start pos
                aiCars.Sort((x, y) => x.IndexCarStartPos < y.IndexCarStartPos ? -1 : 1);
                // Example with 3 AIs and idx 1: AI 0 only loses Enabled, AI 1 is enabled and
                // reinitialised, and AI 2 is disabled through Disable().
                if (idx >= aiCars.Count)
                {
                    return false;
                }
                for (int i = 0; i < aiCars.Count; i++)
                {
                    aiCars[i].GameObject.Enabled = (i == idx);
                    if (i != 0)
                    {
                        if (i == idx)
                        {
                            aiCars[i].ReInit();
                        }
                        else
                        {
                            aiCars[i].Disable();
                        }
                    }
                }
                // Both flags are cleared so the next opponent's run starts from a fresh state.
                RaceStarted = RaceFinished = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies car stats onto a controller for the current mode; called from the car load task
        /// before the model loads. Later mode blocks override earlier ones, and the drag race block
        /// also applies to the player.
        /// </summary>
        public void UpdateCarStatsForRacingMode(ref CarControllerBase carController, ref CarStats stats, ref PlayerProgressionComponent.CarInfo carInfo, float RaceTargetTime, float startProgress, int indexCarStartPos, bool applyStatsAIModifier = true, bool isPlayer = false, bool isCarSimulated = false, CarControllerBase.TravelMode travelMode = CarControllerBase.TravelMode.Loop)
        {
            carController.TravelModeCurrent = travelMode;
            carController.Speed = 0f;
            carController.IsPlayer = isPlayer;
            carController.IsCarSimulated = isCarSimulated;
            // AI modifiers scale only non-player cars with car data: TopSpeed 200 with a modifier
            // of 0.9 gives 180.
            carController.StatMaxSpeed = (!isPlayer && applyStatsAIModifier && carInfo != null && carInfo.Data != null) ? stats.TopSpeed * carInfo.Data.AIStatTopSpeedModifier : stats.TopSpeed;
            carController.StatAcceleration = (!isPlayer && applyStatsAIModifier && carInfo != null && carInfo.Data != null) ? stats.Acceleration * carInfo.Data.AIStatAccModifier : stats.Acceleration;
            carController.StatBraking = stats.Braking;
            // The car data's drift force acts as a floor on the stats value.
            carController.StatMaxForceDrift = GameMath.Max(stats.MaxForceDrift, carInfo.Data.MaxForceDrift);
            carController.StatGrip = stats.Grip;
            carController.StatGripLap2 = stats.Grip;
            carController.IsGoingForward = IsGoingForward;
            carController.RaceTargetTime = RaceTargetTime;
            carController.StartProgress = startProgress;

            // Derby AIs without a target time, or with the time-target cheat off, are handicapped
            // by grid slot. With 4 cars, slot 2 keeps 1 - 2 * 0.25 = 0.5 of its acceleration and 1
            // - 2 * 0.15 = 0.7 of its grip.
            if (RacingModeRules.racingMode == RacingProgression.RacingMode.Derby && !isPlayer && (carController.RaceTargetTime <= 0f || Rc_Cheat_OpponentUseTimeTarget == false))
            {
                float posFactor = 1f / RacingModeRules.nbCars;
                carController.StatAcceleration *= (1f - (indexCarStartPos * posFactor));
                carController.StatGrip *= (1f - (indexCarStartPos * 0.15f));
                carController.StatGripLap2 *= (1f - (indexCarStartPos * 0.15f));
            }

            //hack to get default time-based advancement
            if (RacingModeRules.racingMode == RacingProgression.RacingMode.StayInZone && !isPlayer)
            {
                // StayInZone AIs get the raw acceleration and braking back, which undoes the AI
                // modifier applied above.
                carController.StatAcceleration = stats.Acceleration;
                carController.StatBraking = stats.Braking;
            }
            // Drag races fix grip at 1.1 and cut acceleration to 70% and braking to 20% for every
            // car.
            if (RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace)
            {
                carController.StatGrip = 1.1f;
                carController.StatAcceleration = stats.Acceleration * 0.7f;
                carController.StatBraking = stats.Braking * 0.2f;
            }


        }

        public void AddCarController(PlayerProgressionComponent.CarInfo carInfo, int indexCarStartPos, bool isPlayer = false, float AITargetTime = -1f, float startProgress = -1f, string colorPreset = null)
        {
            // The player's grid slot always comes from the rules, whatever index the caller
            // passed.
            indexCarStartPos = isPlayer ? RacingModeRules.playerStartPosition : indexCarStartPos;

            // The object tree and controller are created on the calling thread; only the stat
            // update and model load run on the worker task.
            GameObject CarGo = GameObject.AddGameObject((TObject)null, null);
            GameObject CarGoRot = CarGo.AddGameObject((TObject)null, "CarRot");

            // The controller type comes from the rules, so a simulation can switch it to the base
            // type before loading.
            var carController = CarGo.AddComponent(_racingModeRules.typeOfCar) as CarControllerBase;
            carController.ColorPreset = isPlayer ? null : colorPreset;

            // Simulated races use the stored stats as they are; normal races recompute them.
            CarStats stats = IsPlayerSimulation ? carInfo.Stats : carInfo.RecalcCarStats();

            // The model is loaded on a worker task, which sets the handle registered for it.
            WaitingEvent loadEvent = null;
            // The task is created unstarted so that it can be registered first; it blocks on each
            // model load with Result.
            var carLoadAwaiter = new Task<GameObject>(() =>
            {
                UpdateCarStatsForRacingMode(ref carController, ref stats, ref carInfo, AITargetTime, startProgress, indexCarStartPos, applyStatsAIModifier: true, isPlayer, false, CarControllerBase.TravelMode.Loop);

                // The traffic cheat takes precedence; otherwise the racing model is used when the
                // LOD3 flag is on and a path exists, else the regular model.
                string carPath = Rc_Cheat_UseTrafficCarInRace ? carInfo.Data?.TrafficModelPath : (RC_ActiveLOD3Cars && !string.IsNullOrEmpty(carInfo.Data?.RacingModelPath)) ? carInfo.Data?.RacingModelPath : carInfo.Data?.ModelPath;

                GameObject carModel = null;
                if (isPlayer && carPath?.Length > 0)
                {
                    carModel = CarGoRot.AddGameObjectFromFileAsync(carPath, "CarModel").Result;
                }
                else if (carPath?.Length > 0)
                {
                    if (RacingModeRules.racingMode != RacingProgression.RacingMode.StayInZone)
                    {
                        carModel = CarGoRot.AddGameObjectFromFileAsync(carPath, "CarModel").Result;
                    }
                    else
                    {
                        // StayInZone opponents are drawn with a zone marker model instead of a
                        // car.
                        var ss = "3d/SpecialEvent/Racing/SplineTest/textures/ZoneMarker.tx";
                        carModel = CarGoRot.AddGameObjectFromFileAsync(ss, "CarModel").Result;
                    }
                }
                else
                {
                    // A car without any model path falls back to a fixed default model.
                    carModel = CarGoRot.AddGameObjectFromFileAsync("3d/Cars/Ford_Fiesta_ST/Ford_Fiesta_ST.tx", "CarModel").Result;
                }
                // end load
                loadEvent.manualResetEvent.Set();
                // Setting the handle just before this return is what releases the background wait
                // in SetupConfig.
                return CarGo;
            });
            // Deferred to OnCarsAndSplineLoaded, when SplineCreatorComponent is guaranteed to be
            // set, and run on the calling side rather than the worker.
            Action actionOnComplete = () =>
            {
                carController.SplineMiddle = SplineCreatorComponent.Spline;
                carController.Init(this, carInfo, indexCarStartPos);
                // StayInZone opponents keep unit scale; every other car uses the mode's CarsScale,
                // 2 by default.
                CarGo.LocalScale = (RacingModeRules.racingMode == RacingProgression.RacingMode.StayInZone && !isPlayer) ? new Vector3(1f, 1f, 1f) : CarsScale;

                // The controller becomes visible to GetPlayerCarController and the other queries
                // only here.
                _cars.Add(carController);
                carController.SetWheels(CarGo);
                // Triggers are tied to the player car, so their initialisation and cursor setup
                // happen only for it.
                if (isPlayer)
                {
                    var fa = World.EnumerateActiveComponents<WarningTurnTrigger>();
                    foreach (var rt in fa)
                    {
                        rt.Init(SplineCreatorComponent.Spline, carController);
                    }
                    var others = World.EnumerateActiveComponents<RacingTrigger>();
                    foreach (var rt in others)
                    {
                        rt.Init(SplineCreatorComponent.Spline, carController);
                    }


                    // Ascending progress when driving forward, descending when driving backward,
                    // so the cursor meets triggers in driving order. The query is deferred, so
                    // each new enumerator in CheckTriggers runs it and sorts again.
                    warningTurnTriggersOrdered = IsGoingForward ? World.EnumerateActiveComponents<WarningTurnTrigger>().OrderBy(w => w.Progress) : World.EnumerateActiveComponents<WarningTurnTrigger>().OrderByDescending(w => w.Progress);
                    _currentTrigger = warningTurnTriggersOrdered.GetEnumerator();
                    _currentTrigger.MoveNext();

                    var racingTriggers = World.EnumerateActiveComponents<RacingTrigger>();
                    // The same racing trigger set is split by check type into two independent
                    // cursors.
                    _warningTriggersFAPROrdered = IsGoingForward ? racingTriggers.Where(t => t.triggerType == RacingTrigger.TriggerCheckType.ForAllProgressRange).OrderBy(w => w.Progress) : racingTriggers.Where(t => t.triggerType == RacingTrigger.TriggerCheckType.ForAllProgressRange).OrderByDescending(w => w.Progress);
                    _currentFAPRTrigger = _warningTriggersFAPROrdered.GetEnumerator();
                    _currentFAPRTrigger.MoveNext();

                    _warningTriggersOIROrdered = IsGoingForward ? racingTriggers.Where(t => t.triggerType == RacingTrigger.TriggerCheckType.OnlyInProgressRange).OrderBy(w => w.Progress) : racingTriggers.Where(t => t.triggerType == RacingTrigger.TriggerCheckType.OnlyInProgressRange).OrderByDescending(w => w.Progress);
                    _currentOIRTrigger = _warningTriggersOIROrdered.GetEnumerator();
                    _currentOIRTrigger.MoveNext();
                }

            };
            // The handle is registered before the task starts, so even a very fast load finds it.
            addTaskToDoInRacingManager($"LoadCar{indexCarStartPos}", carLoadAwaiter, actionOnComplete);
            // addTaskToDoInRacingManager appends, so the last entry is the handle for this car.
            loadEvent = _loadingEvent[_loadingEvent.Count - 1];
            carLoadAwaiter.Start();
        }

        /// <summary>
        /// Appends a handle whose event starts unset; the task or continuation that owns it must
        /// call Set before the background wait can finish.
        /// </summary>
        private void addTaskToDoInRacingManager(string name, Task<GameObject> task, Action actionOnComplete)
        {

            _loadingEvent.Add(new WaitingEvent());
            int idx = _loadingEvent.Count() - 1;
            _loadingEvent[idx].manualResetEvent = new System.Threading.ManualResetEvent(false);
            _loadingEvent[idx].ID = name;
            _loadingEvent[idx].task = task;
            _loadingEvent[idx].actionOnComplete = actionOnComplete;

        }
        private void SetupSpline(string pathOfTheSpline)
        {
            // An empty path registers no spline handle and loads nothing, so the wait covers only
            // the cars.
            if (string.IsNullOrEmpty(pathOfTheSpline))
            {
                //exeption failed to load the spline from chapter info
                return;
            }
            // A RaceSimulator is added up front, and the continuation reuses it.
            GameObject.AddComponent<RaceSimulator>();
            // The spline file is loaded beside this manager under the parent object.
            Task<GameObject> loadingSpline = GameObject.Parent.AddGameObjectFromFileAsync(pathOfTheSpline, "SplineRelatedElements");
            // The handle is registered first: a load already done runs the continuation at once.
            addTaskToDoInRacingManager($"splineLoad", loadingSpline, null);
            // As with the cars, the handle is the entry just appended.
            var splineEvent = _loadingEvent[_loadingEvent.Count - 1];
            // ExecuteSynchronously runs this on the thread that completes the load, and
            // NotOnFaulted/NotOnCanceled skip it, and its Set, when the load fails or is
            // cancelled.
            loadingSpline.ContinueWith(t =>
            {
                Diagnostic.LogOnSecondarythread();
                var go = loadingSpline.Result;//...FinishCreate set enabled to true... an issue rises if Performed on the secondary thread !!!!
                go.FinishCreate();

                // Takes the first spline creator found while searching toward the leaves of the
                // loaded object tree.
                SplineCreatorComponent = go.FindComponents<SplineCreatorComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();

                // When generation fails, the length, start line, camera and simulation steps are
                // skipped, but the handle is still set.
                if (SplineCreatorComponent.GenerateSpline(true))
                {
                    LengthSpline = SplineCreatorComponent.Spline.Length;

                    // Turns are sorted by where they begin on the spline, so later lookups can
                    // walk them in order.
                    SplineCreatorComponent.TurnList = SplineCreatorComponent.TurnList.OrderBy(pt => pt.BeginProgress).ToList();
                    // Chapter races may name a starting line model for the track; without one,
                    // this becomes null and no sign is spawned.
                    ElementToSpawnOnStartLine = RaceInformations?.Item3?.TrackID?.Data?.StartingLineTx;//getting a potential starting line only if chapters version
                    // The start line sits at progress 1, the spline's end point, which on a loop
                    // is where it meets the start.
                    StartLinePosition = SplineCreatorComponent.Spline.GetPoint(1);
                    if (!string.IsNullOrEmpty(ElementToSpawnOnStartLine))
                    {
                        // The sign is turned 90 degrees about the vertical from the track tangent
                        // so that it spans the road.
                        var directionVector = SplineCreatorComponent.Spline.GetTangent(1);
                        //Quaternion.LookRotation provide our object to be move forward, this orient it in a direction Right.
                        var objectOrientation = Quaternion.LookRotation(new Vector3(0, 90, 0).FromEulerDeg() * (directionVector).GetNormalized(), new Vector3(0, 1, 0));

                        GameObject SpawnedStartingLine = World.Root.AddGameObjectFromFile(ElementToSpawnOnStartLine, "StartingLine", StartLinePosition);
                        SpawnedStartingLine.WorldRotation = objectOrientation;
                        var p = SpawnedStartingLine.LocalRotation.ToEulerDegEx();
                        // If the tangent crossed with the camera's front vector points along the
                        // camera's up vector, the sign would face away from the camera, so it is
                        // turned 180 degrees about Y.
                        if (Vector3.Dot(Vector3.Cross(directionVector, World.MainCamera.FrontVector), World.MainCamera.UpVector) > 0)
                            SpawnedStartingLine.LocalRotation = new Vector3(p.X, p.Y + 180, p.Z).FromEulerDeg();
                        SpawnedStartingLine.LocalScale = new Vector3(1, 1, 1);

                    }

                    // Normal races start with the camera at yaw -45 and pitch -30; drag races use
                    // yaw 115 and pitch -5 for a side view.
                    Quaternion cameraQuaternion = RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace
                        ? Quaternion.FromYawPitchRoll(Angle.FromDegrees(-45), Angle.FromDegrees(-30), Angle.Zero) : Quaternion.FromYawPitchRoll(Angle.FromDegrees(115), Angle.FromDegrees(-5), Angle.Zero);

                    // The camera template comes from the rules, and every camera base component on
                    // it is switched on.
                    var Camera = World.Root.AddGameObjectFromFile(RacingModeRules.CameraTemplatePath, "cameratemplate", rotation: cameraQuaternion);
                    Camera.Enabled = true;
                    racingCamera = Camera.GetComponent<CameraComponent>();
                    racingCamera.SetEnabled(true);
                    racingCamera.Main = true;
                    var somethings = racingCamera.GameObject.GetComponents<CameraBaseComponent>();
                    foreach (var thing in somethings)
                    {
                        thing.SetEnabled(true);
                    }

                    // The race's stat reference car drives the simulation. If it is missing, this
                    // returns before the spline handle is set, so the waiting load never reaches
                    // OnCarsAndSplineLoaded.
                    Game.Data.Cars.Car c1 = Game.Data.Cars.Cars.Table.Where(c => c.CarID == RaceInformations.Item3.StatReferenceCarID).
                        FirstOrDefault() as Game.Data.Cars.Car;
                    if (c1 == null)
                    {
                        Ixtarex.Log.Warning($"<b>{GetType().Name}</b>::SetupSpline -> Failed to find the Reference car. Refreshing the tycoon.");
                        World.GetGlobalComponent<GameClientComponent>().LoadTycoon(World.GetAuthentication().FedId, true);
                        return;
                    }
                    // The reference car is tuned to the race's recommended performance value
                    // before it is simulated.
                    carInfoSimulator = new PlayerProgressionComponent.CarInfo(null, c1, true);
                    carInfoSimulator.SetStatsForPPValue(RaceInformations.Item3?.PlayerCarPPRecommended ?? 0);
                    // Reuses the component added at the start of SetupSpline when it is present.
                    RaceSimulator = (GameObject.GetComponent<RaceSimulator>() != null) ? GameObject.GetComponent<RaceSimulator>() : GameObject.AddComponent<RaceSimulator>();
                    // Only modes other than TickingClock, DragRace and StayInZone stop the
                    // simulation on the target time.
                    bool stopOnTargettime = ((RacingModeRules.racingMode != RacingProgression.RacingMode.TickingClock) && (RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace) && (RacingModeRules.racingMode != RacingProgression.RacingMode.StayInZone));


                    // Simulates the reference and player cars on this spline in 0.01 steps,
                    // filling both result lists and the best possible time.
                    RaceSimulator.SimulateCar(carInfoSimulator, currentConfig.cars, out _carReferenceResult, out _carPlayerResult, RacingModeRules, SplineCreatorComponent, this, 0f, out float bestTimePossible, 0.01f, stopOnTargettime);
                    BestTimePossible = bestTimePossible;
                    // Both result lists are turned into acceleration, speed and time curves for
                    // the race to use.
                    RaceSimulator.getCurveStats(ref _carReferenceResult, out carReferenceAccCurve, out carReferenceSpeedCurve, out carReferenceTimeCurve);
                    RaceSimulator.getCurveStats(ref _carPlayerResult, out carPlayerAccCurve, out carPlayerSpeedCurve, out carPlayerTimeCurve);

                }

                // Reached on both the success path and the failed-generation path, releasing the
                // wait in SetupConfig.
                splineEvent.manualResetEvent.Set();
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted, TaskScheduler.Current);
        }

        #endregion
        #endregion
        #region DEBUG

        /// <summary>
        /// Builds a new dictionary on every access, mapping debug strings to TypeCar values.
        /// </summary>
        private static Dictionary<string, object> typeCar
        {
            get => new Dictionary<string, object>() { { "fast", TypeCar.fast }, { "normal", TypeCar.normal }, { "slow", TypeCar.slow } };
        }

        /// <summary>
        /// Picks a debug car from visible, non-test cars. fast is the top-speed maximum among cars
        /// with Acceleration above 30; normal is the first car strictly between 50% and 75% of that
        /// maximum (150 to 225 for a 300 maximum); slow is the lowest top speed. It returns null
        /// when no car matches.
        /// </summary>
        public static Game.Data.Cars.Car getCar(TypeCar typeCar)
        {
            var availableCars = Game.Data.Cars.Cars.Table.Where(c => c.CarID != "TESTCAR" && c.CarID != "MINCAR" && c.CarID != "MAXCAR" && c.ShowInCarCenter);
            // Max and Min throw if the filtered set is empty.
            float maxTopSpeed = availableCars.Where(c => c.Acceleration > 30).Max(c => c.TopSpeed);
            float minSpeed = availableCars.Min(c => c.TopSpeed);
            if (typeCar == TypeCar.fast)
            {
                return availableCars.Where(c => c.TopSpeed == maxTopSpeed && c.Acceleration > 30).FirstOrDefault();
            }
            else if (typeCar == TypeCar.normal)
            {
                return availableCars.Where(c => c.TopSpeed > maxTopSpeed / 2f && c.TopSpeed < maxTopSpeed * 0.75f).FirstOrDefault();
            }
            return availableCars.Where(c => c.TopSpeed == minSpeed).FirstOrDefault();
        }

        /// <summary>
        /// Stores the config under this type for the next level; the first branch of SetupConfig
        /// reads it back with GetDataForMe.
        /// </summary>
        private static void TransfertDebugRaceData(Race race, RacingProgression.RacingConfig racingConfig)
        {
            var levelPath = race.LevelPath;
            var levelTransfert = GameApplication.Instance.World.GetGlobalComponent<DataLevelTransfertComponent>();
            if (levelTransfert != null)
            {
                var racingDataTransfert = new RacingDataTransfert(levelPath, GameApplication.Instance.World.CurrentLevelPath, racingConfig);
                levelTransfert.AddDataToTransfert(typeof(RaceManager), racingDataTransfert);
            }
        }

        /// <summary>
        /// Loads the chapter's first race level, while SetupConfig takes race information from
        /// raceIndex 3. targetTime 1 makes the AIs use 30 s and 35 s, unchanged because debug
        /// access skips the skill adjustment.
        /// </summary>
        [Debug("Racing")]
        public static void Rc_DefaultMode([DebugMethodParam("typeCar")] TypeCar perfTypeCar)
        {
            var racingConfig = new RacingProgression.RacingConfig();
            racingConfig.carId = getCar(perfTypeCar).CarID;
            racingConfig.chapterId = "Chapter_Series3";
            racingConfig.raceIndex = 3;
            racingConfig.racingMode = RacingProgression.RacingMode.Faceoff;
            racingConfig.nbLap = 20;
            racingConfig.nbCar = 2;
            racingConfig.targetTime = 1f;
            racingConfig.targetTimes = new List<float>() { 30f, 35f };
            var racingProgression = GameApplication.Instance.World.GetRacingProgression();
            var race = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.First();
            TransfertDebugRaceData(race, racingConfig);
            MoreAsync.FireAndForgetTask(racingProgression.LoadRace(race));
        }

        /// <summary>
        /// Sets only the car, race and mode, so the remaining fields keep their RacingConfig
        /// defaults.
        /// </summary>
        [Debug("Racing")]
        public static void Rc_TickingClock([DebugMethodParam("typeCar")] TypeCar perfTypeCar)
        {
            var racingConfig = new RacingProgression.RacingConfig();
            racingConfig.carId = getCar(perfTypeCar).CarID;
            racingConfig.chapterId = "Chapter_Series1";
            racingConfig.raceIndex = 0;
            racingConfig.racingMode = RacingProgression.RacingMode.TickingClock;
            var racingProgression = GameApplication.Instance.World.GetRacingProgression();
            var race = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.First();
            TransfertDebugRaceData(race, racingConfig);
            MoreAsync.FireAndForgetTask(racingProgression.LoadRace(race));
        }

        [Debug("Racing")]
        public static void Rc_Derby([DebugMethodParam("typeCar")] TypeCar perfTypeCar)
        {
            var racingConfig = new RacingProgression.RacingConfig();
            racingConfig.carId = getCar(perfTypeCar).CarID;
            racingConfig.chapterId = "Chapter_Series1";
            racingConfig.raceIndex = 0;
            racingConfig.racingMode = RacingProgression.RacingMode.Derby;
            racingConfig.nbLap = 4;
            var racingProgression = GameApplication.Instance.World.GetRacingProgression();
            var race = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.First();
            TransfertDebugRaceData(race, racingConfig);
            MoreAsync.FireAndForgetTask(racingProgression.LoadRace(race));
        }

        [Debug("Racing")]
        public static void Rc_StayInZone([DebugMethodParam("typeCar")] TypeCar perfTypeCar)
        {
            var racingConfig = new RacingProgression.RacingConfig();
            racingConfig.carId = getCar(perfTypeCar).CarID;
            racingConfig.chapterId = "Chapter_Series1";
            racingConfig.raceIndex = 0;
            racingConfig.racingMode = RacingProgression.RacingMode.StayInZone;
            racingConfig.nbLap = 2;
            var racingProgression = GameApplication.Instance.World.GetRacingProgression();
            var race = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.First();
            TransfertDebugRaceData(race, racingConfig);
            MoreAsync.FireAndForgetTask(racingProgression.LoadRace(race));
        }

        /// <summary>
        /// Looks up the race whose RaceID is "race1" in the debug chapter, both for its index and
        /// for the level to load.
        /// </summary>
        [Debug("Racing")]
        public static void Rc_DragRace([DebugMethodParam("typeCar")] TypeCar perfTypeCar)
        {
            var racingProgression = GameApplication.Instance.World.GetRacingProgression();
            var racingConfig = new RacingProgression.RacingConfig();
            racingConfig.carId = getCar(perfTypeCar).CarID;
            racingConfig.chapterId = "Chapter_SeriesDebug";
            // FirstOrDefault can yield null here, and reading Index would then throw.
            racingConfig.raceIndex = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.Where(r => r.RaceID == "race1").FirstOrDefault().Index;
            racingConfig.racingMode = RacingProgression.RacingMode.DragRace;
            racingConfig.nbLap = 1;
            racingConfig.nbCar = 2;
            racingConfig.targetTime = -1f;
            var race = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.Where(r => r.RaceID == "race1").FirstOrDefault();
            TransfertDebugRaceData(race, racingConfig);
            MoreAsync.FireAndForgetTask(racingProgression.LoadRace(race));
        }

        /// <summary>
        /// With 4 cars the 3 AIs get target times 25.3, 30.79 and 35.9 and start progress 0.5, 0.6
        /// and 0.7, unless the race's own SetupData replaces the positions.
        /// </summary>
        [Debug("Racing")]
        public static void Rc_CatchUp([DebugMethodParam("typeCar")] TypeCar perfTypeCar)
        {
            var racingConfig = new RacingProgression.RacingConfig();
            racingConfig.carId = getCar(perfTypeCar).CarID;
            racingConfig.chapterId = "Chapter_Series1";
            racingConfig.raceIndex = 0;
            racingConfig.racingMode = RacingProgression.RacingMode.CatchUp;
            racingConfig.nbLap = 1;
            racingConfig.nbCar = 4;
            racingConfig.targetTime = 1f;
            racingConfig.setupData = new List<float>() { 0.5f, 0.6f, 0.7f };
            racingConfig.targetTimes = new List<float>() { 25.3f, 30.79f, 35.9f };
            var racingProgression = GameApplication.Instance.World.GetRacingProgression();
            var race = racingProgression.GetRaceChapter(racingConfig.chapterId).RaceList.First();
            TransfertDebugRaceData(race, racingConfig);
            MoreAsync.FireAndForgetTask(racingProgression.LoadRace(race));
        }

        [Debug("Racing")]
        public static void Rc_DebugLoading()
        {
            var raceManager = GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
            if (raceManager != null)
            {
                foreach (var loadingEvent in raceManager._loadingEvent)
                {
                }
            }
        }

        /// <summary>
        /// These finish shortcuts act on the first active manager's player car and do nothing if
        /// either is missing.
        /// </summary>
        [Debug("Racing")]
        public static void Rc_FinishRaceNoTrophy()
        {
            GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.GetPlayerCarController()?.Debug_FinishRace(default(RacingProgression.RaceProg.RaceTrophy));
        }

        [Debug("Racing")]
        public static void Rc_FinishRaceGold()
        {
            GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.GetPlayerCarController()?.Debug_FinishRace(RacingProgression.RaceProg.RaceTrophy.AllPodium);
        }

        [Debug("Racing")]
        public static void Rc_FinishRaceSilver()
        {
            GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.GetPlayerCarController()?.Debug_FinishRace(RacingProgression.RaceProg.RaceTrophy.Bronze | RacingProgression.RaceProg.RaceTrophy.Silver);
        }

        [Debug("Racing")]
        public static void Rc_FinishRaceBronze()
        {
            GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.GetPlayerCarController()?.Debug_FinishRace(RacingProgression.RaceProg.RaceTrophy.Bronze);
        }

        [Debug("Racing")]
        public static void Rc_ClearDebuggerInfo()
        {
            GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.ClearDebuggerCarInfo();
        }

        /// <summary>
        /// Structure containing informations about the started race. Use on car init and RM Init.
        /// </summary>
        public struct CarSetupConfig
        {
            /// <summary>
            /// Informations about the car (Stats, Can contain the rewards).
            /// </summary>
            public PlayerProgressionComponent.CarInfo Info;
            /// <summary>
            /// Is the player the one initialising the car. (If false the car will be consider as an AI (Car to beat)).
            /// </summary>
            public bool IsPLayer;
            /// <summary>
            /// Target time to reach for this car. (Can be used to be more loose or harsh on AIs).
            /// </summary>
            public float TargetTime;
            /// <summary>
            /// StartProgress of the car (CatchUp only extracted from RacingRule but only used by the rm).
            /// </summary>
            public float StartProgress;
            /// <summary>
            /// Color preset for an AI, taken by index from the race's opponent colors;
            /// AddCarController forces null for the player.
            /// </summary>
            public string ColorPreset;

            /// <summary>
            /// Structure containing informations about the started race. Use on car init and RM Init.
            /// </summary>
            /// <param name="info">Informations about the car (Stats, Can contain the rewards).</param>
            /// <param name="isplayer">Is the player the one initialising the car. (If false the car will be consider as an AI (Car to beat)).</param>
            /// <param name="targetTime">Target time to reach for this car. (Can be used to be more loose or harsh on AIs).</param>
            /// <param name="startProgress">StartProgress of the car (CatchUp only extracted from RacingRule but only used by the rm).</param>
            public CarSetupConfig(PlayerProgressionComponent.CarInfo info, bool isplayer = false, float targetTime = -1, float startProgress = -1, string colorPreset = null)
            {
                Info = info;
                IsPLayer = isplayer;
                TargetTime = targetTime;
                StartProgress = startProgress;
                ColorPreset = colorPreset;
            }
        }

        public class RacingPhaseArgs : EventArgs
        {
            public RacingPhase OldPhase;
            public RacingPhase NewPhase;
            public RacingPhaseArgs(RacingPhase oldPhase, RacingPhase newPhase)
            {
                OldPhase = oldPhase;
                NewPhase = newPhase;
            }
        }

        /// <summary>
        /// Handle for one async load: the event is set when the load ends, the task is kept for
        /// reference, and actionOnComplete, null for the spline, runs in OnCarsAndSplineLoaded.
        /// </summary>
        public class WaitingEvent
        {
            public ManualResetEvent manualResetEvent;
            public String ID;
            public Task<GameObject> task;
            public Action actionOnComplete;

        }
        /// <summary>
        /// Tuning set for one or more racing modes; its flags choose which modes it serves.
        /// </summary>
        public class GPVariable
        {
            [Flags]
            public enum RacingModeFlags
            {
                /// <summary>
                /// One bit per mode, in the same order as the shift in
                /// SetupRacingModeConfiguration; a set can combine bits to cover several modes.
                /// </summary>
                Undefined = (1 << 0),
                Faceoff = (1 << 1),
                FaceOffBoss = (1 << 2),
                TickingClock = (1 << 3),
                CatchUp = (1 << 4),
                Derby = (1 << 5),
                StayInZone = (1 << 6),
                DragRace = (1 << 7),
                EmergencyStop = (1 << 8),
            }
            /// <summary>
            /// With this default, a set that is not given modes is the Undefined fallback.
            /// </summary>
            public RacingModeFlags RacingModeAffected { get; set; } = RacingModeFlags.Undefined;
            public float SpeedStartRange { get; set; } = 70;
            public float SpeedEndRange { get; set; } = 100;
            public float MinimumSpeedOffTheRoad { get; set; } = 50;
            public float BrakingFactorOffTheRoad { get; set; } = 5.5f;
            public float BrakingFactorOnTheRoad { get; set; } = 1f;
            public Vector3 CarsScale { get; set; } = new Vector3(2f, 2f, 2f);
            public Curve AccCurve { get; set; } = new Curve();

            public Curve BrakingCurve { get; set; } = new Curve();
        }

        /// <summary>
        /// Gameplay phases, triggers 
        /// </summary>
        public enum RacingPhase
        {
            /// <summary>
            /// The initial value of _lastPhase. The order in which phases run comes from the rule's
            /// racingPhases list, not from this enum.
            /// </summary>
            None,
            RacingLoading,
            RacingDialog,
            RacingStartCutScene,
            RacingPostCutScene,
            RacingPreGameplay,
            RacingTapToStart,
            RacingGameplay,
            RacingEndCutScene
        }

        /// <summary>
        /// Selects the speed class that getCar picks for the debug race launchers.
        /// </summary>
        public enum TypeCar
        {
            normal,
            fast,
            slow
        }
        #region Aspect-dynamic-props
        /// <summary>
        /// ComputeStats resets this to DriftingMinSpeed whenever cars are loaded, so a value set
        /// earlier does not survive loading.
        /// </summary>
        public float VisualDriftingMinSpeed
        {
            get { return _visualDriftingMinSpeed; }
            set { _visualDriftingMinSpeed = value; }
        }
        public float DriftingMinSpeed
        {
            get { return _driftingMinSpeed; }
            set { _driftingMinSpeed = value; }
        }

        // "Racing Sim"
        [Debug("Racing")]
        public static bool ActivateStatDebugger { get; set; }

        [Debug("Racing")]
        public static bool Rc_ShowSpeedometer { get; set; } = false;

        [Debug("Racing")]
        public static bool BlockAfk { get; set; }

        [Debug("Racing")]
        public static bool Rc_Cheat_OpponentUseAI { get; set; } = true;

        /// <summary>
        /// When false, Derby AIs receive the grid-slot handicap even if they have a target time.
        /// </summary>
        [Debug("Racing")]
        public static bool Rc_Cheat_OpponentUseTimeTarget { get; set; } = true;

        [Debug("Racing")]
        public static bool Rc_Cheat_HideTutorialPopUp { get; set; } = false;

        [Debug("Racing")]
        public static bool Rc_Cheat_NoGrip { get; set; } = false;

        /// <summary>
        /// Replaces every race car model with its traffic model path.
        /// </summary>
        [Debug("Graphic")]
        public static bool Rc_Cheat_UseTrafficCarInRace { get; set; } = false;

        // "Ghost Sim"
        [Debug("Graphic")]
        public static bool Rc_Cheat_AlwaysUseGhostInRace { get; set; } = false;
        [Debug("Racing")]
        public static bool Rc_Cheat_DisableTargetTimeCorr { get; set; } = false;
        [Debug("Racing")]
        public static bool Rc_Cheat_DisableReplayAcc { get; set; } = false;

        // "Perf"
        [Debug("Racing")]
        public static bool Rc_Cheat_DebugLowFPS { get; set; } = false;
        /// <summary>
        /// Only matters together with Rc_Cheat_DebugLowFPS, raising the fixed step from 0.03 s to
        /// 0.1 s.
        /// </summary>
        [Debug("Racing")]
        public static bool Rc_Cheat_DebugVeryLowFPS { get; set; } = false;

        [Debug("Racing")]
        public static bool RC_Cheat_NoVfx { get; set; } = false;
        [Debug("Racing")]
        public static bool RC_Cheat_unlimitedLap { get; set; } = false;

        // "Racing Visuals"
        [Debug("Racing")]
        public static bool RC_Cheat_NoPathArrow { get; set; } = false;
        [Debug("Racing")]
        public static bool RC_Cheat_ShowLogHud { get; set; } = false;
        /// <summary>
        /// When on, cars with a racing model path load that model instead of the regular one.
        /// </summary>
        [Debug("Racing")]
        public static bool RC_ActiveLOD3Cars { get; set; } = true;
        [Debug("Racing")]
        public static bool RC_Debug_showForceDir { get; set; } = false;
        [Debug("Racing")]
        public static bool RC_Debug_newCarBehaviour { get; set; } = false;
        [Debug("Racing")]
        public static bool RC_Debug_showDetectedTurn { get; set; } = false;
        [Debug("Racing")]
        public static bool RC_Debug_stableAcc { get; set; } = false;
        private static bool rc_Cheat_fastforward = false;

        /// <summary>
        /// When on, OnUpdate moves each car three times per frame once the race has started.
        /// </summary>
        [Debug("Racing")]
        public static bool Rc_Cheat_fastforward
        {
            get => rc_Cheat_fastforward;
            set => rc_Cheat_fastforward = value;
        }

        /// <summary>
        /// The setter also pushes the value to the first active manager's player car, when one
        /// exists, before storing it.
        /// </summary>
        [Debug("Racing")]
        public static bool Rc_Cheat_EnableAutoPilot
        {
            get => rc_Cheat_EnableAutoPilot;
            set
            {
                var playerCar = GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>().FirstOrDefault()?.GetPlayerCarController();
                if (playerCar != null)
                {
                    playerCar.ForceAutoPilot = value;
                }
                rc_Cheat_EnableAutoPilot = value;
            }
        }
        #endregion
        #endregion
    }
}
