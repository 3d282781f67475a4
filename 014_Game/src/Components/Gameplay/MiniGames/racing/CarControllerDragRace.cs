/*
 * Drives one car in a drag-race mini-game on top of CarControllerBase, handing acceleration, gear
 * changes and RPM to the engine in _carRMPEngine while the car rides sideways off a middle spline.
 * setupRacingModeElement and InitPosition place the car at the start of the spline and look up
 * named camera effects from _cameraAllEffectList, and PostInit and the OnRaceReady handler hook
 * the controller to race-manager events. Until the race starts, update holds the engine back, and
 * once the player revs in pre-gameplay it runs a countdown that advances the race phase. For the
 * player car, UpdateCamPosition moves a look-at point between the player and the first AI car and
 * swings an orbital camera by the angle to that car. completeRace counts wins, advances the race
 * index and reports the series result once IsAllRacesEnded holds.
 */
using System.Linq;

#region Ixtarex Header

using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Camera;
using Ixtarex.Cinematic.Player;
using Game.Components.Graphics.VFX;
using Ixtarex.Aspects;
#endregion

namespace Game.Components.Gameplay.MiniGames.racing
{
	/// <summary>
	/// The gear FOV, look-at and orbital camera effects are found only for the player car in
	/// setupRacingModeElement, while InitPosition looks up the smoothing effects for every
	/// instance.
	/// </summary>
	[Aspect]
	public class CarControllerDragRace : CarControllerBase
	{
		protected CameraBehaviorComponent _cameraEffectGearUpFOV;
		protected CameraBehaviorComponent _cameraEffectGearDownFOV;
		protected CameraBehaviorComponent _CameraEffectSmoothing;
		protected LookAtCameraComponent _CameraEffectLookAt;
		protected LookAtCameraComponent _CameraEffectOrbital;
		protected CameraBehaviorComponent _CameraEffectSmoothingPos;
		protected CameraBehaviorComponent _CameraEffectSmoothingOr;

		/// <summary>
		/// Raised by one in each completeRace; the series needs as many races as
		/// GetAICarsController(false) returns cars, and any cheat trophy other than None ends it
		/// early.
		/// </summary>
		public int currentRaceIdx { get; private set; } = 0;

		// Get All races were beat
		public bool IsAllRacesEnded => currentRaceIdx >= _raceManager.GetAICarsController(false).Count
			|| _cheatTrophy != RacingProgression.RaceProg.RaceTrophy.None;
		/// <summary>
		/// Milliseconds. update counts it down once the player has revved in pre-gameplay, moves to
		/// the next phase when it drops below 4000 and resets it to 10000.
		/// </summary>
		public float timeForPreGamePlayPhase = 10000;

		/// <summary>
		/// Unit vector from the spline start to its point at 0.9, used as the reference axis for
		/// the orbital camera angle.
		/// </summary>
		private Vector3 _vectorDirFromStartToEnd;
		string VfxPathExhaust = "3d/VFX/race/fx_exhaustFire_00.tx";
		bool _preGamePlayStarted = false;
		float _orbitalRotation = 0;
		/// <summary>
		/// A look-at view change is animated over _lookAtViewTotalTime milliseconds, and
		/// _lookAtViewCurrentTime is the time still left.
		/// </summary>
		bool _switchingLookAtView = false;
		TypeOflookAt _currentTypeOfLookAt = TypeOflookAt.OnMiddleCar;
		float _lookAtViewCurrentTime = 0f;
		float _lookAtViewTotalTime = 2000f;
		private enum TypeOflookAt
		{
			OnMiddleCar,
			OnPlayerCar,
		}
		public override void setupRacingModeElement()
		{
			// Every car subscribes, and the handler unsubscribes itself, so acceleration is
			// switched on once per subscription.
			_raceManager.OnRaceReady += _raceManager_OnRaceReady;
			if (IsPlayer)
			{
				_cameraEffectGearUpFOV = (CameraBehaviorComponent)_cameraAllEffectList.Where(c => c.Name == "gearChangeUpFOVEffect").FirstOrDefault();
				_cameraEffectGearDownFOV = (CameraBehaviorComponent)_cameraAllEffectList.Where(c => c.Name == "gearChangeDownFOVEffect").FirstOrDefault();
				_CameraEffectLookAt = (LookAtCameraComponent)_cameraAllEffectList.Where(c => c.Name == "LookAtCamera").FirstOrDefault();
				_CameraEffectLookAt.Target = this.CameraLookAt;
				_CameraEffectLookAt.ForceUpdate();
				_CameraEffectOrbital = (LookAtCameraComponent)_cameraAllEffectList.Where(c => c.Name == "OrbitalCamera").FirstOrDefault();
				_CameraEffectOrbital.Idle = false;
				// Starting from the orbital effect's current angle lets the lerp in
				// UpdateCamPosition begin without a jump.
				_orbitalRotation = _CameraEffectOrbital.TargetAngle.Degrees;
				_vectorDirFromStartToEnd = (_raceManager.SplineCreatorComponent.Spline.GetPoint(0.9f) - _raceManager.SplineCreatorComponent.Spline.GetPoint(0f)).GetNormalized();
			}
		}

		protected override void updateRacingModeElement(float dt)
		{
			
		}

		protected override bool isOffTrack()
		{
			// The car is never counted as off the track in this mode.
			return false;
		}

		private void _raceManager_OnRaceReady(object sender, EventArgs e)
		{
			AccelatingPressed = true;
			_raceManager.OnRaceReady -= _raceManager_OnRaceReady;
		}

		public override void OnStartPreGameplayPhase()
		{
			_raceManager.GoToNextPhase();
		}

		Vector3 _initialFront = Vector3.Zero;
		Vector3 _initialLateralForce = Vector3.Zero;
		protected override void reduceLateralInitialForce(float lerpModifier, float dt, Vector3 tangentCurrentPoint)
		{
			// A zero front vector marks the first call: the starting tangent and lateral offset
			// are captured once and every later call works from them.
			if (_initialFront == Vector3.Zero)
			{
				_initialFront = tangentCurrentPoint;
				_initialLateralForce = _lateralStartedForce;
			}
			Angle angleBetween = Vector3.AngleAroundAxis(_initialFront.GetNormalized(), tangentCurrentPoint.GetNormalized(), new Vector3(0f, 1f, 0f));
			// Rotates the original offset by the yaw between the first tangent and the current
			// one, so it stays at the same side and length as the track bends.
			_lateralStartedForce = GameExQuat.FromEuler(Angle.Zero, angleBetween, Angle.Zero) * _initialLateralForce;

		}

		bool _isSpeedAdjusted = false;
		protected override void updateProgressPossForward(float progressForward)
		{
			// On a loop, or on an open spline before _ForwardPosFinishRace is set, the target is
			// the spline point at progress plus the offset. After that it is fixed 10 units past
			// the point at 0.95 along its tangent.
			ForwardPos = (_splineCreatorComponent.IsALoopSpline) ? SplineMiddle.GetPoint(progressForward) + _lateralStartedForce : (_ForwardPosFinishRace) ? SplineMiddle.GetPoint(0.95f) +  _lateralStartedForce + SplineMiddle.GetTangent(0.95f) * 10.0f : SplineMiddle.GetPoint(progressForward) + _lateralStartedForce;
		}
		protected override void InitPosition()
		{
			// Forward cars start at 0.0001. Backward cars start at 0.01 on a loop and at 0.9 on an
			// open spline.
			progress = _splineCreatorComponent.IsALoopSpline ? (IsGoingForward ? 0.0001f : 0.01f) : IsGoingForward ? 0.0001f : 0.9f;
			this.GameObject.WorldPosition = SplineMiddle.GetPoint(progress);
			Vector3 tangent = IsGoingForward ? SplineMiddle.GetTangent(progress).GetNormalized() : -SplineMiddle.GetTangent(progress).GetNormalized();
			// Turning the tangent by +90 degrees for AI cars and -90 for the player puts them on
			// opposite sides. Dividing WidthRoad by 2.5 sets the offset length, e.g. a road 10
			// wide gives 4 units.
			Vector3 v = !IsPlayer ? GameExQuat.FromEulerDeg(new Vector3(0, 90, 0)) * tangent : GameExQuat.FromEulerDeg(new Vector3(0, -90, 0)) * tangent;
			_lateralStartedForce = v.GetNormalized() * _splineCreatorComponent.WidthRoad / 2.5f;
			// Progress is re-snapped to the nearest spline point, so CurrentTargetPos lies on the
			// centre line and only the world position carries the side offset.
			SplineMiddle.FindNearestPointTo(GameObject.WorldPosition, out progress);
			this.GameObject.WorldPosition = SplineMiddle.GetPoint(progress);
			CurrentTargetPos = this.GameObject.WorldPosition;
			this.GameObject.WorldPosition = CurrentTargetPos + _lateralStartedForce;
			PointOnSpline = SplineMiddle.GetPoint(progress);
			// Marks the lap as already passed halfway when the start is past 0.5 in the travel
			// direction. A forward car at 0.0001 gets false, and a backward car at 0.9 gets false
			// as well.
			_onLapCompletedCalled = (IsGoingForward && progress > 0.50f) || (!IsGoingForward && progress < 0.50f);
			if (IsPlayer) this.CameraLookAt = World.Root.AddGameObject(null, "CameraLookAt");
			if (LookForward)
			{
				Quaternion rot;
				if (IsGoingForward)
					rot = Quaternion.LookRotation(tangent, new Vector3(0, 1, 0));
				else
					rot = Quaternion.LookRotation(tangent, new Vector3(0, 1, 0));

				_carGoRotated.WorldRotation = rot;
			}
			// Snapshot of the starting pose, taken after position and rotation are final.
			_cachedTransform = new Transform();
			_cachedTransform.Translation = this.GameObject.WorldPosition;
			_cachedTransform.Rotation = _carGoRotated.WorldRotation;
			_cachedTransform.Scale = this.GameObject.LocalScale;
			UpdateCamPosition(0f, 1f);
			ComputeStats();

			_CameraEffectSmoothing = (CameraBehaviorComponent)_cameraAllEffectList.Where(c => c.Name == "CameraEffectSmoothing").FirstOrDefault();

			_CameraEffectSmoothingPos = (CameraBehaviorComponent)_cameraAllEffectList.Where(c => c.Name == "CameraEffectSmoothingPos").FirstOrDefault();
			_CameraEffectSmoothingOr = (CameraBehaviorComponent)_cameraAllEffectList.Where(c => c.Name == "CameraEffectSmoothingOr").FirstOrDefault();
			// Collects the main-camera components whose curves read an external variable, leaving
			// out FOV and smoothing effects. updateCamera feeds each of them the speed ratio.
			_cameraList = World.MainCamera.GetComponents<CameraBaseComponent>().Where(c => c.Curve != null && c.Curve.AbscisseType == CameraBaseComponent.CameraCurve.abscisseType.ExternalVariable && !(c is CameraEffectFOV) && !(c is CameraEffectSmoothing)).ToList();

			if (_carRMPEngine != null) 
			{
				// Paired with the unsubscribe in OnStop.
				_carRMPEngine.OnGearShifted += OnGearShifted;
			}

		}

		void OnGearShifted(object sender, CarEngineV2.ShiftGearEventArgs e)
		{
			// Each gear shift spawns the exhaust effect on both exhaust objects, set for reuse
			// rather than destruction.
			_vfxManager.SpawnVFXOnObject(ExhaustVFxR, VfxPathExhaust, "end", 3, true, false, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, CreateOptions.REPLICATION_OMIT | CreateOptions.KEEP_GAMEOBJECT_DATA);
			_vfxManager.SpawnVFXOnObject(ExhaustVFxL, VfxPathExhaust, "end", 3, true, false, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, CreateOptions.REPLICATION_OMIT | CreateOptions.KEEP_GAMEOBJECT_DATA);
		}

		protected override void Accelerate(float dt, float factor = 1f, float maxSpeed = -1f)
		{
			if (CarRMPEngine.initialized)
			{
				// The engine drives itself when the car is not under player control or when
				// ForceAutoPilot is set.
				_carRMPEngine.Accelerate(dt, !IsPlayerControl || ForceAutoPilot);
			}
		}
		public override void SetWheels(GameObject car)
		{
			base.SetWheels(car);
		}
		public float BoostAccAtStart
		{
			get
			{
				return _carRMPEngine.AccBoost;
			}
		}
		public void IncreaseRPM()
		{
			if (_raceManager != null && _raceManager.CurrentPhase == RaceManager.RacingPhase.RacingPreGameplay)
			{
				// The first press during pre-gameplay starts the countdown that update runs on
				// timeForPreGamePlayPhase.
				if (!_preGamePlayStarted)
				{
					_preGamePlayStarted = true;
				}
			}
			AccelatingPressed = true;
			_carRMPEngine.IncreaseRPM();
		}
		public void StopIncreaseRPM()
		{
			AccelatingPressed = false;
			_carRMPEngine.StopIncreaseRPM();
		}
		public override void PostInit()
		{
			if (IsPlayer)
			{
				_raceManager.OnRacingPhaseChanged += _raceManager_OnRacingPhaseChanged;
			}
			base.PostInit();
		}
		private void _raceManager_OnRacingPhaseChanged(object sender, RaceManager.RacingPhaseArgs e)
		{
			if (e.NewPhase == RaceManager.RacingPhase.RacingPreGameplay)
			{
				// speedFactor 0 makes UpdateCamPosition lerp with factor 1, so the camera snaps
				// into place when pre-gameplay begins.
				UpdateCamPosition(0f, 0f);
			}
		}
		private bool _isFovEffectActivated = false;
		public void IncreaseGear()
		{
			_isFovEffectActivated = true;
			_carRMPEngine.ChangeGear(_carRMPEngine.CurrentGear + 1);
			// The FOV effects are touched only when both were found. A gear up restarts the
			// gear-up curve from its start.
			if (_cameraEffectGearDownFOV != null && _cameraEffectGearUpFOV != null)
			{
				_cameraEffectGearUpFOV.Curve.Reset();
				_cameraEffectGearUpFOV.Idle = false;
			}
		}

		public void DecreaseGear()
		{
			_isFovEffectActivated = true;
			_carRMPEngine.ChangeGear(_carRMPEngine.CurrentGear - 1);
			if (_cameraEffectGearDownFOV != null && _cameraEffectGearUpFOV != null)
			{
				// The gear-up effect is idled first so the two FOV effects never run at once.
				_cameraEffectGearUpFOV.Idle = true;
				_cameraEffectGearDownFOV.Curve.Reset();
				_cameraEffectGearDownFOV.Idle = false;
			}
		}

		private int _winCount = 0;
		/// <summary>
		/// Simulates a full run from gear 1 in 0.03 s steps until the spline length is covered,
		/// then scales max speed and acceleration by the ratio of that time to RaceTargetTime,
		/// pushed 30% further from 1. For example, 9 s against a 10 s target gives 0.87, and 12 s
		/// gives 1.26. It recurses until currentPass reaches 4, so starting at 0 runs four passes.
		/// </summary>
		private void ComputeMaxSpeedAndAcceleration(int currentPass)
		{
			if (currentPass < 4)
			{
				float lengthSpline = _raceManager.LengthSpline;
				float currentLengthDone = 0f;
				float currentTimeDone = 0f;
				float deltaTime = 0.03f;
				_carRMPEngine.ChangeGear(1);
				while (currentLengthDone < lengthSpline)
				{
					currentTimeDone += deltaTime;
					_carRMPEngine.Accelerate(deltaTime, true);
					currentLengthDone += _carRMPEngine.Speed * deltaTime;
				}
				float valueReached = currentTimeDone / RaceTargetTime;
				valueReached = valueReached < 1f ? valueReached - (1f - valueReached) * 0.3f : valueReached + (valueReached - 1f) * 0.3f;
				_GPMaxSpeed *= valueReached;
				_acceleration *= valueReached;
				_carRMPEngine.AdjustSpeed(_GPMaxSpeed, _acceleration);
				_carRMPEngine.ChangeGear(0);
				_carRMPEngine.SetSpeed(0f);
				ComputeMaxSpeedAndAcceleration(currentPass + 1);
			}
		}

		public override void OnRaceStarted()
		{
			base.OnRaceStarted();
			// A car still in neutral at the start is put in first gear with the throttle pressed.
			if (_carRMPEngine.CurrentGear == 0)
			{
				AccelatingPressed = true;
				_carRMPEngine.ChangeGear(1);
			}
		}

		protected override void completeRace()
		{
			_raceManager.StopSounds();
			AccelatingPressed = false;
			_raceManager.RaceFinished = true;
			ForceDrifting = _minForceDrifting;
			// Position and progress are refreshed before _currentPos is read for the win count.
			UpdateCarPosition();
			CheckProgress(ref progress);
			if (_currentPos == 1)
			{
				_winCount++;
			}
			currentRaceIdx++;

			List<float> AIRankingList = new List<float>();
			// Collects total times of enabled AI cars only, sorted ascending for the completion
			// event.
			foreach (CarControllerBase car in _raceManager.GetAICarsController(false).Where(c=>c.GameObject.Enabled))
			{
				AIRankingList.Add(car.GetRaceTotalTime());
			}
			AIRankingList.Sort();
			RacingProgression racingProgression = World.GetRacingProgression();
			if (racingProgression != null && racingProgression.__CurrentRacingConfig != null)
			{
				// Send finish for all races
				if (IsAllRacesEnded)
				{
					racingProgression.RaceResult(0, _totalTimeInMilliseconds + _timeInMilliseconds, _winCount, _cheatTrophy);
					_skillComponent = World.GetSkillComponent();
					if (_skillComponent != null)
					{
						// The autopilot share falls back to 0 when no progress was recorded,
						// avoiding a division by zero.
						_skillComponent.AddRaceInfo(new SkillComponent.RaceInfos(racingProgression.__CurrentRacingConfig.raceTime, _raceManager.BestTimePossible, CarInfo, _raceManager.currentConfig.chapterId, _raceManager.currentConfig.raceId, racingProgression.__CurrentRacingConfig.racingMode), _usedAutoPilot, CurrentTotalProgress > 0 ? TotalProgressWithAutoPilotActived / CurrentTotalProgress : 0);
					}
				}
			}
			OnRaceCompleted?.Invoke(this, new PathCompletedEventArgs(TimeInMilliseconds, _totalTimeInMilliseconds + _timeInMilliseconds, (float)_raceHistory.bestLapTime.TotalMilliseconds, _currentLap, _currentPos, AIRankingList, _currentPos == 1, _raceManager.RacingModeRules));
		}
		protected override void update(float dt)
		{
			base.update(dt);
			if ((_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingPreGameplay ||
				 _raceManager.CurrentPhase == RaceManager.RacingPhase.RacingGameplay) && !_raceManager.RaceStarted)
			{

				// The engine is held back every frame until the race starts, including during
				// pre-gameplay revving.
				_carRMPEngine.Decelerate(dt, 10f, 0f, false);

				if (_preGamePlayStarted && timeForPreGamePlayPhase > 0 && _raceManager.CurrentPhase == RaceManager.RacingPhase.RacingPreGameplay)
				{
					timeForPreGamePlayPhase -= dt * 1000;
					// dt is in seconds and the timer in milliseconds. At 60 fps the drop from
					// 10000 to below 4000 takes about 360 frames, roughly 6 seconds.
					if (timeForPreGamePlayPhase < 4000)
					{
						_raceManager.GoToNextPhase();
						timeForPreGamePlayPhase = 10000;
					}
				}
			}
		}

		protected override void updateCamera(bool isPostInit = false)
		{
			// Speed as a fraction of max speed, e.g. 30 of 60 gives 0.5, or 0 when max speed is
			// zero.
			float currentSpeed = _GPMaxSpeed != 0f ? Speed / _GPMaxSpeed : 0f;
			// The camera shakes only while the engine reports that it needs a gear up.
			if (CarRMPEngine.GetGearState() == CarEngineV2.GearState.OverSpeedNeedGearUp)
			{
				_cameraEffectShake.Idle = false;
			}
			else
			{
				_cameraEffectShake.Idle = true;
			}
      
			foreach (CameraBaseComponent camera in _cameraList)
			{
				camera.Curve.UpdateAbscisseExternal(currentSpeed);
			}
		}


		protected override void UpdateCamPosition(float speedFactor, float lerpF)
		{
			// Runs only for the player, once both camera objects exist and the race manager is
			// ready.
			if (this.CameraLookAt != null && this.CameraTarget != null && IsPlayer && _raceManager.IsReady)
			{
				Vector3 posCar = GameObject.WorldPosition;
				posCar.Y = 3.5f;
				this.CameraTarget.WorldPosition = posCar;

				// Distance to the first AI car includes height, while the angle is taken on the
				// flattened vector.
				Vector3 lookTarget = _raceManager.GetFirstAICarController().GameObject.WorldPosition - GameObject.WorldPosition;
				float distanceToFirstCar = lookTarget.Length;
				lookTarget.Y = 0;
				float _distanceLookAtMidCar = 40;
				Angle angle = _vectorDirFromStartToEnd.AngleBetween(lookTarget.GetNormalized());
				float newLerpF = 0;
				// Outside a transition the view is chosen by distance: within 40 units it aims
				// between the cars, otherwise at the player. A transition starts only when the
				// chosen view differs from the current one.
				if (!_switchingLookAtView)
				{
					if (distanceToFirstCar < _distanceLookAtMidCar)
					{
						_switchingLookAtView = _currentTypeOfLookAt != TypeOflookAt.OnMiddleCar;
						_currentTypeOfLookAt = _switchingLookAtView ? TypeOflookAt.OnMiddleCar : _currentTypeOfLookAt;
						_lookAtViewCurrentTime = _lookAtViewTotalTime;
					}
					else
					{
						_switchingLookAtView = _currentTypeOfLookAt != TypeOflookAt.OnPlayerCar;
						_currentTypeOfLookAt = _switchingLookAtView ? TypeOflookAt.OnPlayerCar : _currentTypeOfLookAt;
						_lookAtViewCurrentTime = _lookAtViewTotalTime;
					}
				}

				if (_currentTypeOfLookAt == TypeOflookAt.OnMiddleCar)
				{
					// Midpoint between the player and the first AI car.
					lookTarget = GameObject.WorldPosition + (lookTarget / 2f);
					newLerpF = 0.8f;
				}
				else if (_currentTypeOfLookAt == TypeOflookAt.OnPlayerCar)
				{
					lookTarget = GameObject.WorldPosition;
					newLerpF = 1;
				}
				Vector3 direction = lookTarget - CameraLookAt.WorldPosition;
				if (_switchingLookAtView)
				{
					newLerpF = 0.7f;
					// During a transition the point moves the elapsed fraction of the way. With
					// 1500 of 2000 ms left, it moves 25% toward the new target.
					lookTarget = CameraLookAt.WorldPosition + direction * (1 - (_lookAtViewCurrentTime / _lookAtViewTotalTime));
					_lookAtViewCurrentTime -= World.DeltaTime.Milliseconds;
					if (_lookAtViewCurrentTime <= 0)
					{
						_switchingLookAtView = false;
					}
				}

				// A speedFactor of zero snaps the point straight onto its target.
				CameraLookAt.WorldPosition = GameMath.Lerp(CameraLookAt.WorldPosition, lookTarget, speedFactor == 0 ? 1f : newLerpF);

				if (_raceManager.RaceStarted)
				{
					float maxValueOrbital = 200;
					float middleValueOrbital = 150;
					float amplitudeOrbital = maxValueOrbital - middleValueOrbital;
					float clampAngleOrbitalForward = 160;
					float clampAngleOrbitalBackward = 35;
					float amplitudeAngleForward = 70;
					float amplitudeAngleBackward = 55;
					// The angle is clamped to 35..160 degrees and mapped around 150. At 90 the
					// result is 150, at 160 it is 100 and at 35 it is 200. It is then rounded up
					// and approached by 10% each call.
					float clampedAngle = GameMath.Clamp(angle.Degrees, clampAngleOrbitalBackward, clampAngleOrbitalForward);
					float cropOrInvert = clampedAngle <= 90 ? ((90f - clampedAngle)) / amplitudeAngleBackward : (clampedAngle - 90f) / amplitudeAngleForward;
					float finalAngle = clampedAngle >= 90f ? (float)GameMath.Ceil(middleValueOrbital - (amplitudeOrbital * cropOrInvert)) : (float)GameMath.Ceil(middleValueOrbital + (amplitudeOrbital * cropOrInvert));
					if (_raceManager.RaceStarted)
					{
						_orbitalRotation = GameMath.Lerp(_orbitalRotation, finalAngle, 0.1f);
						_CameraEffectOrbital.TargetAngle = Angle.FromDegrees(_orbitalRotation);
					}

				}

				if (_vfxCameraTarget != null)
				{
					// Places the VFX anchor _distanceVfx units from the camera along the line to
					// the camera target, matching the camera's rotation.
					_vfxCameraTarget.WorldPosition = World.MainCamera.GameObject.WorldPosition + _distanceVfx * Vector3.Normalize(this.CameraTarget.WorldPosition - World.MainCamera.GameObject.WorldPosition);
					_vfxCameraTarget.WorldRotation = World.MainCamera.GameObject.WorldRotation;
				}
			}
		}
		public override void OnStop()
		{
			if (_carRMPEngine != null)
			{
				// Undoes the subscription made in InitPosition before base cleanup.
				_carRMPEngine.OnGearShifted -= OnGearShifted;
			}
			base.OnStop();
		}
	}
}
