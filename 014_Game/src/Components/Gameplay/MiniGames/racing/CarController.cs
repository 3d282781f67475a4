/*
 * Drives one racing-minigame car along a spline. Each externally driven OnUpdateMove step advances
 * a normalized progress value by Speed times dt and corrects it so the target point really moves
 * that distance. It then eases the car toward that target plus a lateral drift offset and turns it
 * toward a point further along the track. The same step classifies the surface from the car's
 * distance to the middle spline, changes speed through Accelerate and Deccelerate, and counts
 * laps, firing OnPathCompleted per lap and, for the player on the last lap, scoring the race and
 * firing OnRaceCompleted. OnConstantUpdate then derives on-screen speed, engine RPM, wheel spin,
 * chassis tilt and roll, trail and brake-light effects, sound variables and the shadow frame from
 * the state that step leaves.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Utils.Extensions;
using System;
using System.Collections.Generic;
using EngineAngle = Ixtarex.Engine.Angle;
using Component = Ixtarex.Engine.Component;
using System.ComponentModel;
using Ixtarex.Aspects;
using BezierSolution;
using Game.Components.Graphics.VFX;
using Game.Data.MiniGameEvents;
using Game.Components.Gameplay.MiniGames.Events;
using static Game.Components.Gameplay.MiniGames.Events.SpeedControlEventComponent;
using Game.Components.Gameplay.Camera;
using System.Linq;
using Ixtarex.VSS;

namespace Game.Components.Gameplay.MiniGames.racing
{
    [Component("MiniGames/Racing", false)]
    [KeepInHeadlessMode(false)]
    public class CarController : Component, IFastAccess
    {
        #region FIELDS
        #region BEZIER
        /// <summary>
        /// Working copy of the car's transform: update lerps its translation and slerps its
        /// rotation each frame, then writes them to GameObject (position) and the "CarRot" child
        /// (rotation). InitPosition seeds it, so it must run before the first update.
        /// </summary>
        Transform cachedTransform;
        /// <summary>
        /// Sideways offset that spreads player and AI apart at the start (player rotated +90
        /// degrees from the track direction, AI -90, length a third of the road width). update
        /// decays it toward zero and adds it to the car's target position.
        /// </summary>
        Vector3 _lateralStartedForce = new Vector3();

        public Transform CachedTransform
        {
            get { return cachedTransform; }
            set { cachedTransform = value; }
        }

        /// <summary>
        /// Written only by isOffTrack (Road, Border or Grass) and read by updateVfx to choose which
        /// wheel trail to play.
        /// </summary>
        public SurfaceType SurfaceTypeCurrent { get; set; } = SurfaceType.Road;
        /// <summary>
        /// Reference line of the track: used for start placement, for MiddleTargetPos and for the
        /// off-track distance test.
        /// </summary>
        public BezierSpline SplineMiddle { get; set; }
        /// <summary>
        /// Line the car actually follows: update reads CurrentTargetPos, BehindPos and all heading
        /// tangents from this spline.
        /// </summary>
        public BezierSpline SplinePilot { get; set; }

        BezierSpline _currentSpline;
        SplineCreatorComponent _splineCreatorComponent;
        /// <summary>
        /// True while the car is inside the outer tenth of the road's half width; isOffTrack fires
        /// OnWarningStripTriggered only when this flips.
        /// </summary>
        public bool IsInWarningStrip = false;

        public TravelMode TravelModeCurrent { get; set; }

        /// <summary>
        /// Travel speed in world units per second along the spline: update turns Speed * dt into a
        /// fraction of the spline using RaceManager.LengthSpline. It is capped by _GPMaxSpeed, not
        /// by MaxSpeed.
        /// </summary>
        public float Speed { get; set; } = 150f;

        /// <summary>
        /// Normalized position on the spline, kept in (0, 1) by checkProgress after each advance.
        /// It can sit briefly at 1 or above, or below 0, between an advance and the lap check that
        /// reads that overshoot.
        /// </summary>
        float progress = 0f;

        public float Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// Reads and writes the same field as Progress, so setting it teleports the car's spline
        /// position on the next update.
        /// </summary>
        public float NormalizedT
        {
            get { return progress; }
            set { progress = value; }
        }

        /// <summary>
        /// Point on SplinePilot at the current progress; the car's rendered position is this plus
        /// DriftDirectionForceRotated plus _lateralStartedForce, eased by MovementLerpModifier.
        /// </summary>
        public Vector3 CurrentTargetPos { get; set; }
        public Vector3 MiddleTargetPos { get; set; }

        public float RelaxationAtEndPoints { get; set; } = 0f;

        /// <summary>
        /// Multiplied by dt and clamped to 1 as the per-frame lerp weight toward the target
        /// position, e.g. 8 * 0.016 = 0.128 of the remaining gap per 60 fps frame.
        /// </summary>
        public float MovementLerpModifier { get; set; } = 8f;
        public float RotationLerpModifier { get; set; } = 10f;

        public int Accuracy { get; set; } = 100;

        public bool LookForward { get; set; } = true;

        public bool IsGoingForward { get; set; } = true;
        public EventHandler<PathCompletedEventArgs> OnPathCompleted;
        public EventHandler<PathCompletedEventArgs> OnRaceCompleted;
        public EventHandler<WarningTurnEventArgs> OnWarningTurnTriggered;
        public EventHandler<WarningStripEventArgs> OnWarningStripTriggered;

        /// <summary>
        /// Guard that stops one crossing of the spline's end from counting as several laps;
        /// checkIfWeDidALap sets it through completeLap and clears it once progress reaches the
        /// middle of the lap again.
        /// </summary>
        bool _onPathCompletedCalled = false;

        /// <summary>
        /// Offset in normalized progress for progressBehind: it is added in the direction of travel
        /// (halved while off the track), and the car turns to face the resulting BehindPos.
        /// </summary>
        public float DistanceBehindFromTarget { get; set; } = 0.019f;
        /// <summary>
        /// Negative offset for the tangent that steers the drift force: with -0.019 that tangent is
        /// sampled slightly behind the car in its direction of travel, both forward and backward.
        /// </summary>
        public float DistanceBeforeFromTarget { get; set; } = -0.019f;
        public Vector3 BehindPos { get; set; }
        public Vector3 BeforePos { get; set; }

        private float progressBehind;

        /// <summary>
        /// Distance the rendered car actually moved in the last update divided by dt; drives wheel
        /// spin and the camera and rotation smoothing.
        /// </summary>
        public float ForwardSpeed { get; set; } = 0f;

        /// <summary>
        /// Length of the drift offset goal: Accelerate grows it toward _maxForceDrifting while
        /// Speed is above _GPGrip, and Deccelerate shrinks it toward _minForceDrifting.
        /// </summary>
        public float ForceDrifting { get; set; } = 1f;

        /// <summary>
        /// Projection of the car onto the middle spline's local tangent line, recomputed by
        /// isOffTrack; the off-track recovery and the distance clamp in update rely on it.
        /// </summary>
        public Vector3 ProjPoint { get; set; } = new Vector3();



        public bool IsOffTheTrack { get; set; } = false;

        /// <summary>
        /// Set when the car leaves the road and cleared only when it accelerates while back on the
        /// road, so the warning strip is not raised while the car is still coming back from off the
        /// track.
        /// </summary>
        private bool WasOffTrack = false;

        public bool IsCarDrifting { get; set; } = false;

        public bool IsCarBraking { get; set; } = false;

        public bool IsCarTakeOff { get; set; } = false;

        /// <summary>
        /// Player-only recovery mode: entered when the car is off the track without throttle, it
        /// disables acceleration input and pulls the car back toward the spline until it is on the
        /// road again.
        /// </summary>
        public bool IsGoingBackToTheRoad { get; set; } = false;

        /// <summary>
        /// Minimum angle in degrees between the track direction and the car's front before
        /// isDrifting reports a drift.
        /// </summary>
        public float DriftingAngleDetection = 8f;
        /// <summary>
        /// Angle in degrees beyond which updateTiltAndRoll starts rolling the chassis.
        /// </summary>
        public float RollAngleDetection = 10f;

        #endregion BEZIER

        public bool IsPlayer { get; set; } = false;


        /// <summary>
        /// Raw throttle input for the player; update derives IsAccelating from it each frame.
        /// </summary>
        public bool AccelatingPressed { get; set; } = false;

        /// <summary>
        /// Effective throttle: for the player it is input while not recovering to the road, and for
        /// AI it is always true at the start of update.
        /// </summary>
        public bool IsAccelating { get; set; } = false;

        /// <summary>
        /// Lateral offset added to the spline target to show drifting; update lerps it toward the
        /// steering tangent scaled by ForceDrifting.
        /// </summary>
        private Vector3 _driftDirectionForce = new Vector3();
        public Vector3 DriftDirectionForce { get => _driftDirectionForce; set => _driftDirectionForce = value; }
        /// <summary>
        /// Drift offset actually applied to the position: equal to DriftDirectionForce except
        /// during slow off-track acceleration, where update rotates it to hold the heading recorded
        /// when that state began.
        /// </summary>
        public Vector3 DriftDirectionForceRotated { get; set; }

        VFXManager _vfxManager;

        /// <summary>
        /// Current lap time, advanced by update and reset by completeLap; _totalTimeInMilliseconds
        /// collects finished laps only.
        /// </summary>
        private float _timeInMilliseconds = 0f;
        private float _totalTimeInMilliseconds = 0f;

        [Browsable(true)]
        public float TimeInMilliseconds { get { return _timeInMilliseconds; } }


        [Browsable(true)]
        public float TotalTimeInMilliseconds { get { return _totalTimeInMilliseconds; } }

        /// <summary>
        /// Fastest finished lap; 0 means no lap finished yet, which completeLap treats as "take the
        /// first lap time".
        /// </summary>
        public float BestTimeInMilliseconds { get; set; } = 0f;
        RaceManager _raceManager;

        private SpeedControlCar _car = null;

        /// <summary>
        /// Designer stats in km/h (speed, acceleration, braking). ComputeStats converts them to m/s
        /// and maps top speed onto the race's shared speed scale.
        /// </summary>
        public float StatMaxSpeed { get; set; } = 185f;
        public float StatAcceleration { get; set; } = 50f;
        public float StatBraking { get; set; } = 50f;

        /// <summary>
        /// Fraction of _GPMaxSpeed above which drifting force grows and AI cars are capped;
        /// StatGripLap2 replaces it for AI after the first lap.
        /// </summary>
        public float StatGrip { get; set; } = 0.9f;

        public float StatGripLap2 { get; set; } = 0.9f;
        public float StatMaxForceDrift { get; set; } = 8f;
        //Global Physique Properties
        private float _acceleration = 0f;
        private float _braking = 0f;
        private float _maxSpeed = 0f;
        private float _grip = 0f;
        private float _GPMaxSpeed = 0f;
        private float _GPGrip = 0f;
        /// <summary>
        /// Speed floor used while off the track: braking there stops at this value, and slow
        /// off-track acceleration below it triggers the recovery rotation in update.
        /// </summary>
        private float _minimumSpeedOffTheRoad = 50f;

        /// <summary>
        /// Scale for the steering tangent when the drift offset points more than 45 degrees away
        /// from it; within 45 degrees the tangent is scaled by 0.7 instead.
        /// </summary>
        private float _driftFactorTurn = 1.8f;
        private float _maxForceDrifting = 8f;
        private float _minForceDrifting = 0.01f;
        /// <summary>
        /// Rate factors for shrinking and growing ForceDrifting; each step moves it by
        /// (_maxForceDrifting - _minForceDrifting) * dt * factor * ModifierSpeedFrame.
        /// </summary>
        private float _decreaseForceDriftingFactor = 0.5f;
        private float _increaseForceDriftingFactor = 0.2f;

        public float Acceleration
        {
            get => _acceleration;
            set => _acceleration = value;
        }
        public float Braking
        {
            get => _braking;
            set => _braking = value;
        }

        public float MaxSpeed
        {
            get => _maxSpeed;
            set => _maxSpeed = value;
        }

        public float Grip
        {
            get => _grip;
            set => _grip = value;
        }
        public float MaxForceDrifting
        {
            get => _maxForceDrifting;
            set => _maxForceDrifting = value;
        }
        public float MinForceDrifting
        {
            get => _minForceDrifting;
            set => _minForceDrifting = value;
        }

        public float DecreaseForceDriftingFactor
        {
            get => _decreaseForceDriftingFactor;
            set => _decreaseForceDriftingFactor = value;
        }
        public float IncreaseForceDriftingFactor
        {
            get => _increaseForceDriftingFactor;
            set => _increaseForceDriftingFactor = value;
        }

        /// <summary>
        /// Invisible object created in OnCreate and destroyed in OnDestroy; update moves it ahead
        /// of the car, further ahead at higher speed, for the camera to follow.
        /// </summary>
        public GameObject CameraTarget;
        /// <summary>
        /// Front-wheel steering nodes are the parents of FrontWheelsL/R; Chassis is tilted and
        /// rolled. All are found by fixed paths in SetWheels and stay null if the model lacks them.
        /// </summary>
        public Vector3 BehindDir;
        private GameObject FrontWheelsL;
        private GameObject FrontWheelsR;
        private GameObject RearWheelsL;
        private GameObject RearWheelsR;
        private GameObject Chassis;

        /// <summary>
        /// Rear suspension nodes that trail effects are attached to; found by an absolute path that
        /// starts at "/raceManager/".
        /// </summary>
        private GameObject RearWheelLVfx;
        private GameObject RearWheelRVfx;

        //Spline
        float initialDriftAngle = -1f;
        bool initialRotationSetted = false;
        /// <summary>
        /// Number of finished laps; completeLap increments it, and it never goes past
        /// RaceManager.NbLap through checkIfWeDidALap.
        /// </summary>
        int currentLap = 0;

        public int CurrentLap
        {
            get
            {
                return currentLap;
            }
        }

        RaceProgress _raceHistory;
        RaceResults _raceResult;
        #region VFX
        [FileName("TrailOnRoad", "*.bdae;*.tx")]
        public string VfxPathTrailOnRoad { get; set; } = "3d/VFX/race/fx_race_contact_skidmark_trail_00.bdae";
        private GameObject _vfxTrailOnRoadL = null;
        private GameObject _vfxTrailOnRoadR = null;

        [FileName("TrailOnAcceleration", "*.bdae;*.tx")]
        public string VfxPathTrailOnAcceleration { get; set; } = "3d/VFX/race/fx_race_contact_smoke_trail_00.bdae";
        private GameObject _vfxTrailOnAccelerationL = null;
        private GameObject _vfxTrailOnAccelerationR = null;

        [FileName("TrailOnGrass", "*.bdae;*.tx")]
        public string VfxPathTrailOnGrass { get; set; } = "3d/VFX/race/fx_race_contact_grass_00.tx";
        private GameObject _vfxTrailOnGrassL = null;
        private GameObject _vfxTrailOnGrassR = null;

        [FileName("TrailOnBorder", "*.bdae;*.tx")]
        public string VfxPathTrailOnBorder { get; set; } = "3d/VFX/race/fx_race_contact_dirt_00.tx";
        private GameObject _vfxTrailOnBorderL = null;
        private GameObject _vfxTrailOnBorderR = null;

        [FileName("RedBackLight", "*.bdae;*.tx")]
        public string VfxPathRedBackLight { get; set; } = "3d/VFX/race/fx_race_back_light_00.bdae";
        private GameObject _vfxRedBackLightL = null;
        private GameObject _vfxRedBackLightR = null;
        private GameObject _vfxRedBackLightM = null;
        /// <summary>
        /// Trail pair currently attached to the rear wheels, whatever its surface;
        /// stopCurrentVfxWithEndClip detaches and ends these.
        /// </summary>
        private GameObject _vfxCurrentTrailL = null;
        private GameObject _vfxCurrentTrailR = null;
        #endregion VFX

        public float DistanceCameraFollow { get; set; } = 30f;
        public bool ShowTargetPointOnSpline { get; set; } = false;
        public bool ShowTrajectoryOnSpline { get; set; } = false;

        /// <summary>
        /// Copy of progress after the arc-length correction, used as the base for progressBehind.
        /// </summary>
        public float CurrentProg = 0f;
        private bool _movingForward = true;

        /// <summary>
        /// Gear and RPM model fed the on-screen speed each constant update; its RPM drives the HUD
        /// and engine sound.
        /// </summary>
        private CarRMPEngine _carRMPEngine = new CarRMPEngine();
        float SpeedOnScreen = 0f;
        /// <summary>
        /// Unsigned angle in degrees between the track tangent and the car's front, used for roll;
        /// the ForRotation copy is mapped to 0..360 by turning side for front-wheel steering, and
        /// _angleWay is +1 or -1 by that side.
        /// </summary>
        private float _angleFrontWithBehindPos = 0f;
        private float _angleFrontWithBehindPosForRotation = 0f;
        private float _currentPercentRoll = 0f;
        private float _percentRoll = 0f;
        private int _angleWay = 1;
        /// <summary>
        /// Smoothed pitch fraction; updateTiltAndRoll multiplies it by TiltAngle to get degrees.
        /// </summary>
        private float _currentPercentTilt = 0f;
        public float TiltAngle { get; set; } = 13f;

        private CameraEffectShake _cameraEffectShake;
        /// <summary>
        /// Player-only list of main-camera components whose curve takes an external abscissa;
        /// updateCamera feeds them the speed ratio.
        /// </summary>
        private List<CameraBaseComponent> _cameraList = new List<CameraBaseComponent>();

        private AudioActorComponent _audioActorComponent;
        #endregion

        #region PROPERTIES
        public float MaxForceSpeed { get; set; }

        [TemplateIgnore(true)]
        public bool ShowDebugSound { get; set; } = false;
        #endregion

        #region UNITY
        GameObject _carGoRotated = null;
        GameObject _shadow = null;
        /// <summary>
        /// Only cleardebug touches this list in the shown code.
        /// </summary>
        private List<string> debug = new List<string>();
        /// <summary>
        /// Runs before Init; creates the camera follow target at the world root, so it has to be
        /// destroyed explicitly in OnDestroy.
        /// </summary>
        protected override void OnCreate()
        {
            CameraTarget = this.World.Root.AddGameObject(null, null, null, null, CreateOptions.None, null);
            CameraTarget.Name = "CameraTarget-" + GameObject.Name;
        }

        #endregion

        #region METHODS
        #region INIT

        /// <summary>
        /// Order matters: _raceManager must be set before InitPosition and ComputeStats, which read
        /// it, and InitPosition needs _carGoRotated, _splineCreatorComponent and SplineMiddle.
        /// Requires children named "CarRot" and "shadow" to exist.
        /// </summary>
        public void Init(RaceManager raceManager, SpeedControlCar car)
        {
            if (IsPlayer)
                _cameraList = World.MainCamera.GetComponents<CameraBaseComponent>().Where(c => c.Curve != null && c.Curve.AbscisseType == CameraBaseComponent.CameraCurve.abscisseType.ExternalVariable ).ToList();
            _carGoRotated = GameObject.GetChildByName("CarRot");
            _shadow = GameObject.GetChildByName("shadow");
            // Freezes the shadow animation so updateShadow can set its time directly as a heading.
            _shadow.GetComponent<AnimationBinderComponent>().TimeScale = 0f;
            _shadow.GetComponent<AnimationBinderComponent>().Time = 0f;
            _raceManager = raceManager;
            // The first active spline creator gives the road width used for start offsets and
            // off-track limits.
            _splineCreatorComponent = World.EnumerateActiveComponents<SplineCreatorComponent>().FirstOrDefault();
            this._vfxManager = World.GetGlobalComponent<VFXManager>();

            this._raceHistory = new RaceProgress();

            _car = car;
            InitPosition();
            // Starts the camera target on the car so the first follow lerp does not sweep in from
            // elsewhere.
            CameraTarget.WorldPosition = GameObject.WorldPosition;
            ComputeStats();
            // AI accelerates from the start; the player waits for input, and update recomputes
            // this every frame anyway.
            this.IsAccelating = !IsPlayer;
            _carRMPEngine.initGear(this.StatMaxSpeed);

            _cameraEffectShake = World.MainCamera.GetComponent<CameraEffectShake>();

        }


        /// <summary>
        /// Adds a new audio component on each call and plays the car's start sound; updateSound
        /// stays silent until this has run.
        /// </summary>
        public void InitSounds()
        {
            _audioActorComponent = GameObject.AddComponent<AudioActorComponent>();
            _audioActorComponent?.StartAction(_car.StartSound);
        }

        /// <summary>
        /// Looks up the existing audio component rather than creating one, so nothing plays if
        /// InitSounds never ran.
        /// </summary>
        public void StopSounds()
        {
            _audioActorComponent = GameObject.GetComponent<AudioActorComponent>();
            _audioActorComponent?.StartAction(_car.StopSound);
        }

        public override void OnStart()
        {
        }

        protected override void OnDestroy()
        {
            StopSounds();
            CameraTarget.Destroy();
        }
        /// <summary>
        /// Camera shake is disabled while paused and re-enabled on resume, for the player only.
        /// </summary>
        public void OnGamePauseChanged()
        {
            if (IsPlayer)
            {
                _cameraEffectShake.Enabled = !_raceManager.RaceInPause;
            }
        }

        /// <summary>
        /// Movement is driven by the caller's dt and skipped while no race manager is set or the
        /// race is paused.
        /// </summary>
        public void OnUpdateMove(float dt)
        {
            if (_raceManager != null && !_raceManager.RaceInPause)
            {
                update(dt);
                if (IsPlayer)
                {
                    updateCamera();
                }
            }
        }

        /// <summary>
        /// Visual-only updates: they run only once the race manager is ready, not paused and not
        /// finished, and use the state left by the last movement step.
        /// </summary>
        public override void OnConstantUpdate()
        {
            if (SplineMiddle != null && _raceManager != null && _raceManager.IsReady && !_raceManager.RaceInPause && !_raceManager.RaceFinished)
            {
                UpdateSpeedOnScreen();
                // Frame time is clamped to 0.2 s so a long stall cannot make the gear model jump.
                _carRMPEngine.updateGearAndRPM(GetSpeedOnScreen(), GameMath.Clamp(World.DeltaTime.Seconds, 0, 0.2f), IsPlayer, IsCarDrifting, _raceManager.RaceFinished);
                updateWheels();
                updateTiltAndRoll();
                updateVfx();
                updateSound();
                updateShadow();
            }
        }

        /// <summary>
        /// Resets lap counters and times only when RaceStarted is already true; the call is ignored
        /// otherwise.
        /// </summary>
        public void OnRaceStarted()
        {
            if (_raceManager.RaceStarted)
            {
                currentLap = 0;
                _timeInMilliseconds = 0f;
                _totalTimeInMilliseconds = 0f;
                BestTimeInMilliseconds = 0;
                _raceHistory?.Start();
            }
        }
        #endregion INIT
        #region STATS
        /// <summary>
        /// Verb so it can be rerun after editing stats. Widens the race manager's best and worst
        /// top speeds to include this car before the manager recomputes its shared scale, then
        /// derives this car's limits from it.
        /// </summary>
        [Verb]
        public void ComputeStats()
        {
            if (_raceManager.BestSpeedKmH < StatMaxSpeed || StatMaxSpeed < _raceManager.WorstSpeedKmH)
            {
                _raceManager.BestSpeedKmH = _raceManager.BestSpeedKmH < StatMaxSpeed ? StatMaxSpeed : _raceManager.BestSpeedKmH;
                _raceManager.WorstSpeedKmH = StatMaxSpeed < _raceManager.WorstSpeedKmH ? StatMaxSpeed : _raceManager.WorstSpeedKmH;
            }
            _raceManager.ComputeStats();
            //From KmH to m/s
            _acceleration = StatAcceleration * (1.0f / 3.6f);
            _braking = StatBraking * (1.0f / 3.6f);
            _maxSpeed = StatMaxSpeed * (1.0f / 3.6f);
            _grip = StatGrip;
            MaxForceDrifting = StatMaxForceDrift;

            // Maps this car's top speed onto the shared scale: with WorstSpeedKmH 150 (41.7 m/s)
            // and StatMaxSpeed 185, the margin is 9.7 m/s, so _GPMaxSpeed = SpeedStartRange + 9.7
            // * SpeedRatio; StatGrip 0.9 then puts _GPGrip at 90% of it.
            float speedProportion = _maxSpeed - (_raceManager.WorstSpeedKmH * (1.0f / 3.6f));
            _GPMaxSpeed = _raceManager.SpeedStartRange + (speedProportion * _raceManager.SpeedRatio);
            _GPGrip = _GPMaxSpeed * _grip;
        }

        #endregion

        #region SPEEDS
        /// <summary>
        /// Inverts ComputeStats' mapping so the HUD shows km/h: up to SpeedStartRange the display
        /// scales linearly from 0 to WorstSpeedKmH, above it each SpeedRatio unit adds 3.6 km/h. At
        /// Speed = _GPMaxSpeed this yields StatMaxSpeed, e.g. 185.
        /// </summary>
        public void UpdateSpeedOnScreen()
        {
            float color = 0f;
            if (Speed <= _raceManager.SpeedStartRange)
            {
                color = GameMath.Floor(Speed / _raceManager.SpeedStartRange * _raceManager.WorstSpeedKmH);
            }
            else
            {
                color = GameMath.Floor(_raceManager.WorstSpeedKmH + (Speed - _raceManager.SpeedStartRange) / _raceManager.SpeedRatio / (1.0f / 3.6f));
            }
            SpeedOnScreen = color;
        }

        public float GetSpeedOnScreen()
        {
            return SpeedOnScreen;
        }
        #endregion

        /// <summary>
        /// Raises Speed by _acceleration * dt * ModifierSpeedFrame * factor. Below _GPGrip the full
        /// step applies; above it the step shrinks by 1 - (Speed/_GPMaxSpeed)^4, e.g. at 90% of top
        /// speed only 0.344 of it. The result never exceeds _GPMaxSpeed, nor maxSpeed unless that
        /// is -1.
        /// </summary>
        public void Accelerate(float dt, float factor = 1f, float maxSpeed = -1f)
        {
            float delatSpeed = _acceleration * dt * _raceManager.ModifierSpeedFrame * factor;
            float modifier = Speed > 0 ? 1f - GameMath.Pow((Speed / _GPMaxSpeed), 4) : 1f;
            Speed = Speed + delatSpeed > _GPMaxSpeed ? _GPMaxSpeed : Speed < _GPGrip ? Speed + delatSpeed : Speed + delatSpeed * modifier;
            Speed = maxSpeed != -1f ? Speed > maxSpeed ? maxSpeed : Speed : Speed;
            // AI cars, and every car once the race is finished, are held at _GPGrip; the AI's
            // throttle flag goes false at the cap while drifting.
            if (!IsPlayer || _raceManager.RaceFinished)
            {

                if (Speed > _GPGrip)
                {
                    IsAccelating = !IsCarDrifting;
                    Speed = _GPGrip;
                }
                else
                {
                    IsAccelating = true;
                }
            }
            // Above grip speed the drift offset grows each frame toward _maxForceDrifting, and is
            // set to that value once reached.
            if (Speed > _GPGrip)
            {
                ForceDrifting = ForceDrifting < _maxForceDrifting ? ForceDrifting + (_maxForceDrifting - _minForceDrifting) * dt * this.IncreaseForceDriftingFactor * _raceManager.ModifierSpeedFrame : _maxForceDrifting;
            }


        }

        /// <summary>
        /// Lowers Speed by _braking * dt * factor * ModifierSpeedFrame but never below minSpeed,
        /// and does nothing to speed if it is already at or below minSpeed.
        /// </summary>
        public void Deccelerate(float dt, float factor = 1f, float minSpeed = 0f)
        {
            if (minSpeed < Speed)
            {
                float delatSpeed = _braking * dt * factor * _raceManager.ModifierSpeedFrame;
                Speed = Speed - delatSpeed <= minSpeed ? minSpeed : Speed - delatSpeed;
            }
            // The drift offset shrinks on the road, but off the track only once speed drops below
            // 15, so the car keeps sliding sideways when it leaves the road fast.
            if (!IsOffTheTrack || (IsOffTheTrack && Speed < 15f))
            {
                ForceDrifting = ForceDrifting > _minForceDrifting ? ForceDrifting - (_maxForceDrifting - _minForceDrifting) * dt * DecreaseForceDriftingFactor * this._raceManager.ModifierSpeedFrame : _minForceDrifting;
            }

        }

        /// <summary>
        /// Forces a finish: puts the lap counter one short of NbLap and progress past the lap
        /// boundary so checkIfWeDidALap completes the final lap, which also completes the race for
        /// the player.
        /// </summary>
        [Verb]
        public void FinishRace()
        {
            currentLap = _raceManager.NbLap - 1;
            _onPathCompletedCalled = false;
            progress = IsGoingForward ? 1f : -0.1f;
            checkIfWeDidALap();
        }

        public float GetCurrentRPM()
        {
            if (_carRMPEngine != null)
                return _carRMPEngine.currentRPM;
            return 0;
        }

        /// <summary>
        /// Fraction of the engine's maximum RPM for the HUD, 0 to 1 in normal use.
        /// </summary>
        public float GetHUDCurrentRPM()
        {
            if (_carRMPEngine != null)
                return _carRMPEngine.currentRPM / (float)_carRMPEngine.maxRPM;
            return 0;
            
        }

        #region PRIVATE
        /// <summary>
        /// Looks up wheel and chassis nodes by fixed paths under the given car; any missing node
        /// stays null and the matching visual update is skipped. Each call raises the chassis
        /// another 0.1 in world Y.
        /// </summary>
        public void SetWheels(GameObject car)
        {
            FrontWheelsL = car.FindObject(car.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Left_Front_Wheel_Suspension_CTRL/Left_Front_Wheel_CTRL");
            FrontWheelsR = car.FindObject(car.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Right_Front_Wheel_Suspension_CTRL/Right_Front_Wheel_CTRL");
            RearWheelsL = car.FindObject(car.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Left_Rear_Wheel_Suspension_CTRL/Left_Rear_Wheel_CTRL");
            RearWheelsR = car.FindObject(car.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Right_Rear_Wheel_Suspension_CTRL/Right_Rear_Wheel_CTRL");
            Chassis = car.FindObject(car.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group");
            if (Chassis != null)
            {
                Chassis.WorldPosition += new Vector3(0, 0.1f, 0);
            }
            // These two paths are absolute, so they only resolve when the car sits directly under
            // an object named "raceManager".
            RearWheelLVfx = GameObject.FindObject("/raceManager/" + GameObject.Name + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Left_Rear_Wheel_Suspension_CTRL");
            RearWheelRVfx = GameObject.FindObject("/raceManager/" + GameObject.Name + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Right_Rear_Wheel_Suspension_CTRL");
        }

        /// <summary>
        /// Places the car at the start: a tiny progress near the line, the player moved 15 units
        /// back against the travel direction and snapped to the nearest spline point, and each car
        /// pushed sideways by a third of the road width.
        /// </summary>
        void InitPosition()
        {
            progress = IsGoingForward ? 0.0001f : 0.01f;
            GameObject.WorldPosition = SplineMiddle.GetPoint(progress);
            Vector3 lateralDir;
            Vector3 direction;
            Vector3 positionDir;
            if (!IsGoingForward)
            {
                direction = SplineMiddle.GetTangent(progress);
                direction = -direction.GetNormalized();
            }
            else
            {
                direction = SplineMiddle.GetTangent(progress);
                direction = direction.GetNormalized();
            }
            lateralDir = direction;
            // Player and AI are pushed to opposite sides of the middle line by rotating the travel
            // direction by +90 or -90 degrees around Y.
            lateralDir = IsPlayer ? GameExQuat.FromEulerDeg(new Vector3(0, 90, 0)) * lateralDir : GameExQuat.FromEulerDeg(new Vector3(0, -90, 0)) * lateralDir;
            positionDir = IsPlayer ? direction.GetNormalized() * -15f : new Vector3();
            _lateralStartedForce = lateralDir.GetNormalized() * _splineCreatorComponent.WidthRoad / 3;

            // Re-finds progress for the shifted start; for the player, 15 units behind the start
            // line can land near the end of the spline, e.g. progress about 0.99.
            SplineMiddle.FindNearestPointTo(GameObject.WorldPosition + positionDir, out progress, 100f);

            GameObject.WorldPosition = SplineMiddle.GetPoint(progress);
            CurrentTargetPos = GameObject.WorldPosition;
            GameObject.WorldPosition = CurrentTargetPos + _lateralStartedForce;

            MiddleTargetPos = SplineMiddle.GetPoint(progress);
            // When the start lands in the far half of the lap for the travel direction, the guard
            // is pre-set so the first crossing of the boundary does not count as a lap.
            _onPathCompletedCalled = (progress > 0.5f && IsGoingForward) || (progress < 0.5f && !IsGoingForward);
            if (LookForward)
            {
                Quaternion targetRotation = Quaternion.LookRotation(direction, new Vector3(0, 1, 0));
                _carGoRotated.WorldRotation = targetRotation;

            }
            // Rebuilt from the placed object so update's first lerp starts from the start position
            // and heading.
            cachedTransform = default(Transform);
            cachedTransform.Translation = GameObject.WorldPosition;
            cachedTransform.Rotation = _carGoRotated.WorldRotation;
            cachedTransform.Scale = GameObject.LocalScale;
        }

        /// <summary>
        /// Measures the angle between the given track tangent and the car's front; a negative Up
        /// component of their cross product marks the other side, e.g. 20 degrees becomes 340 for
        /// steering and _angleWay -1. Below VisualDriftingMinSpeed the angles are left as they were
        /// and no drift is reported.
        /// </summary>
        private bool isDrifting(Vector3 tangentCurrentPoint)
        {

            if (Speed > _raceManager.VisualDriftingMinSpeed)
            {
                _angleFrontWithBehindPos = tangentCurrentPoint.AngleBetween(_carGoRotated.Front).Degrees;
                Vector3 cross = Vector3.Cross(tangentCurrentPoint, _carGoRotated.Front);
                _angleFrontWithBehindPosForRotation = _angleFrontWithBehindPos;
                _angleWay = 1;
                if (Vector3.Up.Dot(cross) < 0)
                {
                    _angleFrontWithBehindPosForRotation = 360 - _angleFrontWithBehindPos;
                    _angleWay = -1;
                }
                return GameMath.Abs(_angleFrontWithBehindPos) > DriftingAngleDetection;
            }
            return false;
        }

        /// <summary>
        /// Measures the car's distance from the middle spline by projecting it onto the line
        /// through MiddleTargetPos along the local tangent. With a 20-wide road (half 10), up to 10
        /// is Road with the warning strip from 9, up to about 17.7 (10 + 10/1.3) is Border, and
        /// beyond that is Grass.
        /// </summary>
        private bool isOffTrack()
        {
            Vector3 perpDirection = -(SplineMiddle.GetTangent(progress).GetNormalized() * 100);
            Vector3 side = -(SplineMiddle.GetTangent(progress).GetNormalized() * 100);

            var AB = GameObject.WorldPosition - MiddleTargetPos;
            var AC = side;

            var AClengthsqr = AC.LengthSq;
            // Standard point-on-line projection: (AB·AC / |AC|²) * AC from MiddleTargetPos;
            // scaling AC by 100 does not change the result.
            ProjPoint = (AB.Dot(AC) / AClengthsqr) * AC + MiddleTargetPos;

            //Check if player is on the off track
            float distFromCurrentMiddlePositionToGameObject = (GameObject.WorldPosition - ProjPoint).Length;
            float halfSplineCreatorComponentWidthRoad = _splineCreatorComponent.WidthRoad / 2;

            // Leaving the road always ends the warning strip, firing the inactive event if it was
            // on.
            if (distFromCurrentMiddlePositionToGameObject > halfSplineCreatorComponentWidthRoad)
            {
                if (IsInWarningStrip)
                {
                    OnWarningStripTriggered?.Invoke(this, new WarningStripEventArgs(false));
                }
                IsInWarningStrip = false;
                if (distFromCurrentMiddlePositionToGameObject < halfSplineCreatorComponentWidthRoad + halfSplineCreatorComponentWidthRoad / 1.3)
                {
                    SurfaceTypeCurrent = SurfaceType.Border;
                }
                else
                {
                    SurfaceTypeCurrent = SurfaceType.Grass;
                }
                WasOffTrack = true;
                return true;
            }
            else
            {
                // The strip turns on only if the car has not just come from off the track, so
                // returning cars get no warning on the way back in.
                if (!WasOffTrack && distFromCurrentMiddlePositionToGameObject >= halfSplineCreatorComponentWidthRoad - halfSplineCreatorComponentWidthRoad * 0.1f)
                {
                    if (!IsInWarningStrip)
                    {
                        OnWarningStripTriggered?.Invoke(this, new WarningStripEventArgs(true));
                    }
                    IsInWarningStrip = true;
                }
                if (distFromCurrentMiddlePositionToGameObject < halfSplineCreatorComponentWidthRoad - halfSplineCreatorComponentWidthRoad * 0.1f)
                {
                    if (IsInWarningStrip)
                    {
                        OnWarningStripTriggered?.Invoke(this, new WarningStripEventArgs(false));
                    }
                    IsInWarningStrip = false;
                }
                SurfaceTypeCurrent = SurfaceType.Road;
                return false;
            }
        }

        /// <summary>
        /// Returns (1 - f) raised to the frame time in seconds; update uses it with f = 1 - speed
        /// ratio, which gives ratio^dt, close to 1 for small frames.
        /// </summary>
        private float lerpFactor(float f)
        {
            return GameMath.Pow(1 - f, this.World.DeltaTime.Seconds);
        }

        private void updateWheels()
        {
            //rotation
            if (RearWheelsL != null && RearWheelsR != null && FrontWheelsR != null && FrontWheelsL != null)
            {
                // Spins all four wheels from the rear-right wheel's current angle by ForwardSpeed
                // * 360 / _GPMaxSpeed degrees per call, so spin rate follows the distance actually
                // moved.
                float currentWheelRotate = RearWheelsR.LocalRotation.ToEulerDegEx().X;
                EngineAngle angle = EngineAngle.FromDegrees(currentWheelRotate - (this.ForwardSpeed) * 360 / _GPMaxSpeed);
                RearWheelsR.LocalRotation = GameExQuat.FromEuler(angle, EngineAngle.FromDegrees(0), EngineAngle.FromDegrees(0));
                RearWheelsL.LocalRotation = RearWheelsR.LocalRotation;
                FrontWheelsL.LocalRotation = RearWheelsR.LocalRotation;
                FrontWheelsR.LocalRotation = RearWheelsR.LocalRotation;
                //Rotate the parent
                FrontWheelsL.Parent.LocalRotation = GameExQuat.FromEuler(EngineAngle.FromDegrees(0), EngineAngle.FromDegrees(_angleFrontWithBehindPosForRotation), EngineAngle.FromDegrees(0));
                FrontWheelsR.Parent.LocalRotation = GameExQuat.FromEuler(EngineAngle.FromDegrees(0), EngineAngle.FromDegrees(_angleFrontWithBehindPosForRotation), EngineAngle.FromDegrees(0));
            }
        }

        private void updateTiltAndRoll()
        {

            // Roll grows with how far the drift angle exceeds RollAngleDetection and with the
            // speed ratio: 30 degrees at half top speed gives (30 - 10) * 0.5 = 10, applied as ±5
            // degrees against the drift side and eased half-way each call.
            _percentRoll = _angleFrontWithBehindPos > RollAngleDetection ? (GameMath.Abs(_angleFrontWithBehindPos) - RollAngleDetection) * (this.Speed / this._GPMaxSpeed) : 0;
            _currentPercentRoll = GameMath.Lerp(_currentPercentRoll, _percentRoll * -_angleWay * 0.5f, 0.5f);
            IsCarTakeOff = false;
            // Under 80% of grip speed with throttle the nose lifts (take-off), aiming at 0.4 *
            // speed ratio; this also sets IsCarTakeOff for the smoke trail.
            if (Speed < _GPGrip * 0.8f && this.IsAccelating)
            {
                float angle = this.Speed / this._GPMaxSpeed * 0.2f;
                angle = this.IsAccelating ? angle * 1f : angle * -1;
                IsCarTakeOff = true;
                _currentPercentTilt = GameMath.Lerp(_currentPercentTilt, angle * 2, 0.5f);
            }
            else if (!this.IsAccelating)
            {
                float angle = this.Speed / this._GPMaxSpeed;
                angle = this.IsAccelating ? angle * 1f : angle * -1;
                _currentPercentTilt = GameMath.Lerp(_currentPercentTilt, angle, 0.1f);
            }
            else
            {
                float angle = 0;
                _currentPercentTilt = GameMath.Lerp(_currentPercentTilt, angle, 0.1f);
            }
            if (Chassis != null)
            {

                Chassis.LocalRotation = GameExQuat.FromEuler(EngineAngle.FromDegrees(_currentPercentTilt * TiltAngle), EngineAngle.FromDegrees(0), EngineAngle.FromDegrees(_currentPercentRoll));
            }
        }

        /// <summary>
        /// Builds race results only when the world's game data carries a RaceConfig; otherwise
        /// _raceResult stays as it was, possibly null.
        /// </summary>
        private void computeScore(bool isVictory, TimeSpan totalTimeAI)
        {
            var gameTLEData = this.World.GetGameTLEData();
            if (gameTLEData?.UserData is RaceConfig raceConfig)
            {
                _raceResult = new RaceResults(raceConfig, _raceHistory, totalTimeAI, isVictory);
            }
        }

        /// <summary>
        /// Publishes the results built by computeScore, so completeRace must call computeScore
        /// first.
        /// </summary>
        private void sendResultsToTle()
        {
            var gameTLEData = this.World.GetGameTLEData();
            if (gameTLEData?.UserData is RaceConfig raceConfig)
            {
                gameTLEData.SetUserDataSync(_raceResult);
            }
        }

        /// <summary>
        /// After the first finished lap, AI cars switch to StatGripLap2, which changes both their
        /// speed cap and where drifting starts.
        /// </summary>
        private void updateStatLap()
        {
            if (currentLap == 1 && !IsPlayer)
            {
                _GPGrip = _GPMaxSpeed * StatGripLap2;
            }
        }
        /// <summary>
        /// Records the finished lap time, keeps the best one (0 counts as unset), adds it to the
        /// total, wraps progress, fires OnPathCompleted with the 1-based count of finished laps,
        /// arms the guard and restarts the lap timer. The event's argument order is lap time,
        /// total, best lap, lap, score, position, AI time.
        /// </summary>
        private void completeLap()
        {
            currentLap++;
            BestTimeInMilliseconds = _timeInMilliseconds < BestTimeInMilliseconds || BestTimeInMilliseconds == 0 ? _timeInMilliseconds : BestTimeInMilliseconds;
            _totalTimeInMilliseconds += _timeInMilliseconds;
            _raceHistory.Lap();
            checkProgress(ref progress);

            int position = _raceManager.GetPosition(this);
            OnPathCompleted?.Invoke(this, new PathCompletedEventArgs(this.TimeInMilliseconds, this.TotalTimeInMilliseconds, (float)_raceHistory.bestLapTime.TotalMilliseconds, currentLap, 0, position, 0));
            _onPathCompletedCalled = true;
            _timeInMilliseconds = 0f;
        }


        /// <summary>
        /// Ends the race for everyone: sets RaceFinished, which stops further lap checks and caps
        /// all cars at grip speed, then scores and reports. The AI time is the AI car's total when
        /// the player is not first; when first, it is the configured average, or the player's total
        /// minus 1500 ms if slower, e.g. average 90 s and player 95 000 ms gives 93 500.
        /// </summary>
        private void completeRace()
        {

            _raceManager.StopSounds();
            _raceHistory.Stop();
            _raceManager.RaceFinished = true;
            this.ForceDrifting = _minForceDrifting;
            int position = _raceManager.GetPosition(this);
            checkProgress(ref progress);
            // Position 1 is treated as victory in computeScore below.
            float totalTimeAI = position != 1 ? _raceManager.GetAICarController().TotalTimeInMilliseconds : _raceManager.currentConfig.scoring.AverageTime * 1000 < _totalTimeInMilliseconds ? _totalTimeInMilliseconds - 1500 : _raceManager.currentConfig.scoring.AverageTime * 1000;
            computeScore(position == 1, TimeSpan.FromMilliseconds(totalTimeAI));
            sendResultsToTle();
            this.OnRaceCompleted?.Invoke(this, new PathCompletedEventArgs(this.TotalTimeInMilliseconds, this.TotalTimeInMilliseconds, (float)_raceHistory.bestLapTime.TotalMilliseconds, currentLap, _raceResult != null ? _raceResult.score : 0, position, totalTimeAI));

        }


        /// <summary>
        /// Counts a lap when progress passes the end of the spline in the travel direction (1 or
        /// above forward, below 0 backward) and the guard is clear. The guard is re-armed only in
        /// the middle of the lap (0.3 to 0.5 forward, 0.5 to 0.9 backward), so a car must go round
        /// before the next lap counts. Only the player can complete the race here.
        /// </summary>
        private void checkIfWeDidALap()
        {
            if (!_raceManager.RaceFinished)
            {
                if (this.IsGoingForward)
                {
                    if (this.progress >= 1)
                    {
                        if (!_onPathCompletedCalled && currentLap < _raceManager.NbLap)
                        {
                            completeLap();
                            updateStatLap();
                            if (this.currentLap == _raceManager.NbLap && IsPlayer)
                            {
                                completeRace();

                            }
                        }

                    }
                    else if (progress > 0.3f && progress < 0.5f)
                    {
                        this._onPathCompletedCalled = false;
                    }
                }
                else
                {
                    if (this.progress < 0)
                    {
                        if (!_onPathCompletedCalled && currentLap < _raceManager.NbLap)
                        {
                            completeLap();
                            updateStatLap();
                            if (this.currentLap == _raceManager.NbLap && IsPlayer)
                            {
                                completeRace();

                            }
                        }

                    }
                    else if (progress > 0.5f && progress < 0.9f)
                    {
                        this._onPathCompletedCalled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a normalized position by one turn into the spline's range, e.g. 1.02 to 0.02 and
        /// -0.03 to 0.97, and moves exactly 0 to 0.0001.
        /// </summary>
        private void checkProgress(ref float progress)
        {
            progress = progress >= 1 ? progress - 1 : progress;
            progress = progress < 0 ? 1 + progress : progress;
            progress = progress == 0 ? 0.0001f : progress;

        }

        /// <summary>
        /// One movement step: advance progress, keep the target moving exactly Speed * dt, update
        /// drift offset and heading, apply them to the car, then classify the surface and change
        /// speed for the next step. The surface and drift flags are read before being recomputed,
        /// so they describe the previous frame.
        /// </summary>
        void update(float dt)
        {
            this.IsAccelating = IsPlayer ? AccelatingPressed && !IsGoingBackToTheRoad : true;
            // Letting off the throttle while off the track switches the player into recovery,
            // which then blocks throttle until the car is back on the road.
            if (IsOffTheTrack && !this.IsAccelating && !IsGoingBackToTheRoad)
            {
                IsGoingBackToTheRoad = true;
            }


            // Frame time is clamped to 0.2 s so a stall cannot teleport the car or make a huge lap
            // jump.
            dt = GameMath.Clamp(dt, 0, 0.2f);
            IsCarBraking = !IsAccelating && Speed != 0;
            if (SplineMiddle != null && _raceManager.RaceStarted)
            {
                _currentSpline = SplinePilot;

                _timeInMilliseconds += dt * 1000;

                _movingForward = IsGoingForward;
                Vector3 oldCurrentPos = CurrentTargetPos;
                float distance = Speed * dt;
                // Converts the distance to a fraction of the spline, e.g. 50 units/s over 0.016 s
                // on a 4000-long spline adds 0.0002 to progress.
                float normalizedDistance = distance * 1.0f / _raceManager.LengthSpline;

                progress = IsGoingForward ? progress + normalizedDistance : progress - normalizedDistance;

                // The lap check must see the unwrapped value; checkProgress would hide a crossing
                // of 1 or 0.
                this.checkIfWeDidALap();
                checkProgress(ref progress);

                CurrentTargetPos = _currentSpline.GetPoint(progress);

                bool isInOffTheTrackAndIsAccelerating = IsOffTheTrack && IsAccelating;

                // Because spline parameter is not spread evenly by length, the chord between old
                // and new target can differ from the wanted distance; both the target and progress
                // are corrected so the car's speed along the track stays Speed.
                if (CurrentTargetPos != oldCurrentPos)
                {


                    float dist = Vector3.Distance(oldCurrentPos, CurrentTargetPos);
                    // Too far: e.g. wanted 2 but moved 2.5, so the target is cut back to 2 along
                    // the chord and progress is pulled back by 0.2 of this frame's step. Skipped
                    // while off-track accelerating or recovering, so the car can reach a far
                    // target.
                    if (dist > distance && (!isInOffTheTrackAndIsAccelerating && !IsGoingBackToTheRoad))
                    {
                        CurrentTargetPos = oldCurrentPos + (CurrentTargetPos - oldCurrentPos).GetNormalized() * distance;
                        if (IsGoingForward)
                        {
                            progress -= normalizedDistance * (1 - distance / dist);
                        }
                        else
                        {
                            progress += normalizedDistance * (1 - distance / dist);
                        }

                    }
                    else if (dist < distance)
                    {
                        CurrentTargetPos = oldCurrentPos + (CurrentTargetPos - oldCurrentPos).GetNormalized() * distance;
                        if (IsGoingForward)
                        {
                            progress += normalizedDistance * GameMath.Clamp(distance / dist - 1, 0, 20);
                        }
                        else
                        {
                            progress -= normalizedDistance * GameMath.Clamp(distance / dist - 1, 0, 20);
                        }
                    }


                    this.checkIfWeDidALap();
                    checkProgress(ref progress);
                    CurrentProg = this.progress;
                    MiddleTargetPos = SplineMiddle.GetPoint(progress);
                    // The heading point is placed further along the direction of travel; off the
                    // track it is only half as far, so the car turns more sharply back toward the
                    // line.
                    progressBehind = IsGoingForward ? this.CurrentProg + (DistanceBehindFromTarget * (IsOffTheTrack ? 0.5f : 1)) : this.CurrentProg - (DistanceBehindFromTarget * (IsOffTheTrack ? 0.5f : 1));
                    checkProgress(ref progressBehind);
                    BehindPos = _currentSpline.GetPoint(progressBehind);
                }
                Vector3 topLookForward;
                Vector3 centripForward;

                if (_movingForward)
                {
                    topLookForward = _currentSpline.GetTangent(progress + DistanceBeforeFromTarget);
                    centripForward = (topLookForward).GetNormalized();
                }
                else
                {
                    topLookForward = _currentSpline.GetTangent(progress - DistanceBeforeFromTarget);
                    centripForward = -(topLookForward).GetNormalized();
                }
                // During recovery the shown offset becomes the base offset and drift force drops
                // to 0, so the car slides back onto the line instead of keeping its drift.
                if (IsGoingBackToTheRoad && !isInOffTheTrackAndIsAccelerating)
                {
                    DriftDirectionForce = DriftDirectionForceRotated;
                    ForceDrifting = 0;
                }
                var factor = _driftFactorTurn;
                var factorForce = 2f;
                var driftDirectionForceDirLstCenterNorm = DriftDirectionForce.GetNormalized();
                float angleDriftDirAndCentri = (driftDirectionForceDirLstCenterNorm).AngleBetween(centripForward).Degrees;
                // Pulling toward the tangent is gentle (0.7) when the offset already points within
                // 45 degrees of it and strong (1.8) when it points elsewhere.
                centripForward = GameMath.Abs(angleDriftDirAndCentri) < 45 ? centripForward * 0.7f : centripForward * factor;
                // Rate factor from 0 to 2: proportional to Speed up to grip speed and 2 above it,
                // so slow cars change drift slowly.
                float speedV = Speed <= _GPGrip ? Speed / this._GPGrip * (float)factorForce : (float)factorForce;

                //Drifting directional
                DriftDirectionForce = !isInOffTheTrackAndIsAccelerating ? Vector3.Lerp(DriftDirectionForce, centripForward * ForceDrifting, GameMath.Clamp(dt * speedV, 0, 1)) : Vector3.Lerp(DriftDirectionForce, DriftDirectionForce * (Speed > _minimumSpeedOffTheRoad ? speedV : 1), GameMath.Clamp(dt * speedV, 0, 1));
                // Once the start offset has reached zero, an offset that puts the car more than
                // 1.1 road widths from the projection is pulled 70% of the way back to that
                // length.
                if (!initialRotationSetted && this.ProjPoint != Vector3.Zero && _lateralStartedForce == Vector3.Zero)
                {
                    float distanceWorldProjPoint = ProjPoint.Distance(GameObject.WorldPosition);
                    if (distanceWorldProjPoint > _splineCreatorComponent.WidthRoad * 1.1f)
                    {
                        DriftDirectionForce = Vector3.Lerp(DriftDirectionForce, DriftDirectionForce.GetNormalized() * _splineCreatorComponent.WidthRoad * 1.1f, 0.7f);
                    }
                }

                // Fades the start spread-out offset, faster at higher speed.
                _lateralStartedForce = Vector3.Lerp(_lateralStartedForce, Vector3.Zero, speedV * dt);


                Vector3 camTopLookForward;
                Vector3 CamForward;
                if (!_movingForward)
                {
                    camTopLookForward = _currentSpline.GetTangent(progress);
                    CamForward = -camTopLookForward.GetNormalized();
                }
                else
                {
                    camTopLookForward = _currentSpline.GetTangent(progress);
                    CamForward = camTopLookForward.GetNormalized();
                }
                Vector3 carTopLookForward;
                Vector3 forward;
                if (!_movingForward)
                {
                    carTopLookForward = _currentSpline.GetTangent(progressBehind);
                    forward = -carTopLookForward.GetNormalized();
                }
                else
                {
                    carTopLookForward = _currentSpline.GetTangent(progressBehind);
                    forward = carTopLookForward.GetNormalized();
                }

                DriftDirectionForceRotated = DriftDirectionForce;
                // Slow acceleration off the track: on its first frame progress is re-found near
                // the car's projection and the target moved there, and the difference is added to
                // the offset so the car's position does not jump; later frames rotate the offset
                // about Y by the gap between the heading angle recorded then and the current one.
                if (isInOffTheTrackAndIsAccelerating && Speed <= _minimumSpeedOffTheRoad)
                {
                    float angle;
                    if (!initialRotationSetted)
                    {
                        initialRotationSetted = true;
                        isOffTrack();
                        _splineCreatorComponent.Spline.FindNearestPointTo(ProjPoint, out progress, 200f);
                        Vector3 targetPointToProjPoint = CurrentTargetPos - ProjPoint;
                        DriftDirectionForce = DriftDirectionForce + targetPointToProjPoint;
                        DriftDirectionForceRotated = DriftDirectionForce;
                        CurrentTargetPos = ProjPoint;
                        if (!_movingForward)
                        {
                            camTopLookForward = _currentSpline.GetTangent(progress);
                            CamForward = -camTopLookForward.GetNormalized();
                        }
                        else
                        {
                            camTopLookForward = _currentSpline.GetTangent(progress);
                            CamForward = camTopLookForward.GetNormalized();
                        }
                        initialDriftAngle = Vector3.AngleAroundAxis(CamForward.GetNormalized(), DriftDirectionForceRotated.GetNormalized(), new Vector3(0, 1, 0)).Degrees;
                    }
                    angle = initialDriftAngle - Vector3.AngleAroundAxis(CamForward.GetNormalized(), DriftDirectionForceRotated.GetNormalized(), new Vector3(0, 1, 0)).Degrees;
                    DriftDirectionForceRotated = GameExQuat.FromEulerDeg(new Vector3(0, angle, 0)) * DriftDirectionForceRotated;
                }
                else
                {
                    initialRotationSetted = false;
                }

                // The car eases toward target plus shown drift plus start offset, never past it
                // since the weight is clamped to 1.
                cachedTransform.Translation = Vector3.Lerp(cachedTransform.Translation, CurrentTargetPos + DriftDirectionForceRotated + _lateralStartedForce, GameMath.Clamp(MovementLerpModifier * dt, 0, 1));

                // Measures this frame's actual move before the position is written below.
                ForwardSpeed = GameObject.WorldPosition.Distance(cachedTransform.Translation) / dt;

                float lapModifCar = ForwardSpeed / this._GPMaxSpeed;
                // Speed ratio times ratio^dt, e.g. 0.5 * 0.5^0.016 ≈ 0.494, so turning and camera
                // follow are slow at low speed.
                float lerpfactor = lapModifCar * lerpFactor(GameMath.Clamp(1f - lapModifCar, 0, 1));

                if (LookForward)
                {
                    // The car faces the heading point, or the spline tangent there while
                    // accelerating off the track; a zero vector falls back to the current front to
                    // avoid a degenerate look rotation.
                    Vector3 forwardLookForward = !isInOffTheTrackAndIsAccelerating ? BehindPos - GameObject.WorldPosition : forward;
                    Vector3 dir = forwardLookForward != Vector3.Zero ? forwardLookForward.GetNormalized() : _carGoRotated.Front.GetNormalized();
                    forwardLookForward = dir;
                    Quaternion targetRotation = Quaternion.LookRotation(forwardLookForward, new Vector3(0, 1, 0));
                    // Off the track under throttle the car turns 80% of the way each frame, so it
                    // snaps back toward the track direction.
                    cachedTransform.Rotation = !isInOffTheTrackAndIsAccelerating ? Quaternion.Slerp(cachedTransform.Rotation, targetRotation, GameMath.Clamp(lerpfactor * 0.9f, 0, 1)) : Quaternion.Slerp(cachedTransform.Rotation, targetRotation, 0.8f);
                }


                GameObject.WorldPosition = cachedTransform.Translation;
                _carGoRotated.WorldRotation = cachedTransform.Rotation;

                // Camera target leads the car by DistanceCameraFollow times the speed ratio, eased
                // with 0.15 of the turn factor.
                Vector3 posCam = Vector3.Lerp(this.CameraTarget.WorldPosition, this.GameObject.WorldPosition + _carGoRotated.Front * DistanceCameraFollow * lapModifCar, lerpfactor * 0.15f);
                this.CameraTarget.WorldPosition = posCam;

                //Check If Car is on OfftheTrack

                IsOffTheTrack = isOffTrack();

                IsCarDrifting = isDrifting(CamForward);
                if (IsPlayer && _cameraEffectShake != null)
                {
                    // Shake stays idle on the road and activates off the track.
                    _cameraEffectShake.Idle = !IsOffTheTrack;
                }
                // Throttle path: player throttle outside recovery, every AI car, and every car
                // after the finish. Off the track it also brakes 5.5 times harder but not below
                // _minimumSpeedOffTheRoad; on the road it ends the off-track state for the warning
                // strip.
                if ((!IsGoingBackToTheRoad && IsAccelating && IsPlayer) || !IsPlayer || _raceManager.RaceFinished)
                {
                    Accelerate(dt);
                    if (IsOffTheTrack)
                    {
                        Deccelerate(dt, 5.5f, _minimumSpeedOffTheRoad);


                    }
                    else
                    {
                        WasOffTrack = false;
                    }
                }
                else
                {
                    // No throttle off the track: speed is pushed up in proportion to how far the
                    // car is from its target, up to 70% of top speed, to pull it back. On the road
                    // recovery ends and the car coasts down to 0.
                    if (IsOffTheTrack)
                    {
                        Vector3 posTarget = CurrentTargetPos - GameObject.WorldPosition;
                        float lenDiff = posTarget.Length;
                        Accelerate(dt, lenDiff, _GPMaxSpeed * 0.7f);
                    }
                    else
                    {
                        IsGoingBackToTheRoad = false;
                        Deccelerate(dt, 1f, 0);
                    }
                }
                // Player-only bookkeeping: race history time and the race manager's upcoming-turn
                // warning check.
                if (IsPlayer)
                {
                    _raceHistory.Tick(dt);
                    _raceManager.CheckWarningTurn();
                }
            }
        }

        [Verb]
        public void cleardebug()
        {
            debug.Clear();
        }

        /// <summary>
        /// Verb that blocks the calling thread for one second.
        /// </summary>
        [Verb]
        public void lag()
        {
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Fires OnWarningTurnTriggered with the given distance, stored as MeterDistance in the
        /// event.
        /// </summary>
        public void TriggerWarningTurn(int distance)
        {
            this.OnWarningTurnTriggered?.Invoke(this, new WarningTurnEventArgs(distance));

        }


        /// <summary>
        /// Attaches looping rear-light effects found under "/raceManager/&lt;car name&gt;"; left
        /// and right are spawned only together, the middle light separately, and updateVfx plays or
        /// stops them with braking.
        /// </summary>
        public void spawnVfx()
        {
            GameObject lightL = this.GameObject.FindObject("/raceManager/" + GameObject.Name + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
            GameObject lightR = this.GameObject.FindObject("/raceManager/" + GameObject.Name + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
            GameObject lightM = this.GameObject.FindObject("/raceManager/" + GameObject.Name + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/M_Rear_Light_FX");
            if (lightL != null && lightR != null)
            {
                _vfxRedBackLightL = this._vfxManager.SpawnVFXOnObject(lightL, VfxPathRedBackLight, "loop", 1f, false, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                _vfxRedBackLightR = this._vfxManager.SpawnVFXOnObject(lightR, VfxPathRedBackLight, "loop", 1f, false, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
            }
            if (lightM != null)
            {
                _vfxRedBackLightM = this._vfxManager.SpawnVFXOnObject(lightM, VfxPathRedBackLight, "loop", 1f, false, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
            }
        }

        /// <summary>
        /// Moves each current trail to the world root at its current position so the marks stay
        /// behind the car while the "end" clip plays, and marks it for reuse. The current-trail
        /// fields still point to them afterward.
        /// </summary>
        private void stopCurrentVfxWithEndClip()
        {
            if (this._vfxCurrentTrailL != null)
            {
                var pos = this._vfxCurrentTrailL.WorldPosition;
                this._vfxCurrentTrailL.Parent = this.World.Root;
                this._vfxCurrentTrailL.WorldPosition = pos;
                this._vfxManager.UpdateVfx(this._vfxCurrentTrailL, null, false, null, Game.Components.Graphics.VFX.VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
            }
            if (this._vfxCurrentTrailR != null)
            {
                var pos = this._vfxCurrentTrailR.WorldPosition;
                this._vfxCurrentTrailR.Parent = this.World.Root;
                this._vfxCurrentTrailR.WorldPosition = pos;
                this._vfxManager.UpdateVfx(this._vfxCurrentTrailR, null, false, null, Game.Components.Graphics.VFX.VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
            }
        }

        /// <summary>
        /// True only for an enabled effect whose animator is running the "loop" clip and whose
        /// template source, or Collada file name, matches VfxPath; a null effect gives false.
        /// </summary>
        private bool isVfxIsAlreadyPlaying(string VfxPath, ref GameObject CurrentVfx)
        {
            if (CurrentVfx?.Enabled == true && CurrentVfx.GetComponent<EmbeddedAnimatorComponent>()?.TimeScale != 0 && CurrentVfx.GetComponent<EmbeddedAnimatorComponent>()?.CurrentClipName == "loop")
            {
                var meshToTest = CurrentVfx.Template != null ? CurrentVfx.Template.SourceName : CurrentVfx.GetColladaFileName();
                var test = meshToTest?.Equals(VfxPath);
                return (test.HasValue && test.Value);
            }
            return false;
        }

        private void updateVfx()
        {
            // Offset of -1 on the Z axis passed to every trail spawn below.
            Vector3 epsilonYOffset = new Vector3(0, 0, -1.0f);

            switch (SurfaceTypeCurrent)
            {
                // On the road: take-off plays the smoke trail, drifting or braking plays skid
                // marks, and neither stops whatever trail is running. Each trail is spawned only
                // when that effect is not already looping, so holding a state does not respawn it
                // every frame.
                case SurfaceType.Road:
                    if (IsCarTakeOff)
                    {
                        if (!isVfxIsAlreadyPlaying(VfxPathTrailOnAcceleration, ref _vfxCurrentTrailL))
                        {
                            stopCurrentVfxWithEndClip();
                            _vfxTrailOnAccelerationL = this._vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnAcceleration, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                            _vfxTrailOnAccelerationR = this._vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnAcceleration, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                            this._vfxCurrentTrailL = _vfxTrailOnAccelerationL;
                            this._vfxCurrentTrailR = _vfxTrailOnAccelerationR;
                        }
                    }
                    else if (!isVfxIsAlreadyPlaying(VfxPathTrailOnRoad, ref _vfxCurrentTrailL) && (this.IsCarDrifting || IsCarBraking))
                    {
                        stopCurrentVfxWithEndClip();
                        _vfxTrailOnRoadL = this._vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnRoad, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                        _vfxTrailOnRoadR = this._vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnRoad, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                        this._vfxCurrentTrailL = _vfxTrailOnRoadL;
                        this._vfxCurrentTrailR = _vfxTrailOnRoadR;
                    }
                    else if (!(this.IsCarDrifting || IsCarBraking))
                    {
                        stopCurrentVfxWithEndClip();
                    }
                    break;
                // Border and grass trails are respawned whenever their left effect is missing or
                // disabled, replacing any road trail.
                case SurfaceType.Border:
                    if (_vfxTrailOnBorderL is null || !_vfxTrailOnBorderL.Enabled)
                    {
                        stopCurrentVfxWithEndClip();
                        _vfxTrailOnBorderL = this._vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnBorder, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                        _vfxTrailOnBorderR = this._vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnBorder, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                        this._vfxCurrentTrailL = _vfxTrailOnBorderL;
                        this._vfxCurrentTrailR = _vfxTrailOnBorderR;
                    }
                    break;
                case SurfaceType.Grass:
                    if (_vfxTrailOnGrassL is null || !_vfxTrailOnGrassL.Enabled)
                    {
                        stopCurrentVfxWithEndClip();
                        _vfxTrailOnGrassL = this._vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnGrass, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                        _vfxTrailOnGrassR = this._vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnGrass, "loop", 1f, true, true, epsilonYOffset, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.KeepContents);
                        this._vfxCurrentTrailL = _vfxTrailOnGrassL;
                        this._vfxCurrentTrailR = _vfxTrailOnGrassR;
                    }
                    break;
                default: break;
            }
            // Brake lights play once when braking starts (while the left light is disabled) and
            // are stopped on every call while not braking.
            if (this._vfxRedBackLightL != null && this._vfxRedBackLightR != null)
            {
                if (IsCarBraking)
                {
                    if (!this._vfxRedBackLightL.Enabled)
                    {
                        this._vfxManager.PlayVfx(ref _vfxRedBackLightL);
                        this._vfxManager.PlayVfx(ref _vfxRedBackLightR);
                        if (this._vfxRedBackLightM != null)
                        {
                            this._vfxManager.PlayVfx(ref _vfxRedBackLightM);
                        }
                    }
                }
                else
                {
                    this._vfxManager.StopVfx(ref _vfxRedBackLightL);
                    this._vfxManager.StopVfx(ref _vfxRedBackLightR);
                    if (this._vfxRedBackLightM != null)
                    {
                        this._vfxManager.StopVfx(ref _vfxRedBackLightM);
                    }
                }
            }
        }
        /// <summary>
        /// Feeds Speed / _GPMaxSpeed, 0 to 1 below top speed, to the camera curves chosen in Init.
        /// </summary>
        private void updateCamera()
        {
            var abscissaValue = this.Speed / this._GPMaxSpeed;

            foreach(CameraBaseComponent camera in _cameraList)
            {
                camera.Curve.UpdateAbscisseExternal(abscissaValue);
            }
        }

        /// <summary>
        /// Turns the car's visual heading relative to the root object into a 0..360 angle by side
        /// and plays the shadow animation at that fraction, e.g. 90 degrees sets time 0.25.
        /// </summary>
        private void updateShadow()
        {
            var angle = GameObject.Front.AngleBetween(_carGoRotated.Front).Degrees;
            Vector3 cross = Vector3.Cross(GameObject.Front, _carGoRotated.Front);
            if (Vector3.Up.Dot(cross) < 0)
            {
                angle = 360 - angle;
            }
            _shadow.GetComponent<AnimationBinderComponent>().Time = angle / 360f;
        }

        /// <summary>
        /// Pushes engine state to audio each constant update: RPM, throttle 0 or 1, grip percent
        /// (ForceDrifting share of its maximum while drifting, else 100), speed as a percent of
        /// StatMaxSpeed, and 1 on road or 0 off it.
        /// </summary>
        private void updateSound()
        {
            if (this._audioActorComponent != null)
            {
                this._audioActorComponent.SetVariable("AE_GP_Veh_Engine_RPM", GetCurrentRPM());
                this._audioActorComponent.SetVariable("AE_GP_Veh_Engine_Throttle", this.IsAccelating ? 1f : 0f);
                this._audioActorComponent.SetVariable("AE_GP_Veh_Wheels_Adherence", IsCarDrifting ? ForceDrifting / MaxForceDrifting * 100f : 100f);
                this._audioActorComponent.SetVariable("AE_GP_Veh_Speed_Relative", GetSpeedOnScreen()/ StatMaxSpeed * 100f);
                this._audioActorComponent.SetVariable("AE_GP_Veh_OnRoad", IsOffTheTrack ? 0f : 1f);
            }
        }
        #endregion
        #endregion

        public class WarningTurnEventArgs : EventArgs
        {
            public int MeterDistance;

            public WarningTurnEventArgs(int meterDistance)
            {
                MeterDistance = meterDistance;
            }
        }

        public class WarningStripEventArgs : EventArgs
        {
            public bool Active;

            public WarningStripEventArgs(bool active)
            {
                Active = active;
            }
        }

        /// <summary>
        /// Data for OnPathCompleted and OnRaceCompleted. The constructor takes current lap before
        /// score and position, an order that differs from the field order.
        /// </summary>
        public class PathCompletedEventArgs : EventArgs
        {
            public float TimeInMilliseconds;
            public float TotalTimeInMilliseconds;
            public float BestLap;
            public int Position;
            public int CurrentLap;
            public int Score;
            public float AITotalTimeInMilliseconds;

            public PathCompletedEventArgs(float timeInMilliseconds, float totalTimeInMilliseconds, float bestLap, int currentLap, int score, int position, float aITotalTimeInMilliseconds)
            {
                Position = position;
                TimeInMilliseconds = timeInMilliseconds;
                CurrentLap = currentLap;
                Score = score;
                BestLap = bestLap;
                TotalTimeInMilliseconds = totalTimeInMilliseconds;
                AITotalTimeInMilliseconds = aITotalTimeInMilliseconds;
            }
        }

        /// <summary>
        /// Surface under the car as classified by isOffTrack from its distance to the middle line.
        /// </summary>
        public enum SurfaceType
        {
            Road,
            Border,
            Grass,
        }

        public enum TravelMode
        {
            Once,
            Loop,
            PingPong,
        }
    }
}
