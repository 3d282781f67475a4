/*
 * Holds the per-race state of a racing car controller and runs two per-frame routines on it. The
 * state covers spline progress, drift forces, stats, lap timing, VFX handles and turn tallies.
 * updatePathAndPerfectTurn colors the path-indicator arrows from three look-ahead force indicators
 * and the current turn angle. It also tracks the car through the spline's turns in list order,
 * grading each as perfect, good or bad and raising OnPerfectTurnFinished. updateSound pushes
 * engine RPM, throttle, grip, speed, road contact and load to the audio actor. Both routines do
 * nothing while the race manager is in player simulation or this car is simulated.
 */
using BezierSolution;
using Game.Components.Gameplay.Camera;
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;
using Ixtarex.Atlas;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.VSS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Components.Gameplay.MiniGames.racing
{
	public partial class CarControllerBase : Ixtarex.Engine.Component, IFastAccess
	{
		public ActionNeededEventArgs.Action CurrentAction = ActionNeededEventArgs.Action.Nothing;

		protected Vector3 _lateralStartedForce = default(Vector3);

		public SurfaceType SurfaceTypeCurrent { get; set; } = SurfaceType.Road;

		public bool IsInWarningStrip = false;

		/// <summary>
		/// Previous and current spline progress; updatePathAndPerfectTurn blends them to pick the
		/// indicator shape and compares progress against turn bounds.
		/// </summary>
		protected float _lastProgress = 0.0f;
		protected float progress = 0.0f;
		protected int _currentPos = 0;
		public float StartProgress { get; set; } = -1f;
		public float DiffProgressFromFirst { get; set; } = 0f;
		protected float lastMoveToDo = 0f;
		
		[Browsable(false)]
		public float MovementLerpModifier { get; set; } = 8f;
		[Browsable(false)]
		public float RotationLerpModifier { get; set; } = 10f;
		[Browsable(false)]
		public bool LookForward { get; set; } = true;
		public bool IsGoingForward { get; set; } = true;

		protected bool _onLapCompletedCalled = false;

		/// <summary>
		/// The three far-away progress values are the look-ahead points fed to computeFuturPoint,
		/// one per path-indicator force value.
		/// </summary>
		private float _lastProgressForward = -1f;
		private float _progressForwardFarAway3 = 0f;
		private float _progressForwardFarAway2 = 0f;
		private float _progressForwardFarAway1 = 0f;

		public float DistanceForwardFromTarget { get; set; } = 0.019f;
		protected bool _ForwardPosFinishRace = false;
		protected float lastForwardPosProgress = 0f;

		public float DistanceBeforeFromTarget { get; set; } = -0.019f;

		[Browsable(false)]
		public float ForwardSpeed { get; set; } = 0f;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		Vector3 _lateralForce = default(Vector3);

		public bool IsOffTheTrack { get; set; } = false;
		private bool _wasOffTrack = false;
		private bool _stuckOffTrack = false;
		private bool _playingAudioOfftrack = false;

		public bool IsCarDrifting { get; set; } = false;
		public bool IsCarBraking { get; set; } = false;
		public bool IsCarTakeOff { get; set; } = false;

		public bool IsGoingBackToTheRoad { get; set; } = false;

		private float _collidingProgress = -1f;

		private MeshComponent _debugMeshCmpt = null;

		protected SkillComponent _skillComponent = null;

		private float _totalProgressWithAutoPilotActived = 0f;
		//if we have too much angle, we warn other objects that we are in a drifting case.
		public float DriftingAngleDetection = 8f;
		//if we have too much tilt angle, we warn other objects that we are in a rolling case.
		public float RollAngleDetection = 10f;


		protected bool _countdownFinished = false;
		protected bool _countdownStarted = false;
		private bool _revvingSoundOn = false;
		private float _rpm = 0f;
		private float _rpmFactor = 2500f;

		private float _afkTime = 0f;
		private bool _forceAutoPilot = false;

		public bool IsCarSimulated { get; set; } = false;

		public virtual bool AccelatingPressed { get; set; } = false;

		public bool IsAccelating { get; set; } = false;

		public float RaceTargetTime { get; set; } = -1f;

		protected float _timeInMilliseconds = 0f;
		protected float _totalTimeInMilliseconds = 0f;
		public float BestTimeInMilliseconds { get; set; } = 0f;

		protected PlayerProgressionComponent.CarInfo _carInfo = null;
		public string ColorPreset { get; set; } = null;

		public float StatMaxSpeed { get; set; } = 185f;
		public float StatAcceleration { get; set; } = 50f;
		public float StatBraking { get; set; } = 50f;
		public float StatGrip { get; set; } = 0.9f;
		public float StatGripLap2 { get; set; } = 0.9f;
		public float StatMaxForceDrift { get; set; } = 8f;

		protected float _accelerationModifier = 1f;

		/// <summary>
		/// _GPGrip is also used as the minimum Speed for warning colors, and _GPMaxSpeed scales the
		/// speed thresholds for turn grading.
		/// </summary>
		protected float _GPMaxSpeed = 0f;
		protected float _GPGrip = 0f;

		protected float _previousTargetAverageSpeed = 0f;

		protected float _maxForceDrifting = 8f;
		protected float _minForceDrifting = 2f;
		public float ForceDrifting { get; set; } = 1f;
		protected float _driftFactorTurn = 1.8f; // closer to 1 is faster, closer to zero is slower

		private float _decreaseForceDriftingFactor = 2.5f; // Decrease Drift Force
		private float _increaseForceDriftingFactor = 1f; // Increase Drift Force

		protected float initialDriftAngle = -1f;
		protected bool initialRotationSetted = false;
		protected bool forceReseted = false;

		/// <summary>
		/// Look-ahead force values recomputed every frame; above 0.5 they can turn an arrow red,
		/// and below 0.25 they turn it green.
		/// </summary>
		private float _futurForceIndicator1 = 0f;
		private float _futurForceIndicator2 = 0f;
		private float _futurForceIndicator3 = 0f;

		protected int _currentLap = 0;

		public bool CarStopped { get; set; } = false;

		public float DistanceCameraFollow { get; set; } = 0.02f;
		protected float _distanceVfx = 10f;

		public bool ShowTargetPointOnSpline { get; set; } = false;
		public bool ShowTrajectoryOnSpline { get; set; } = false;

		public RacingProgression.RaceProg.RaceTrophy _cheatTrophy { get; set; } = RacingProgression.RaceProg.RaceTrophy.None;

		public float CurrentProg = 0f;
		protected bool _movingForward = true;


		protected float _angleFrontWithBehindPos = 0f;
		protected float _angleFrontWithBehindPosForRotation = 0f;

		protected float _currentPercentRoll = 0f;

		protected float _percentRoll = 0f;

		protected int _angleWay = 1;

		Angle NewRotation = Angle.Zero;
		protected float _currentPercentTilt = 0f;
		public float TiltAngle { get; set; } = 13f;


		protected CarEngineV2 _carRMPEngine = new CarEngineV2();

		private float _speedOnScreen = 0f;

		private float _timeOffTheTrack = 0f;
		private float _timeStayingAt0Speed = 0f;

		protected List<CameraBaseComponent> _cameraList = new List<CameraBaseComponent>();
		protected List<CameraBaseComponent> _cameraAllEffectList = new List<CameraBaseComponent>();

		[TemplateIgnore(true)]
		public bool ShowDebugSound { get; set; } = false;

		protected GameObject _carGoRotated = null;
		protected GameObject _shadow = null;

		public int IndexCarStartPos { get; set; } = 0;

		private float _rangeOfSpeedGreaterThanStartRange = 0f;

		private CarDebugger _carDebugger = new CarDebugger();

		protected float _currentRatioForRaceSimulatorResult = 1f;
		protected float _currentTotalProgressForPosition = 0f;
		protected float _currentTotalProgress = 0f;

		private int _targetIndexFromRaceSimResult = 0;

		bool InTargetTimeCorrection = false;
		string _OffRoadTracker = string.Empty;

		/// <summary>
		/// Index into the spline's TurnList of the next turn to grade; it only moves forward and
		/// wraps to 0 after the last turn.
		/// </summary>
		protected int _lastPerfectTurnIndex = 0;
		private bool _isInPerfectTurn = false;
		private bool _perfectTurnSuccess = true;
		/// <summary>
		/// Running sum and sample count give the average speed over the current turn; they are
		/// reset when a turn is entered.
		/// </summary>
		private float _averageSpeedInPerfectTurn = 0f;
		private float TotalSpeedInPerfectTurn = 0f;
		public int NbSpeedInPerfectTurn = 0;
		/// <summary>
		/// Counts graded turns the car finished without going off track, whatever grade they got.
		/// </summary>
		public int NbPerfectTurnSucceeded = 0;
		public int NbTotalPerfectTurn = 0;

		private GameObject _driftBone = null;

		private int _turnIndex = 0;
		private bool _isInTurn = false;
		private BezierSolution.SplineCreatorComponent.Turn _currentTurn = null;

		private GameObject _vfxTrailOnRoadL = null;
		private GameObject _vfxTrailOnRoadR = null;
		private GameObject _vfxTrailOnAccelerationL = null;
		private GameObject _vfxTrailOnAccelerationR = null;
		private GameObject _vfxTSmokeOnStartL = null;
		private GameObject _vfxTSmokeOnStartR = null;
		private GameObject _vfxTrailOnBorderL = null;
		private GameObject _vfxTrailOnBorderR = null;

		public string VfxPathSkidmark = "3d/VFX/race/fx_skidmarks.tx";
		private GameObject _vfxSkidmarkL = null;
		private GameObject _vfxSkidmarkR = null;

		[FileName("RedBackLight", "*.bdae;*.tx")]
		public string VfxPathRedBackLight { get; set; } = "3d/VFX/race/fx_race_back_light_00.bdae";

		[FileName("RedBackLight", "*.bdae;*.tx")]
		public string VfxPathRedBackLightTrail { get; set; } = "3d/VFX/race/fx_breaklights_trail_01.tx";

        [FileName("FrontLight", "*.bdae;*.tx")]
        public string _vfxPathFrontLight { get; set; } = "3d/VFX/vehicles/fx_vehicle_garage_front_light_00.tx";

        [FileName("FrontLight", "*.bdae;*.tx")]
        public string _vfxPathGroundLight { get; set; } = "3d/VFX/race/fx_lantern_02.tx";

        private GameObject _vfxRedBackLightL = null;
		private GameObject _vfxRedBackLightR = null;
		private GameObject _vfxRedBackLightM = null;

		private GameObject _vfxFrontLightR = null;
		private GameObject _vfxFrontLightL = null;
		private GameObject _vfxGroundLight = null;

		private GameObject _vfxRedBackLightTrailL = null;
		private GameObject _vfxRedBackLightTrailR = null;

		private GameObject _vfxCurrentTrailL = null;
		private GameObject _vfxCurrentTrailR = null;

        private GameObject _vfxCurrentSkidmarkL = null;
        private GameObject _vfxCurrentSkidmarkR = null;

		private GameObject _vfxCurrentCamera = null;
        private float _magFactor = 0.1f;


		// New Rules
		protected bool _usedAutoPilot = false;

		/// <summary>
		/// Runs only for a player-driven, non-simulated car with a path indicator, before the race
		/// finishes and unless the no-arrow cheat is on.
		/// </summary>
		protected void updatePathAndPerfectTurn()
		{
			if (!_raceManager.IsPlayerSimulation && !IsCarSimulated && _pathIndicator != null && !_raceManager.RaceFinished && !RaceManager.RC_Cheat_NoPathArrow)
			{
				Color32 colorDefault = Color32.White;
				Color32 colorWarning = Color32.Red;
				Color32 colorOk = Color32.Green;
				Color32 colorNeutral = Color32.Yellow;

				float warningAt = 0.5f;
				float okAt = 0.25f;

				// Moves AngleOfTurn halfway toward the angle between the spline tangent and the
				// car's front each call, which smooths frame-to-frame jitter.
				AngleOfTurn = GameMath.Lerp(AngleOfTurn, _tangentCurrentPoint.AngleBetween(_carGoRotated.Front).Degrees, 0.5f);
				ForceDriftingRatio = ForceDrifting / MaxForceDrifting;

				// Each indicator's previous value is passed by ref to computeFuturPoint and then
				// overwritten by its return value.
				_futurForceIndicator1 = computeFuturPoint(_progressForwardFarAway1, ref _posFarAway1, ref _futurForceIndicator1);
				_futurForceIndicator2 = computeFuturPoint(_progressForwardFarAway2, ref _posFarAway2, ref _futurForceIndicator2);
				_futurForceIndicator3 = computeFuturPoint(_progressForwardFarAway3, ref _posFarAway3, ref _futurForceIndicator3);

				float speed_factor = 0.2f;
				float angle_factor = 15f;
				float use_shot_cut_at_speed = _GPGrip;

				Color32 newColor1 = colorNeutral;
				// A warning needs all three conditions: indicator above 0.5, Speed at least
				// _GPGrip, and drift ratio above 0.2. For example, an indicator of 0.6 with a
				// drift ratio of 0.1 stays yellow, since it is neither a warning nor below 0.25.
				if (_futurForceIndicator1 > warningAt && Speed >= use_shot_cut_at_speed && ForceDriftingRatio > speed_factor)
				{
					newColor1 = colorWarning;
				}
				else if (_futurForceIndicator1 < okAt)
				{
					newColor1 = colorOk;
				}

				Color32 newColor2 = colorNeutral;
				if (_futurForceIndicator2 > warningAt && Speed >= use_shot_cut_at_speed && ForceDriftingRatio > speed_factor)
				{
					newColor2 = colorWarning;
				}
				else if (_futurForceIndicator2 < okAt)
				{
					newColor2 = colorOk;
				}

				Color32 newColor3 = colorNeutral;
				if (_futurForceIndicator3 > warningAt && Speed >= use_shot_cut_at_speed && ForceDriftingRatio > speed_factor)
				{
					newColor3 = colorWarning;
				}
				else if (_futurForceIndicator3 < okAt)
				{
					newColor3 = colorOk;
				}

				// The indicator shrinks as the angle grows: an angle of 20 gives 32/20 = 1.6. An
				// angle of exactly 15 fails the strict comparison and gives 0, so the largest
				// value is just under 32/15 ≈ 2.13.
				if (AngleOfTurn > angle_factor && Speed >= use_shot_cut_at_speed && ForceDriftingRatio > speed_factor)
				{
					ForceIndicator = 32f / AngleOfTurn;
				}
				else
				{
					ForceIndicator = 0f;
				}

				// The default arrow color follows the nearest look-ahead color.
				colorDefault = newColor1;

				// Being off the track overrides every computed color with red.
				if (IsOffTheTrack)
				{
					colorDefault = colorWarning;
					newColor1 = colorWarning;
					newColor2 = colorWarning;
					newColor3 = colorWarning;
				}

				// The shape is picked slightly behind the current progress and shifted ahead by up
				// to two shapes with drift. A drift ratio of 0.3 gives ceil(0.6) = 1 shape ahead,
				// and a ratio of 1 gives 2. The modulo wraps at the shape count, and Max clamps a
				// negative result to 0.
				float p = GameMath.Lerp(_lastProgress, progress, 0.7f);
				int currentIndex = GameMath.Max(0, (_pathIndicator.GetShapeId(p) + GameMath.CeilInt(2 * ForceDriftingRatio)) % _pathIndicator.GetNumberOfShape());

				_pathIndicator.UpdateVisiblity(currentIndex, 10, colorDefault, newColor1, newColor2, newColor3);


				// Drag races, and splines with a null or empty TurnList, skip turn grading.
				if (_raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.DragRace &&
				   _splineCreatorComponent.TurnList != null && _splineCreatorComponent.TurnList.Any())
				{

					// A turn starts being graded only when progress lies strictly between its
					// begin and end. Only the turn at _lastPerfectTurnIndex is checked, so turns
					// are graded in list order. Entering a turn asks listeners to slow down.
					if (!_isInPerfectTurn && progress > _splineCreatorComponent.TurnList.ElementAt(_lastPerfectTurnIndex).BeginProgress && progress < _splineCreatorComponent.TurnList.ElementAt(_lastPerfectTurnIndex).EndProgress)
					{
						_isInPerfectTurn = true;
						_perfectTurnSuccess = true;
						TotalSpeedInPerfectTurn = 0f;
						NbSpeedInPerfectTurn = 0;
						OnActionNeeded?.Invoke(this, new ActionNeededEventArgs(ActionNeededEventArgs.Action.SlowDown));
					}


					if (_isInPerfectTurn)
					{
						// The average is taken per call, not weighted by time, so frames with
						// longer deltas count the same as short ones.
						TotalSpeedInPerfectTurn += Speed;
						NbSpeedInPerfectTurn += 1;
						_averageSpeedInPerfectTurn = TotalSpeedInPerfectTurn / NbSpeedInPerfectTurn;

						// Once the car leaves the track during the turn, success stays false until
						// the next turn is entered.
						_perfectTurnSuccess = _perfectTurnSuccess && !IsOffTheTrack;

						if (progress >= _splineCreatorComponent.TurnList.ElementAt(_lastPerfectTurnIndex).EndProgress)
						{
							float r = _splineCreatorComponent.TurnList.ElementAt(_lastPerfectTurnIndex).FactorPerfectTurnRatio;
							
							// Perfect turn logic
							PerfectTurnEventArgs.perfectTurn result = PerfectTurnEventArgs.perfectTurn.bad;

							// With no car data, the ratios are 0.5*r for perfect and 0.2*r for
							// good; with car data, its ratios are used without r. For example,
							// _GPMaxSpeed 200, _grip 0.8, no data and r = 1 give a perfect
							// threshold of 200*(0.8+0.2*0.5) = 180 and a good threshold of
							// 200*(0.8+0.2*0.2) = 168. An average of 175 then grades good, and any
							// off-track moment grades bad.
							result =  (_perfectTurnSuccess && (_averageSpeedInPerfectTurn >= _GPMaxSpeed * (_grip + (1 - _grip) * (_carInfo.Data != null ? _carInfo.Data.PerfectTurnRatio : 0.5f * r))) ? PerfectTurnEventArgs.perfectTurn.perfect :  // Actually it's not grip created by the car that should be check here, but the track... but it's almost the same.
									  (_perfectTurnSuccess && (_averageSpeedInPerfectTurn >= _GPMaxSpeed * (_grip + (1 - _grip) * (_carInfo.Data != null ? _carInfo.Data.GoodTurnRatio : 0.2f * r))) ? PerfectTurnEventArgs.perfectTurn.good : 
									  PerfectTurnEventArgs.perfectTurn.bad));

							_isInPerfectTurn = false;

							// A failed turn leaves _perfectTurnSuccess false; it is set back to
							// true only when the next turn is entered.
							if (_perfectTurnSuccess)
							{
								_averageSpeedInPerfectTurn = 0f;
								_perfectTurnSuccess = true;
								
								NbPerfectTurnSucceeded += 1;
							}

							OnPerfectTurnFinished?.Invoke(this, new PerfectTurnEventArgs(result, _lastPerfectTurnIndex));
							
							
							// Advancing before the modulo makes the first turn the next target
							// after the last one, so grading carries into the next lap.
							_lastPerfectTurnIndex += 1;
							_lastPerfectTurnIndex %= _splineCreatorComponent.TurnList.Count;

						}


					}
				}
			}
		}
        /// <summary>
        /// Engine audio is updated only after the race starts. Adherence is the drift force ratio
        /// as a percent while drifting and 100 otherwise. Speed is the on-screen speed as a percent
        /// of StatMaxSpeed, so 92.5 with a max of 185 gives 50.
        /// </summary>
        protected void updateSound()
        {
            if (!_raceManager.IsPlayerSimulation && !IsCarSimulated)
            {
                if (_raceManager.RaceStarted)
                {
                    setEngineVariables(GetCurrentRPM(), IsAccelating ? 1.0f : 0.0f, IsCarDrifting ? ((ForceDrifting / MaxForceDrifting) * 100) : 100f, GetSpeedOnScreen() / StatMaxSpeed * 100, IsOffTheTrack ? 0.0f : 1.0f, _carRMPEngine.GetLoad());
                }
            }
        }
        
        /// <summary>
        /// The audio actor is fetched lazily on first use; if the game object has none, the
        /// null-conditional calls skip every update silently and the lookup is retried on the next
        /// call.
        /// </summary>
        protected void setEngineVariables(float rpm, float throttle, float adherence, float speed, float onRoad, float load)
        {
            if (_audioActorComponent == null)
            {
                _audioActorComponent = GameObject.GetComponent<AudioActorComponent>();
            }
            
            _audioActorComponent?.SetVariable("AE_GP_Veh_Engine_RPM", rpm);
            _audioActorComponent?.SetVariable("AE_GP_Veh_Engine_Throttle", throttle);
            _audioActorComponent?.SetVariable("AE_GP_Veh_Wheels_Adherence", adherence);
            _audioActorComponent?.SetVariable("AE_GP_Veh_Speed_Relative", speed);
            _audioActorComponent?.SetVariable("AE_GP_Veh_OnRoad", onRoad);
            _audioActorComponent?.SetVariable("AE_GP_veh_Load", load);

            // Logs each value sent to the audio actor when sound debugging is enabled.
            if (ShowDebugSound)
            {
                Ixtarex.Log.Debug("RPM : " + rpm);
                Ixtarex.Log.Debug("throttle : " + throttle);
                Ixtarex.Log.Debug("adherence : " + adherence);
                Ixtarex.Log.Debug("speed : " + speed);
                Ixtarex.Log.Debug("onRoad : " + onRoad);
                Ixtarex.Log.Debug("load : " + load);
            }
        }
	}
}
