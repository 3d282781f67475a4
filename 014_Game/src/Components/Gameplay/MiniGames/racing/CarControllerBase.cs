/*
 * Holds the state and tuning of one car in the racing mini-game. Speed is passed through to an
 * engine object, and the physics values, spline positions and lap, race, warning and perfect-turn
 * callbacks are exposed as properties and delegate fields. Autopilot state is tracked across the
 * countdown: CheckAutoPilotAfterCountdown records whether autopilot was off at the start, and the
 * ForceAutoPilot setter updates camera smoothing, the fast-forward cheat flag and that record when
 * autopilot is switched off. Setting CollidingProgress fades the car toward a ghost look, finding
 * the renderers lazily under the CarRot/CarModel children.
 */
using BezierSolution;
using Game.Components.Graphics._3D;
using Game.Components.Graphics.VFX;
using Game.Components.Gameplay.Camera;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Gameplay.MiniGames.racing
{
    [KeepInHeadlessMode(false)]
    [Component("MiniGames/Racing", false)]
    public partial class CarControllerBase : Component, IFastAccess
    {
        /// <summary>
        /// Backing field for CachedTransform; the setter stores whatever it is given, with no null
        /// check.
        /// </summary>
        protected Transform _cachedTransform;
        protected SplineCreatorComponent _splineCreatorComponent;
        
        public Transform CachedTransform
        {
            get { return _cachedTransform; }
            set { _cachedTransform = value; }
        }
        public BezierSpline SplineMiddle { get; set; }
        public TravelMode TravelModeCurrent { get; set; }

        float _speedAtStopped = 0f;
        /// <summary>
        /// Both accessors go to the engine object: with no engine, the getter returns 0 and a set
        /// is silently dropped.
        /// </summary>
        public float Speed
        {
            get { return _carRMPEngine?.Speed ?? 0; }
            set { _carRMPEngine?.SetSpeed(value); }
        }


        public int CurrentPos => _currentPos;

        public float Progress { get { return progress; } set { progress = value; } }
        public float LastProgress => _lastProgress;

        [Browsable(false)]
        public Vector3 CurrentTargetPos { get; set; }

        [Browsable(false)]
        public Vector3 PointOnSpline { get; set; }

        [Browsable(false)]
        public Vector3 ForwardPos { get; set; }

        [Browsable(false)]
        public Vector3 BeforePos { get; set; }

        [Browsable(false)]
        public Vector3 ProjPoint { get => _projPoint; set => _projPoint = value; }
        private Vector3 _projPoint;

        /// <summary>
        /// True for any positive stored value; because the setter clamps into 0..1, a negative
        /// input is stored as 0 and reads as not colliding.
        /// </summary>
        public bool IsCollidingWithPlayer => _collidingProgress > 0;
		
        /// <summary>
        /// These three references are filled lazily by the CollidingProgress setter, and which of
        /// them get set depends on RaceManager.RC_ActiveLOD3Cars at the moment of lookup.
        /// </summary>
        private VehicleLod3BatchingCollector _batchRender { get; set; }
        private GhostComponent _ghostRender { get; set; }
        private GhostMaskComponent _ghostMask { get; set; }
        public float TotalProgressWithAutoPilotActived => _totalProgressWithAutoPilotActived;

        /// <summary>
        /// These are public delegate fields rather than events, so any holder of the car can
        /// replace or invoke them as well as add handlers with +=.
        /// </summary>
        public System.EventHandler<PathCompletedEventArgs> OnLapCompleted;
        public System.EventHandler<PathCompletedEventArgs> OnRaceCompleted;
        public System.EventHandler<WarningTurnEventArgs> OnWarningTurnTriggered;
        public System.EventHandler<WarningStripEventArgs> OnWarningStripTriggered;
        public System.EventHandler<ActionNeededEventArgs> OnActionNeeded;
        public System.EventHandler<PerfectTurnEventArgs> OnPerfectTurnFinished;

        /// <summary>
        /// Stores how far the car is into a collision ghost effect, from 0 to 1, and pushes that
        /// into the ghost renderers and the batched unit.
        /// </summary>
        public float CollidingProgress
        {
            get => _collidingProgress;
            set
            {
                // The equality test uses the raw value before clamping: if the current value is 1
                // and 1.5 is set, the check passes, the value clamps back to 1 and the visuals are
                // applied again.
                if (_collidingProgress == value)
                    return;
                _collidingProgress = GameMath.Clamp01(value);
                // With the always-ghost cheat on, the clamped value is still stored, but no
                // renderer is touched.
                if (RaceManager.Rc_Cheat_AlwaysUseGhostInRace)
                    return;

                // The lookup runs while either the ghost or the mask reference is missing. In LOD3
                // mode the ghost component is left null, so this block runs again on every change.
                if (_ghostRender == null || _ghostMask == null)
                {
                    var carModel = GameObject.GetChildByName("CarRot")?.GetChildByName("CarModel");
                    // LOD3 mode uses the batching collector and its mask collector; otherwise the
                    // plain ghost and mask components are used.
                    _batchRender = RaceManager.RC_ActiveLOD3Cars ? carModel?.GetComponent<VehicleLod3BatchingCollector>() : null;
                    _ghostRender = RaceManager.RC_ActiveLOD3Cars ? null : carModel?.GetComponent<GhostComponent>();
                    _ghostMask = RaceManager.RC_ActiveLOD3Cars ? carModel?.GetComponent<VehicleLod3GhostMaskCollector>()
                        : carModel?.GetComponent<GhostMaskComponent>();
                    // If there is no mask, or neither a ghost nor a batch renderer, the new value
                    // stays stored but no visuals change; the lookup is tried again on the next
                    // change.
                    if ((_ghostRender == null&& _batchRender == null )|| _ghostMask == null)
                        return;
                }

                var batch = UnitBatchingManager.GetInstance();
                // The registration id must be non-negative and inside the batching manager's unit
                // list before it is used as an index.
                if (_ghostRender != null && _ghostRender.RegistrationId > -1 && batch.UnitDataList.Count > _ghostRender.RegistrationId)
                {
                    var unitData = batch.UnitDataList.ElementAt(_ghostRender.RegistrationId);
                    // Any positive input enables the unit's object and hides its visible meshes;
                    // an input of zero or below does the reverse.
                    unitData.UnitGameObject.Enabled = value > 0f;
                    foreach (var m in unitData.VisibleMeshComponentList)
                        m.SetEnabled(value <= 0f);
                }

                // The alpha is 1 minus the progress times 3, with that product capped at 0.8. For
                // example, progress 0.1 gives 1 − 0.3 = 0.7, and any progress of about 0.267 or
                // more bottoms out at 0.2.
                if (_ghostRender != null)
                    _ghostRender.GhostAlpha = 1f - GameMath.Clamp(_collidingProgress * 3f, 0f, 0.8f);
                if (_batchRender != null)
                    _batchRender.GhostAlpha = 1f - GameMath.Clamp(_collidingProgress * 3f, 0f, 0.8f);
            }
        }

        /// <summary>
        /// Stops the burnout loop sound if it is still playing, then records whether autopilot was
        /// already off when the countdown ended.
        /// </summary>
        public void CheckAutoPilotAfterCountdown()
        {
            if (_revvingSoundOn)
            {
                _audioActorComponent?.StartAction("Stop_sfx_race_burnout_loop");
                _revvingSoundOn = false;
            }

            _autopilotDisabledAfterStart = !_forceAutoPilot;
        }

        /// <summary>
        /// The car updates once the race has started, or at any time when it is simulated.
        /// </summary>
        public virtual bool ShouldUpdate => (_raceManager.RaceStarted||IsCarSimulated);

        public bool IsPlayer { get; set; }

        public bool CountdownFinished
        {
            get { return _countdownFinished; }
            set
            {
                _countdownFinished = value;
            }
        }

        public bool ForceAutoPilot
        {
            get { return _forceAutoPilot; }
            set
            {
                // Camera smoothing is refreshed before the new value is stored.
                if (value == false)
                    _camSmoothing?.ForceUpdateState();
                _forceAutoPilot = value;
                // The used-autopilot flag is sticky: setting true marks it, and a later false
                // leaves it set.
                _usedAutoPilot = value?value:_usedAutoPilot;
                ModifyStatsForAutoPilot(value);

                if (_forceAutoPilot == false)
                {
                    // Value is false on this path, so this clears the global fast-forward cheat
                    // flag for every car.
                    RaceManager.Rc_Cheat_fastforward = value;
                    if (_camSmoothing != null)
                        _camSmoothing.Idle = false;
                }

                // Only the first switch-off after the countdown finishes passes this test. It
                // marks autopilot as disabled after start and turns off target-time correction.
                if (_autopilotDisabledAfterStart == false && _countdownFinished && value == false)
                {
                    _autopilotDisabledAfterStart = true;
                    InTargetTimeCorrection = false;
                }
            }
        }

        /// <summary>
        /// Set from the inverse of ForceAutoPilot when the countdown ends, and set to true by the
        /// first manual switch-off afterwards.
        /// </summary>
        bool _autopilotDisabledAfterStart = false;

        /// <summary>
        /// Fast-forward counts only for a car that is neither simulated nor in a player simulation.
        /// </summary>
        public bool IsFastForwardUSed => RaceManager.Rc_Cheat_fastforward && !IsCarSimulated && !_raceManager.IsPlayerSimulation;

        /// <summary>
        /// The getter is false during a player simulation even when IsPlayer is true; the setter
        /// writes IsPlayer directly.
        /// </summary>
        public bool IsPlayerControl
        {
            get => IsPlayer && (_raceManager.IsPlayerSimulation==false);
            set { IsPlayer = value; }
        }

        /// <summary>
        /// AI drives when the opponent-AI cheat is on or when the player is being simulated.
        /// </summary>
        public bool UseAI => (RaceManager.Rc_Cheat_OpponentUseAI) || _raceManager.IsPlayerSimulation;

        protected RaceManager _raceManager;

        //Physics
        protected float _acceleration;
		protected float _braking;
		protected float _maxSpeed;
		protected float _grip;
        protected float _revvingVar;
        protected float _revvingSin;
        protected float _revvingAngle;

        [Browsable(true)]
        public float TimeInMilliseconds
        {
            get { return _timeInMilliseconds; }
        }
        [Browsable(true)]
        public float TotalTimeInMilliseconds
        {
            get { return _totalTimeInMilliseconds; }
        }

        public PlayerProgressionComponent.CarInfo CarInfo
        {
            get { return _carInfo; }
        }
        public string CarId
        {
            // Reads through the car info's Data, so that data must be present.
            get { return _carInfo.Data.Id; }
        }

		/// <summary>
		/// Write-only, and unlike Speed it has no null-conditional, so an engine must exist before
		/// this is set.
		/// </summary>
		public float MaxRPM
		{
			set { _carRMPEngine.MaxRPM = value; }
		}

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

		private float _defaultMaxForceDrifting;

		private float _defaultBraking;
		protected float _defaultGPGrip;

		private float _defaultGPMaxSpeed;

		private float _defaultGrip;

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

		private Vector3 _driftDirectionForce;
		[Browsable(false)]
        public Vector3 DriftDirectionForce
        {
            get => _driftDirectionForce;
            set => _driftDirectionForce = value;
        }

        [Browsable(false)]
        public Vector3 DriftDirectionForceRotated { get; set; }

        /// <summary>
        /// Falls back to 50 when no race manager is assigned.
        /// </summary>
        protected float minimumSpeedOffTheRoad => _raceManager != null ? _raceManager.MinimumSpeedOffTheRoad : 50;

        public float CurrentPercentOfForce { get; set; }
		public float AngleOfTurn { get; set; }
		public float ForceDriftingRatio { get; set; }
        public float ForceIndicator { get; set; }
		
        public int CurrentLap
        {
            get { return _currentLap; }
            set { _currentLap = value; }
        }

        public CarEngineV2 CarRMPEngine => _carRMPEngine;
		
        public float SpeedOnScreen => _speedOnScreen;

        /// <summary>
        /// Autopilot target time for the player, in seconds.
        /// </summary>
        private float _playerAutoPilotargetTime = 1.5f; // Time in seconds
        protected float _newTargetTime = 1.5f;
        private float progressInTurn = 0.2f;

        private Vector3 _tangentCurrentPoint;
        private Vector3 _tangentForwardPoint;
        private Vector3 _tangentForwardFarAwayPoint;
        
        private Vector3 _posFarAway1;
        public Vector3 PosFarAway1 { get => _posFarAway1; set => _posFarAway1 = value; }

        private Vector3 _posFarAway2;
        [Browsable(false)]
        public Vector3 PosFarAway2 { get => _posFarAway2; set => _posFarAway2 = value; }

        private Vector3 _posFarAway3;
        [Browsable(false)]
        public Vector3 PosFarAway3 { get => _posFarAway3; set => _posFarAway3 = value; }

        public GameObject CameraTarget;
        public GameObject CameraLookAt;
        public Vector3 BehindDir;

        protected GameObject _vfxCameraTarget;
        private GameObject _vfxCameraOnRoad;
        private GameObject _vfxCameraOffRoad;
        private GameObject _vfxGround;

        protected GameObject FrontWheelsL;
        protected GameObject FrontWheelsR;
        protected GameObject RearWheelsL;
        protected GameObject RearWheelsR;

        protected GameObject Chassis;

        protected GameObject RearWheelLVfx;
        protected GameObject RearWheelRVfx;
        protected GameObject FrontWheelLVfx;
        protected GameObject FrontWheelRVfx;
        protected GameObject ExhaustVFxR;
        protected GameObject ExhaustVFxL;

        protected RaceProgress _raceHistory;
        protected CameraEffectShake _cameraEffectShake;
        protected CameraBehaviorComponent _cameraEffectMagnification;
        protected float _distanceCamVariable;
        private float _magProgression;
        private float _magConstant;
        private CameraEffectSmoothing _camSmoothing;
        protected VFXManager _vfxManager;

        private AudioActorComponent _audioActorComponent;
        private string _currentAudioContainer;

        private float _distanceFromSpline;
        private float _roadLength;

        private PathIndicator _pathIndicator;

        private float _moveDif;
        private float _progressDif;

        private float _distanceDif;
        private float _progressForward;

        #region distance strings

        /// <summary>
        /// The FileName attributes give an editor label and the *.bdae;*.tx filter for picking each
        /// VFX asset path.
        /// </summary>
        [FileName("TrailOnRoad", "*.bdae;*.tx")]
        public string VfxPathTrailOnRoad { get; set; }

        [FileName("TrailOnAcceleration", "*.bdae;*.tx")]
        public string VfxPathTrailOnAcceleration { get; set; }

        [FileName("TrailOnAcceleration", "*.bdae;*.tx")]
        public string VfxPathSmokeOnStart { get; set; }

        [FileName("TrailOnBorder", "*.bdae;*.tx")]
        public string VfxPathTrailOnBorder { get; set; }

        public string VfxPathCamera { get; set; }

        public string VfxPathCameraOffRoad { get; set; }

        public string VfxPathGround { get; set; }

        #endregion

        /// <summary>
        /// Clears the car debugger's collected data; the debugger must exist.
        /// </summary>
        public void ClearDebuggerInfo()
        {
            _carDebugger.Clear();
        }

        /// <summary>
        /// Static, so a single map is shared by all car controllers.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        public float CurrentTotalProgressForPosition
        {
            get => _currentTotalProgressForPosition;
            set => _currentTotalProgressForPosition = value;
        }

        public float CurrentTotalProgress
        {
            get => _currentTotalProgress;
            set => _currentTotalProgress = value;
        }

        public string OffRoadTracker => _OffRoadTracker;

        public float AverageSpeedInPerfectTurn { get => _averageSpeedInPerfectTurn; set => _averageSpeedInPerfectTurn = value; }

        public Action OnAFK;

        /// <summary>
        /// The creation override has an empty body, so no set-up runs here when the component is
        /// created.
        /// </summary>
        protected override void OnCreate()
        {
        }
    }
}
