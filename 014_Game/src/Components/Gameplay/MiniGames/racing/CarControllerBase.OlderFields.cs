/*
 * Holds the state of one racing car controller: two mode enums, the events it raises, spline
 * progress values, handling stats and their working copies, drift values, and references to
 * camera, audio, ghost, skill and VFX objects. Most members are plain storage with starting values
 * set here, so a new controller begins in TravelMode.Off, on the road surface, with zero progress
 * and lap. Only two accessors compute anything. IsPlayerControl derives its answer from IsPlayer
 * and TravelModeCurrent, and the CurrentTotalProgress setter also rewrites the lap fraction held
 * in progress. Several public members and protected fields have near-identical names but separate
 * storage, so writing one never updates the other.
 */
using BezierSolution;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.Fx;
using Ixtarex.Util;
using Game.Components.Graphics.Lighting;
using Game.Components.Gameplay.MiniGames.Events;
using Ixtarex.VSS;
using Game.Components.Gameplay.Camera;
using Game.Components.UI;
using Game.Components.PlayerProfile;
using Game.Components.Graphics._3D;
using Game.Components.Gameplay.Camera.Behaviors;
using Game.Components.Graphics.VFX;
using RacingProgression;
using Game.Components.Audio;
using static BezierSolution.SplineCreatorComponent;

namespace Game.Components.Gameplay.MiniGames.racing
{
    [KeepInHeadlessMode(false)]
    [ComponentAttribute("MiniGames/Racing")]
    public partial class CarControllerBase : Component
    {
        #region Events
        /// <summary>
        /// Only Off has an explicit value and the rest follow in declaration order, so OnRoad is 1
        /// and IsPlayerControl is 8. A default-initialized TravelMode value is Off.
        /// </summary>
        public enum TravelMode
        {
            Off = 0,
            OnRoad,
            CutMiddleRoad,
            CurrentToForward,
            OffToOn,
            OnToOff,
            BackToRoad,
            AsOff,
            IsPlayerControl
        }

        /// <summary>
        /// OnRoad is 0, so a default-initialized SurfaceType reads as OnRoad; OffRoad, OnCar and
        /// AiCar take 1 to 3 in order.
        /// </summary>
        public enum SurfaceType
        {
            OnRoad = 0,
            OffRoad,
            OnCar,
            AiCar
        }
      
        /// <summary>
        /// With these starting values IsPlayerControl reads false on every new controller until
        /// TravelModeCurrent is set to TravelMode.IsPlayerControl.
        /// </summary>
        public CarControllerBase.TravelMode TravelModeCurrent = CarControllerBase.TravelMode.Off;
        public CarControllerBase.SurfaceType SurfaceTypeCurrent = CarControllerBase.SurfaceType.OnRoad;
        public CarControllerBase.ActionNeededEventArgs.Action CurrentAction = ActionNeededEventArgs.Action.Default;
        protected Transform _cachedTransform;
        /// <summary>
        /// The property and the protected field share one storage slot, so a derived class that
        /// assigns _cachedTransform directly is seen through the getter as well.
        /// </summary>
        public Ixtarex.Engine.Transform CachedTransform { get => _cachedTransform; set { _cachedTransform = value; } }
        /// <summary>
        /// The vector is created per instance, so each controller owns its own object instead of
        /// sharing one.
        /// </summary>
        protected Vector3 _lateralStartedForce = new Vector3();
        public BezierSpline SplineMiddle;
        protected SplineCreatorComponent _splineCreatorComponent = null;
        protected float _speedAtStopped = 0;
        protected float _lastProgress = 0;
        /// <summary>
        /// From 0 to 1, to show how much the car has already gone through the track
        /// </summary>
        protected float progress = 0;
        protected int _currentPos = 0;
        protected float lastMoveToDo = 0;
        public float Speed = 300.0f;
        /// <summary>
        /// These field-like events are null until a handler subscribes, so raising any of them
        /// needs a null check or the ?. operator.
        /// </summary>
        public event EventHandler<PathCompletedEventArgs> OnLapCompleted;
        public event EventHandler<PathCompletedEventArgs> OnRaceCompleted;
        public event EventHandler<WarningTurnEventArgs> OnWarningTurnTriggered;
        public event EventHandler<WarningStripEventArgs> OnWarningStripTriggered;
        public event EventHandler<ActionNeededEventArgs> OnActionNeeded;
        public event EventHandler<PerfectTurnEventArgs> OnPerfectTurnFinished;
        /// <summary>
        /// A plain System.Action, unlike the other events, so its handlers receive no sender and no
        /// event arguments.
        /// </summary>
        public event Action OnAFK;
        protected bool _onLapCompletedCalled;
        /// <summary>
        /// Writing Progress changes only the lap fraction and leaves _currentTotalProgress
        /// untouched. The CurrentTotalProgress setter updates both values.
        /// </summary>
        public float Progress { get => progress; set { progress = value; } }
        protected float _progressForward;
        protected float _lastProgressForward;
        protected float _progressForwardFarAway3;
        protected float _progressForwardFarAway2;
        protected float _progressForwardFarAway1;
        protected bool _ForwardPosFinishRace = false;
        /// <summary>
        /// Starts at -1, below any fraction the CurrentTotalProgress setter derives from a
        /// non-negative total, so it can't equal such a value.
        /// </summary>
        protected float lastForwardPosProgress = -1.0f;
        protected bool _wasOffTrack = false;
        protected bool _stuckOffTrack = false;
        public bool IsInWarningStrip = false;
        protected bool _playingAudioOfftrack = false;
        public float StartProgress = 0.0f;
        public float DiffProgressFromFirst = 0.0f;
        protected float _collidingProgress = 0.0f;
        public float CollidingProgress { get => _collidingProgress; set { _collidingProgress = value; } }
        public float MovementLerpModifier = 1.0f;
        public float RotationLerpModifier = 1.0f;
        public bool LookForward = true;
        public bool IsGoingForward = true;
        protected MeshComponent _debugMeshCmpt;
        protected SkillComponent _skillComponent;
        protected float _progressDif;
        protected float _distanceDif;
        protected float _moveDif;
        /// <summary>
        /// Vector3 is a reference type here. These positions stay null until assigned, so any
        /// reader must expect null.
        /// </summary>
        public Vector3 CurrentTargetPos = null;
        public Vector3 PointOnSpline = null;
        public float DistanceForwardFromTarget = 0.0f;
        public Vector3 ForwardPos = null;
        public float DistanceBeforeFromTarget = 0.0f;
        public Vector3 BeforePos = null;
        public bool IsPlayer = false;
        public float ForwardSpeed = 0.0f;
        public Vector3 ProjPoint = null;
        public bool IsOffTheTrack = false;
        public bool IsCarDrifting = false;
        public bool IsCarBraking = false;
        public bool IsCarTakeOff = false;
        public bool IsGoingBackToTheRoad = false;
        protected VehicleLod3BatchingCollector _batchRender = null;
        protected GhostComponent _ghostRender = null;
        protected GhostMaskComponent _ghostMask = null;
        protected float _totalProgressWithAutoPilotActived = 0;
        protected bool _countdownFinished = false;
        public bool CountdownFinished { get => _countdownFinished; set { _countdownFinished = value; } }
        /// <summary>
        /// True only when IsPlayer is true and TravelModeCurrent is TravelMode.IsPlayerControl; an
        /// AI car in that mode still reads false. The setter discards its value, so the result
        /// changes only through those two fields.
        /// </summary>
        public bool IsPlayerControl { get => IsPlayer == false ? false : TravelModeCurrent == TravelMode.IsPlayerControl; set { } }
        protected bool _autopilotDisabledAfterStart = false;
        /// <summary>
        /// This auto-property has its own backing storage and is independent of the protected
        /// _forceAutoPilot field. Setting one leaves the other as it was.
        /// </summary>
        public bool ForceAutoPilot { get; set; } = false;
        public bool IsCarSimulated { get; set; } = false;
        public bool AccelatingPressed { get; set; } = false;
        public bool IsAccelating { get; set; } = false;
        public float RaceTargetTime { get; set; } = 0;
        protected bool _countdownStarted = false;
        protected bool _revvingSoundOn = false;
        protected float _rpm = 0.0f;
        protected float _rpmFactor = 1.0f;
        protected float _afkTime = 0;
        protected bool _forceAutoPilot = false;
        public float DriftingAngleDetection = 60.0f;
        public float RollAngleDetection = 45.0f;
        public float BestTimeInMilliseconds { get; set; } = 0.0f;
        protected VFXManager _vfxManager;
        protected RaceManager _raceManager;
        /// <summary>
        /// These two timers have no access modifier, so they are private to this class and can't be
        /// seen by derived controllers, unlike the protected fields around them.
        /// </summary>
        float _timeInMilliseconds = 0;
        float _totalTimeInMilliseconds = 0;
        protected RacingProgression.RaceProg.RaceTrophy _cheatTrophy = null;
        protected PlayerProgressionComponent.CarInfo _carInfo;
        //Caracteristics
        public string ColorPreset { get; set; } = "";
        /// <summary>
        /// Public stat inputs default to 200, 60, 50 and 50. StatGripLap2 is a separate value that
        /// starts equal to StatGrip.
        /// </summary>
        public float StatMaxSpeed { get; set; } = 200;
        public float StatAcceleration { get; set; } = 60;
        public float StatBraking { get; set; } = 50;
        public float StatGrip { get; set; } = 50;
        public float StatGripLap2 { get; set; } = 50;
        public float StatMaxForceDrift { get; set; } = 3.0f;

        /// <summary>
        /// These protected working values have no initializer, so each reads 0 until assigned. They
        /// are distinct from both the Stat properties and the tuning properties.
        /// </summary>
        protected float _accelerationModifier;
        protected float _acceleration;
        protected float _braking;
        protected float _maxSpeed;
        protected float _grip;
        protected float _GPMaxSpeed;
        protected float _GPGrip;
        public float MaxRPM { get; set; } = 8000;
        /// <summary>
        /// Public tuning values with their own defaults. MaxSpeed starts at 360 and StatMaxSpeed at
        /// 200, and the two use unrelated storage.
        /// </summary>
        public float Acceleration { get; set; } = 2f;
        public float Braking { get; set; } = 2f;
        public float MaxSpeed { get; set; } = 360.0f;
        public float Grip { get; set; } = 1f;
        public float MaxForceDrifting { get; set; } = 3.0f;
        /// <summary>
        /// The _default fields start at 0, not at the matching property defaults, and keep reading
        /// 0 until assigned.
        /// </summary>
        protected float _defaultMaxForceDrifting;
        protected float _defaultBraking;
        protected float _defaultGPGrip;
        protected float _defaultGPMaxSpeed;
        protected float _defaultGrip;
        //Drifting

        public float ForceDrifting { get; set; } = 0.0f;
        /// <summary>
        /// Property initializers run once per instance, so each controller gets its own vector
        /// objects.
        /// </summary>
        public Vector3 DriftDirectionForce { get; set; } = new Vector3();
        public Vector3 DriftDirectionForceRotated { get; set; } = new Vector3();
        //for VFX (when drifting > 0.1)
        public float DecreaseForceDriftingFactor { get; set; } = 10;
        public float IncreaseForceDriftingFactor { get; set; } = 10;
        public float CurrentPercentOfForce { get; set; } = 0;
        public float AngleOfTurn { get; set; } = 0;
        public float ForceDriftingRatio { get; set; } = 0;
        public float ForceIndicator { get; set; } = 0;

        protected float _maxForceDrifting;
        protected float _minForceDrifting;
        protected Vector3 _driftDirectionForce = new Vector3();
        protected float _driftFactorTurn = 0.0f; //quand on drift depuis un moment, force le drift
        protected float _decreaseForceDriftingFactor = 10;
        protected float _increaseForceDriftingFactor = 10;

        //Speed auto
        protected float _previousTargetAverageSpeed;
        //Revving sound
        protected float _revvingVar = 0.0f;
        protected float _revvingSin = 0;
        protected float _revvingAngle = 0;
        //First actions
        protected float initialDriftAngle;
        protected bool initialRotationSetted;
        protected bool forceReseted;

        //Movement CAR
        protected float _futurForceIndicator1 = 0.0f;
        protected float _futurForceIndicator2 = 0.0f;
        protected float _futurForceIndicator3 = 0.0f;

        #endregion
        
        #region PlayerParameters
        protected int _currentLap;
        /// <summary>
        /// Exposes _currentLap with no checks, so any int, including a negative one, can be stored.
        /// </summary>
        public int CurrentLap { get { return _currentLap; } set { _currentLap = value; } }
        public bool CarStopped { get; set; } = false;
        public float DistanceCameraFollow { get; set; } = 0;
        public GameObject CameraTarget;
        public GameObject CameraLookAt;
        public Vector3 BehindDir;

        #endregion
        
        #region VFX
        /// <summary>
        /// Private, so derived controllers can't reach these values. They start at 0 and null.
        /// </summary>
        private float _distanceVfx;
        private GameObject _vfxCameraTarget;

        public GameObject FrontWheelsL;
        public GameObject FrontWheelsR;
        public GameObject RearWheelsL;
        public GameObject RearWheelsR;

        public GameObject Chassis;
        public GameObject RearWheelLVfx;
        public GameObject RearWheelRVfx;
        public GameObject FrontWheelLVfx;
        public GameObject FrontWheelRVfx;
        public GameObject ExhaustVFxR;
        public GameObject ExhaustVFxL;
        
        #endregion

        public float CurrentProg = 0.0f;

        protected bool _movingForward = false;
        protected float _angleFrontWithBehindPos = 0.0f;
        public Vector3 ShowNormal; //for debug
        public Vector3 ShowZero; //for debug
        public Vector3 ShowForward2; //for debug
        protected float _angleFrontWithBehindPosForRotation = 0.0f;
        protected float _currentPercentRoll = 0.0f;
        protected float _percentRoll = 0.0f;
        protected int _angleWay = 1;
        public Angle NewRotation;
        protected float _currentPercentTilt = 0.0f;
        protected RaceProgress _raceHistory;
        /// <summary>
        /// A private engine reference that stays null until assigned and can't be reached from
        /// derived classes.
        /// </summary>
        CarEngineV2 _carRMPEngine;
        protected float _speedOnScreen = 0;
        protected float _timeOffTheTrack = 0; //to count the number of seconds before reSet
        protected float _timeStayingAt0Speed = 0;

        //cmp
        protected CameraEffectShake _cameraEffectShake;
        /// <summary>
        /// Both camera lists are null until assigned, because no initializer creates an empty list.
        /// </summary>
        protected List<CameraBaseComponent> _cameraList;
        protected List<CameraBaseComponent> _cameraAllEffectList; //all cameras for the player
        protected CameraBehaviorComponent _cameraEffectMagnification;
        protected float _distanceCamVariable;
        protected CameraEffectSmoothing _camSmoothing;

        protected AudioActorComponent _audioActorComponent;
        protected string _currentAudioContainer;

        protected GameObject _carGoRotated;
        protected GameObject _shadow;

        #region InfoCar

        protected float _rangeOfSpeedGreaterThanStartRange;
        protected float _distanceFromSpline;
        protected float _roadLength;
        public bool ShowTargetPointOnSpline { get; set; } = false;
        public bool ShowTrajectoryOnSpline { get; set; } = false;
        protected Vector3 _tangentCurrentPoint;
        protected Vector3 _tangentForwardPoint;
        protected Vector3 _tangentForwardFarAwayPoint;
        public float TiltAngle { get; set; } = 0;
        /// <summary>
        /// These protected positions are null until assigned. They are separate from the public
        /// PosFarAway1 to PosFarAway3 properties, which start as new vectors.
        /// </summary>
        protected Vector3 _posFarAway1;
        protected Vector3 _posFarAway2;
        protected Vector3 _posFarAway3;
        public bool ShowDebugSound { get; set; } = false;
        protected CarDebugger _carDebugger;
        public int IndexCarStartPos { get; set; } = 0;

        #endregion

        #region ProgressFromRaceSimulatorParameters
        protected float _currentRatioForRaceSimulatorResult;
        protected float _currentTotalProgressForPosition;
        protected float _currentTotalProgress = 0;
        protected int _targetIndexFromRaceSimResult = 0;

        public Vector3 PosFarAway1 { get; set; } = new Vector3();
        public Vector3 PosFarAway2 { get; set; } = new Vector3();
        public Vector3 PosFarAway3 { get; set; } = new Vector3();
        public float CurrentTotalProgressForPosition { get => _currentTotalProgressForPosition; set { _currentTotalProgressForPosition = value; } }

        /// <summary>
        /// Assigning here keeps the lap fraction in step with the whole-race value. The getter
        /// returns only the stored total.
        /// </summary>
        public float CurrentTotalProgress
        {
            get => _currentTotalProgress;
            set
            {
                _currentTotalProgress = value;
                // Keeps five decimals and then takes the fractional part. For example, 2.3456789
                // rounds to 2.34568 and leaves about 0.34568, dropping two full laps, and a whole
                // number such as 3.0 gives 0. Because rounding happens first, 0.999996 becomes 1.0
                // and gives 0. C# % keeps the sign of its left operand, so a total of -0.25 yields
                // -0.25, which is outside the 0 to 1 range.
                progress = ((float)Math.Round((value), 5)) % 1.0f;
            }
        }
        public bool InTargetTimeCorrection { get; set; } = false;

        #endregion

        protected PathIndicator _pathIndicator = null;

        #region OffRoad

        public string VfxPathSkidmark;
        protected string _OffRoadTracker = "";

        #endregion

        #region PerfectTurn

        protected float _playerAutoPilotargetTime = 0.0f; // race target time - autopilot time. For evaluation => progress in turn : new target time to travel the turn = _playerAutoPilotargetTime * progressInTurn.
        protected float _newTargetTime = 0.0f; //target time used to travel the turn = _playerAutoPilotargetTime * progressInTurn.
        /// <summary>
        /// Starts at -1, below any non-negative index, so no real index can equal its starting
        /// value.
        /// </summary>
        protected int _lastPerfectTurnIndex = -1;
        protected bool _isInPerfectTurn = false;
        protected bool _perfectTurnSuccess = false;
        protected float _averageSpeedInPerfectTurn = 0;
        /// <summary>
        /// Reads and writes the protected field directly and computes nothing.
        /// TotalSpeedInPerfectTurn and NbSpeedInPerfectTurn are stored separately and are not
        /// combined by this accessor.
        /// </summary>
        public float AverageSpeedInPerfectTurn { get => _averageSpeedInPerfectTurn; set => _averageSpeedInPerfectTurn = value; }
        public float TotalSpeedInPerfectTurn = 0;
        public int NbSpeedInPerfectTurn = 0;
        public int NbPerfectTurnSucceeded = 0;
        public int NbTotalPerfectTurn = 0;
        #endregion

        #region Drifting

        protected GameObject _driftBone;
        /// <summary>
        /// Starts at -1 with _isInTurn false, so a new controller has neither a turn index nor a
        /// turn flag set.
        /// </summary>
        protected int _turnIndex = -1;
        protected bool _isInTurn = false;
        
        /// <summary>
        /// Despite the Is prefix, these hold BezierSplineEvent references rather than flags, and
        /// they are null until assigned. IsOnExitPerfectCornering, by contrast, is a plain bool.
        /// </summary>
        protected BezierSplineEvent IsInPerfectCornering;
        
        protected BezierSplineEvent IsInPerfectCorneringName;
        
        protected bool IsOnExitPerfectCornering;
        
        /// <summary>
        /// Named through SplineCreatorComponent even though the static using at the top also brings
        /// that class's nested types into scope. It stays null until a turn is assigned.
        /// </summary>
        protected SplineCreatorComponent.Turn _currentTurn;
        protected float progressInTurn = 0.0f;

        #endregion

        #region trailAndSkidmark
        /// <summary>
        /// These fields have no access modifier, so every VFX object reference in this region is
        /// private to this class and null until assigned.
        /// </summary>
        GameObject _vfxTrailOnRoadL;
        GameObject _vfxTrailOnRoadR;
        GameObject _vfxTrailOnAccelerationL;
        GameObject _vfxTrailOnAccelerationR;
        GameObject _vfxTSmokeOnStartL;
        GameObject _vfxTSmokeOnStartR;
        GameObject _vfxTrailOnBorderL;
        GameObject _vfxTrailOnBorderR;

        GameObject _vfxSkidmarkL;
        GameObject _vfxSkidmarkR;

        GameObject _vfxCameraOnRoad;
        GameObject _vfxCameraOffRoad;
        GameObject _vfxGround;

        GameObject _vfxRedBackLightL;
        GameObject _vfxRedBackLightR;
        GameObject _vfxRedBackLightM;

        GameObject _vfxFrontLightR;
        GameObject _vfxFrontLightL;
        GameObject _vfxGroundLight;

        GameObject _vfxRedBackLightTrailL;
        GameObject _vfxRedBackLightTrailR;

        /// <summary>
        /// These two paths are private and null until set. The public VfxPath strings below, by
        /// contrast, can be assigned from outside.
        /// </summary>
        string _vfxPathFrontLight;
        string _vfxPathGroundLight;

        GameObject _vfxCurrentTrailL;
        GameObject _vfxCurrentTrailR;
        GameObject _vfxCurrentSkidmarkL;
        GameObject _vfxCurrentSkidmarkR;
        GameObject _vfxCurrentCamera;

        protected float _magProgression;
        protected float _magConstant;
        protected float _magFactor;

        bool _usedAutoPilot;
        /// <summary>
        /// These public path strings have no initializer, so each is null until assigned.
        /// </summary>
        public string VfxPathTrailOnRoad;
        public string VfxPathTrailOnAcceleration;
        public string VfxPathSmokeOnStart;
        public string VfxPathTrailOnBorder;
        public string VfxPathRedBackLight;
        public string VfxPathRedBackLightTrail;
        public string VfxPathCamera;
        public string VfxPathCameraOffRoad;
        public string VfxPathGround;
        #endregion
    }
}
