/*
 * Runs a racing car whose player start is moved back along the spline by the distance it would
 * cover during the countdown animation, while the camera is frozen in the pose it would have at
 * the end of the countdown. InitPosition picks that start and the grid offsets. PostInit collects
 * and disables the enabled camera behaviors (except magnification) and records the held camera
 * pose; UpdateCountdownCamPosition reapplies that pose every frame until the countdown ends.
 * OnRaceStarted re-enables the behaviors and resets lap and time counters, and after the countdown
 * update drains _catchupTime, which blends the camera target into place. Other non-simulated cars
 * are seeded in PostInit from the race manager's reference curves.
 */
using Game.Components.Gameplay.Camera;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Game.Components.Gameplay.MiniGames.racing
{
	internal class CarControllerCatchUp : CarControllerBase, IFastAccess
	{
		/// <summary>
		/// Counted down by the dt that update receives, so it uses the same time unit.
		/// </summary>
		private float _countdownAnimDuration = 5f;
		private float _countdownTime = 0;
		/// <summary>
		/// Spline fraction the player covers during the countdown, set in InitPosition: Speed 20,
		/// duration 5 and LengthSpline 1000 give 0.1.
		/// </summary>
		private float _countdownPlayerDiffProgress = 0;
		private float _countdownCamProgressOffset = 0;
		private List<CameraBehaviorComponent> _countdownCameraStop = new List<CameraBehaviorComponent>();
		private Vector3 _countdownEndCameraPosition;
		private Vector3 _countdownEndCameraOffset;
		private Quaternion _countdownEndCameraRotation;
		private GameObject _tempCameraTarget;
		/// <summary>
		/// Starts at 1 and drops by dt once the countdown is finished; the camera blend runs only
		/// while it is not negative.
		/// </summary>
		private float _catchupTime = 1f;

		/// <summary>
		/// &amp;&amp; binds before ||, so the last clause means the countdown has started and has
		/// not finished.
		/// </summary>
		public override bool ShouldUpdate => _raceManager.RaceStarted || IsCarSimulated || !_countdownFinished && _countdownStarted;

		public override void PostInit()
		{
			if (IsPlayer)
			{
				// For example, progress 0.9 gives an offset of 0.2.
				_countdownCamProgressOffset = 2 * (1 - progress);
				_countdownTime = 0;
				// The initial call moves CameraTarget to the spline point at 0 and returns
				// progress plus the countdown distance.
				var initialTargetProgress = UpdateCountdownCamPosition(true);
				// Each behavior is pointed at CameraTarget and updated once before it is disabled,
				// so the camera settles into a pose and then holds it.
				_countdownCameraStop = World.MainCamera.GetComponents<CameraBehaviorComponent>().Where(c => c.Enabled && !(c is CameraEffectMagnification)).ToList();

				foreach (var c in _countdownCameraStop)
				{
					c.TargetPath = CameraTarget.Path;
					c.ApplyTargetPath();
					c.ForceUpdate();
					c.Enabled = false;
				}

				_countdownEndCameraPosition = World.MainCamera.GameObject.WorldPosition;
				// Offset from the spline point at the returned target progress to the held camera
				// position.
				_countdownEndCameraOffset = _countdownEndCameraPosition - SplineMiddle.GetPoint(initialTargetProgress);
				_countdownEndCameraRotation = World.MainCamera.GameObject.WorldRotation;

				// Setting the timer to full lets the non-initial call reapply the saved pose; the
				// timer is then reset to 0.
				_countdownTime = _countdownAnimDuration;
				UpdateCountdownCamPosition();
				_countdownTime = 0;
				_onLapCompletedCalled = true;
				// Picks the first turn that begins after the current progress; with no such turn,
				// IndexOf gets null and returns -1, which the next line maps to 0.
				_lastPerfectTurnIndex = _splineCreatorComponent.TurnList != null && _splineCreatorComponent.TurnList.Any()
					? _splineCreatorComponent.TurnList.IndexOf(_splineCreatorComponent.TurnList.Where(pt => pt.BeginProgress > progress).FirstOrDefault())
					: 0;
				_lastPerfectTurnIndex = _lastPerfectTurnIndex == -1 ? 0 : _lastPerfectTurnIndex;
				// Negative while the player is behind the line: progress 0.9 gives -0.1.
				CurrentTotalProgressForPosition = -(1 - progress);
				setEngineVariables(0, 0, 100, 0, 1, 0);
			}
			else if (!IsCarSimulated)
			{
				// Reference lap value minus the lap count: an Item1 of 3.2 with 3 laps gives 0.2.
				var baseProgress = _raceManager.CarReferenceResult.Last().Item1 - _raceManager.RacingModeRules.nbLap;
				// Time is read from the reference time curve and multiplied by the ratio, while
				// the speed read from the speed curve is divided by it.
				_timeInMilliseconds = _raceManager.CarReferenceTimeCurve.Evaluate(progress + baseProgress) * _currentRatioForRaceSimulatorResult;
				CurrentTotalProgress = progress + baseProgress;
				_currentTotalProgressForPosition = progress;
				_carRMPEngine.SetSpeed(_raceManager.CarReferenceSpeedCurve.Evaluate(progress + baseProgress) / _currentRatioForRaceSimulatorResult);
				// True when going forward below half the lap or backward above it, which is the
				// reverse of the test in InitPosition.
				_onLapCompletedCalled = IsGoingForward && progress < 0.5f ? true : !IsGoingForward && progress > 0.5f;
			}
		}

		private float UpdateCountdownCamPosition(bool initialPosition = false)
		{
			// A full countdown gives 0 and an exhausted one gives 1.
			var time = GameMath.Clamp01(1 - _countdownTime / _countdownAnimDuration);
			var progressTarget = progress + (initialPosition ? _countdownPlayerDiffProgress : GameMath.Lerp(_countdownCamProgressOffset, 0, time));

			if (initialPosition)
				CameraTarget.WorldPosition = SplineMiddle.GetPoint(0);
			else
			{
				// The stored pose is reapplied every frame while the countdown runs, overriding
				// any other movement of the camera.
				World.MainCamera.GameObject.WorldPosition = _countdownEndCameraPosition;
				World.MainCamera.GameObject.WorldRotation = _countdownEndCameraRotation;
			}

			return progressTarget;
		}

		public override void OnRaceStarted()
		{
			if (_raceManager.RaceStarted)
			{
				if (IsPlayer)
				{
					// Creates a helper object at the camera target's current position, named after
					// this car.
					_tempCameraTarget = World.Root.AddGameObject(null, null, null, null);
					_tempCameraTarget.Name = "TempCameraTarget-" + GameObject.Name;
					_tempCameraTarget.WorldPosition = CameraTarget.WorldPosition;

					foreach (var c in _countdownCameraStop)
					{
						c.Enabled = true;
					}

					CurrentTotalProgress = 0;
					_timeInMilliseconds = 0;
				}
				_countdownStarted = false;
				_currentLap = 0;
				_totalTimeInMilliseconds = 0;
				BestTimeInMilliseconds = 0;
			}
		}

		public override void OnStartCountdown()
		{
			base.OnStartCountdown();
			// Resets the timer to full; update then counts it down to 0.
			_countdownTime = _countdownAnimDuration;
		}

		protected override void InitPosition()
		{
			// A positive StartProgress replaces the defaults and also cancels the grid offsets
			// below.
			bool useStartProgress = StartProgress > 0;
			if (useStartProgress)
				progress = StartProgress;
			else if (_splineCreatorComponent.IsALoopSpline)
				progress = IsGoingForward ? 0.0001f : 0.0100f;
			else
				progress = IsGoingForward ? 0.0001f : 0.9800f;

			ComputeStats();
			Speed = !ForceAutoPilot ? _GPGrip : _defaultGPGrip;

			_countdownPlayerDiffProgress = Speed * _countdownAnimDuration / _raceManager.LengthSpline;

			if (IsPlayer)
			{
				// If pulling back would go past -0.4, the start becomes 0.6 and Speed is set to
				// cover 0.4 of the spline in the countdown: length 1000 and duration 5 give a
				// Speed of 80.
				if (progress - _countdownPlayerDiffProgress < -0.4f)
				{
					progress = 0.6f;
					Speed = 0.4f * _raceManager.LengthSpline / _countdownAnimDuration;
				}
				else
				{
					progress = progress - _countdownPlayerDiffProgress;
					// Wraps below zero: -0.05 becomes 0.95.
					if (progress < 0)
						progress++;
				}
			}

			GameObject.WorldPosition = SplineMiddle.GetPoint(progress);
			var tangent = IsGoingForward
				? SplineMiddle.GetTangent(progress).GetNormalized()
				: -SplineMiddle.GetTangent(progress).GetNormalized();
			// Odd start indices are offset to one side and even ones to the other, at 90 degrees
			// around Y from the tangent.
			var lateralDir = IndexCarStartPos % 2 != 0
				? GameExQuat.FromEulerDeg(new Vector3(0, 90, 0)) * tangent
				: GameExQuat.FromEulerDeg(new Vector3(0, -90, 0)) * tangent;

			// Each grid slot moves back 15 units per index along the tangent, so index 2 sits 30
			// units back.
			var startUpDirection = useStartProgress
				? Vector3.Zero
				: tangent.GetNormalized() * (-15 * IndexCarStartPos);

			_lateralStartedForce = useStartProgress
				? Vector3.Zero
				: lateralDir.GetNormalized() * _splineCreatorComponent.WidthRoad / 3;

			CurrentTargetPos = GameObject.WorldPosition;
			GameObject.WorldPosition = CurrentTargetPos + _lateralStartedForce + startUpDirection;
			// Zeroes the height so the car sits on the ground plane.
			GameObject.WorldPosition *= new Vector3(1, 0, 1);

			PointOnSpline = SplineMiddle.GetPoint(progress);
			PointOnSpline = new Vector3(PointOnSpline.X, 0, PointOnSpline.Z);
			_onLapCompletedCalled = IsGoingForward && progress > 0.5f ? true : !IsGoingForward && progress < 0.5f;

			if (LookForward)
			{
				// The tangent is already reversed for backward cars, so the rotation faces the
				// direction of travel.
				var rot = IsGoingForward
					? Quaternion.LookRotation(tangent, new Vector3(0, 1, 0))
					: Quaternion.LookRotation(tangent, new Vector3(0, 1, 0));

				_carGoRotated.WorldRotation = rot;
			}
			// Stores a snapshot of the starting pose.
			_cachedTransform = new Transform
			{
				Translation = GameObject.WorldPosition,
				Rotation = _carGoRotated.WorldRotation,
				Scale = GameObject.LocalScale
			};
		}

		protected override void UpdateCamPosition(float speedFactor, float lerpF)
		{
			if (IsPlayer)
			{
				if (!CountdownFinished)
				{
					UpdateCountdownCamPosition();
				}
				else
				{
					// The target position from before the base update is kept so the new one can
					// be blended from it.
					var oldPos = CameraTarget.WorldPosition;
					base.UpdateCamPosition(speedFactor, lerpF);

					if (_catchupTime >= 0)
					{
						// The blend weight is 1 - _catchupTime: a value of 1 keeps the old
						// position, and 0.25 moves 75% toward the new one.
						CameraTarget.WorldPosition = Vector3.Lerp(oldPos, CameraTarget.WorldPosition, 1 - _catchupTime);
						UpdateVfxCamera();
					}
				}
			}
		}

		protected override void update(float dt)
		{
			// The countdown timer runs down only when a spline is present.
			if (SplineMiddle != null && _countdownTime > 0)
			{
				if (_countdownTime > 0)
				{
					_countdownTime -= dt;
				}
			}

			if (_countdownFinished)
				_catchupTime -= dt;

			base.update(dt);
		}

		public CarControllerCatchUp()
		{
		}

		/// <summary>
		/// Token numbers match the map in GetFastAccessToken; levels above 0 are handed to
		/// the next level down.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level 0 is this class's own tokens, and higher levels are passed down with the level
			// reduced by one. Token 11 (ShouldUpdate) is accepted but ignored, since it is
			// computed.
			if (level == 0)
			{
				switch (token)
				{
				case 11:
					break;
				case 1:
					_countdownAnimDuration = (float)value;
					break;
				case 2:
					_countdownTime = (float)value;
					break;
				case 3:
					_countdownPlayerDiffProgress = (float)value;
					break;
				case 4:
					_countdownCamProgressOffset = (float)value;
					break;
				case 5:
					_countdownCameraStop = (List<CameraBehaviorComponent>)value;
					break;
				case 6:
					_countdownEndCameraPosition = (Vector3)value;
					break;
				case 7:
					_countdownEndCameraOffset = (Vector3)value;
					break;
				case 8:
					_countdownEndCameraRotation = (Quaternion)value;
					break;
				case 9:
					_tempCameraTarget = (GameObject)value;
					break;
				case 10:
					_catchupTime = (float)value;
					break;
				default:
					throw new FastAccessException(token);
				}
			}
			else
				SetFastValueAtLevel(token, level - 1, value);
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			object result;
			if (level == 0)
			{
				switch (token)
				{
				case 1:
					result = _countdownAnimDuration;
					break;
				case 2:
					result = _countdownTime;
					break;
				case 3:
					result = _countdownPlayerDiffProgress;
					break;
				case 4:
					result = _countdownCamProgressOffset;
					break;
				case 5:
					result = _countdownCameraStop;
					break;
				case 6:
					result = _countdownEndCameraPosition;
					break;
				case 7:
					result = _countdownEndCameraOffset;
					break;
				case 8:
					result = _countdownEndCameraRotation;
					break;
				case 9:
					result = _tempCameraTarget;
					break;
				case 10:
					result = _catchupTime;
					break;
				case 11:
					result = ShouldUpdate;
					break;
				default:
					throw new FastAccessException(token);
				}
			}
			else
				result = GetFastValueAtLevel(token, level - 1);
			return result;
		}

		/// <summary>
		/// Built on the first call, then reused by every instance.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized locks static calls, so concurrent first calls cannot build the map twice.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(11)
				{
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownAnimDuration")] = 1,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownTime")] = 2,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownPlayerDiffProgress")] = 3,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownCamProgressOffset")] = 4,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownCameraStop")] = 5,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownEndCameraPosition")] = 6,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownEndCameraOffset")] = 7,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_countdownEndCameraRotation")] = 8,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_tempCameraTarget")] = 9,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "_catchupTime")] = 10,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.CarControllerCatchUp", "ShouldUpdate")] = 11
				};
			}

			int fastToken;
			// Unknown keys are sent to the base class with the level raised by one. A match packs
			// the level into bits 24 and up: token 3 stays 3 at level 0 and becomes 16777219 at
			// level 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
				fastToken = CarControllerBase.GetFastAccessToken(fastTokenKey, level + 1);
			else
				fastToken = fastToken | level << 24;

			return fastToken;
		}
	}
}
