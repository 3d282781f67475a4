/*
 * Steers the speed and acceleration limits of the player's autopilot and of AI cars toward
 * precomputed time, speed and acceleration curves, converts speeds between screen and game units,
 * and shapes the drift force, wheel spin, chassis tilt and roll. It also places a car on the
 * spline at race start and detects off-track and warning-strip states from the distance to the
 * spline. Lap and race completion are driven by checkLapAndEndRace, which calls completeLap and
 * then completeRace or StopCar. Shared state such as progress, _onLapCompletedCalled,
 * InTargetTimeCorrection and _targetIndexFromRaceSimResult links these steps across frames.
 * isDrifting fills the angle fields that updateWheels and updateTiltAndRoll read later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data.Cars;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
using static Game.Components.Gameplay.MiniGames.racing.RaceManager;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public partial class CarControllerBase : Component, IFastAccess
    {
        #region Properties

        #region Private methods

        /// <summary>
        /// Drives the player's car while the autopilot is on, from the player curves. The curve
        /// speed is applied as the max speed unless a time correction is running, and the car's
        /// elapsed time is compared with the curve's target time for its progress. When the gap is
        /// over 250 ms, speed or acceleration is pushed toward catching up with or falling back to
        /// the schedule.
        /// </summary>
        protected virtual void UpdateAutoPlayGripAndSpeed(float dt, bool init = false)
        {
            float lockCurrentTotalProgress;
            // Scales progress so that a car starting DiffProgressFromFirst behind maps onto the
            // curves' lap range. For example, with nbLap 3, DiffProgressFromFirst 0.05 and
            // CurrentTotalProgress 1.5, the result is 4.5 / 3.05 ≈ 1.475.
            lockCurrentTotalProgress = (CurrentTotalProgress * _raceManager.RacingModeRules.nbLap) / (_raceManager.RacingModeRules.nbLap + DiffProgressFromFirst);

            // In the last 0.3 of the final lap the raw progress is used, so the curves are read at
            // the true finish position.
            if (CurrentTotalProgress > _raceManager.RacingModeRules.nbLap - 0.3f)
                lockCurrentTotalProgress = CurrentTotalProgress;

            if (!_raceManager.RaceFinished && (_raceManager.RaceStarted || init))
            {
                float acc = (_raceManager.CarPlayerAccCurve.Evaluate(lockCurrentTotalProgress) / _currentRatioForRaceSimulatorResult);
                float speed = (_raceManager.CarPlayerSpeedCurve.Evaluate(lockCurrentTotalProgress) / _currentRatioForRaceSimulatorResult);

                // Acceleration is reset to -1 on every call, and only the behind-schedule branch
                // below replaces it within the same call.
                CarRMPEngine.SetAIAcc(-1);

                // While a correction is running, the max speed set by the previous correction is
                // kept until the correction block updates it.
                if (!InTargetTimeCorrection)
                {
                    CarRMPEngine.SetAIMaxSpeed(speed);
                }

                // The correction block runs if a correction is already in progress, if the next
                // checkpoint from the simulated result has been reached, or if no checkpoint has
                // been passed yet (index 0). It does not run once the autopilot was disabled after
                // the start.
                if (!_autopilotDisabledAfterStart && (InTargetTimeCorrection || (_targetIndexFromRaceSimResult < _raceManager.CarPlayerResult.Count && (lockCurrentTotalProgress >= _raceManager.CarPlayerResult[_targetIndexFromRaceSimResult].Item1 || _targetIndexFromRaceSimResult == 0))))
                {
                    float currentTime;
                    currentTime = TotalTimeInMilliseconds + TimeInMilliseconds;

                    dt *= 1000;
                    float TargetTime;
                    TargetTime = _raceManager.CarPlayerTimeCurve.Evaluate(lockCurrentTotalProgress) * _currentRatioForRaceSimulatorResult;
                    float Diff;
                    // Diff is the size of the time gap in ms. Curve is below 1 when the car is
                    // ahead of the target time and above 1 when it is behind.
                    Diff = GameMath.Abs(TargetTime - currentTime);
                    float Curve;
                    Curve = currentTime / TargetTime;

                    // Skips every checkpoint already passed, so the condition above waits for the
                    // next unreached one.
                    while (_targetIndexFromRaceSimResult < _raceManager.CarPlayerResult.Count && lockCurrentTotalProgress >= _raceManager.CarPlayerResult[_targetIndexFromRaceSimResult].Item1)
                    {
                        _targetIndexFromRaceSimResult++;
                    }

                    if (!RaceManager.Rc_Cheat_DisableTargetTimeCorr)
                    {
                        // No correction in the first 0.1 of progress, or while the gap is 250 ms
                        // or less.
                        if (Diff > 250f && lockCurrentTotalProgress > 0.1f)
                        {
                            InTargetTimeCorrection = true;
                            // Ahead of schedule, so the max speed is lowered. For example, current
                            // 9000 ms against target 10000 ms gives Diff 1000 and Curve 0.9.
                            // DiffModifier is min(4, 1.1) = 1.1, so Curve becomes about 0.818, and
                            // the new cap is halfway between the curve speed and max(ModifiedSpeed
                            // × 0.818, 35% of SpeedStartRange).
                            if (Curve < 1)
                            {
                                var DiffModifier = GameMath.Min(Diff / 250f, 1.1f);
                                Curve /= DiffModifier;
                                var newSpeedDecel = GameMath.Lerp(speed, GameMath.Max(CarRMPEngine.ModifiedSpeed * Curve, _raceManager.SpeedStartRange * 0.35f), 0.5f);
                                CarRMPEngine.SetAIMaxSpeed(newSpeedDecel);
                            }
                            else
                            {
                                CarRMPEngine.SetAIMaxSpeed(speed);
                                // Behind schedule, so acceleration and speed are boosted. For
                                // example, current 11000 ms against target 10000 ms gives Diff
                                // 1000, then 1000/20 = 50, capped at 25. Curve becomes 1.1 × 25 =
                                // 27.5. Acceleration moves halfway from its current AI value
                                // toward acc × 27.5, and the cap moves halfway toward speed ×
                                // 27.5, limited by SpeedEndRange.
                                var diffModifier = GameMath.Min(Diff / 20f, 25);
                                Curve *= diffModifier;
                                var newAcc = GameMath.Lerp(CarRMPEngine.AIAcc, acc * Curve, 0.5f);
                                CarRMPEngine.SetAIAcc(newAcc);
                                var newSpeed = GameMath.Lerp(speed, GameMath.Min(speed * Curve, _raceManager.SpeedEndRange), 0.5f);
                                CarRMPEngine.SetAIMaxSpeed(newSpeed);
                            }
                        }
                        else
                        {
                            // Within tolerance, so the plain curve values are restored and the
                            // next call re-applies the curve speed directly.
                            InTargetTimeCorrection = false;
                            CarRMPEngine.SetAIMaxSpeed(speed);
                            CarRMPEngine.SetAIAcc(-1);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Same scheduling as the autopilot method, but with the reference car's curves and
        /// results, and for AI cars. Acceleration is always set from the curve first, and there is
        /// no final-lap progress override and no autopilot-disabled check.
        /// </summary>
        protected virtual void UpdateAIGripAndSpeed(float dt, bool init = false)
        {
            float lockCurrentTotalProgress;

            lockCurrentTotalProgress = (CurrentTotalProgress * _raceManager.RacingModeRules.nbLap) / (_raceManager.RacingModeRules.nbLap + DiffProgressFromFirst);

            if (!_raceManager.RaceFinished && (_raceManager.RaceStarted || init))
            {
                float acc = (_raceManager.CarReferenceAccCurve.Evaluate(lockCurrentTotalProgress) / _currentRatioForRaceSimulatorResult);
                float speed = (_raceManager.CarReferenceSpeedCurve.Evaluate(lockCurrentTotalProgress) / _currentRatioForRaceSimulatorResult);

                CarRMPEngine.SetAIAcc(acc);

                if (!InTargetTimeCorrection)
                {
                    CarRMPEngine.SetAIMaxSpeed(speed);
                }

                if (InTargetTimeCorrection || (_targetIndexFromRaceSimResult < _raceManager.CarReferenceResult.Count && (lockCurrentTotalProgress >= _raceManager.CarReferenceResult[_targetIndexFromRaceSimResult].Item1 || _targetIndexFromRaceSimResult == 0)))
                {
                    float currentTime;
                    currentTime = TotalTimeInMilliseconds + TimeInMilliseconds;

                    dt *= 1000;
                    float currentTargetTime;
                    currentTargetTime = _raceManager.CarReferenceTimeCurve.Evaluate(lockCurrentTotalProgress) * _currentRatioForRaceSimulatorResult;
                    float diff;
                    diff = GameMath.Abs(currentTargetTime - currentTime);
                    float curve;
                    curve = currentTime / currentTargetTime;

                    while (_targetIndexFromRaceSimResult < _raceManager.CarReferenceResult.Count && lockCurrentTotalProgress >= _raceManager.CarReferenceResult[_targetIndexFromRaceSimResult].Item1)
                    {
                        _targetIndexFromRaceSimResult++;
                    }

                    // In drag races, or with the correction cheat set, no correction starts or
                    // stops here, so InTargetTimeCorrection keeps whatever value it already has.
                    if (!RaceManager.Rc_Cheat_DisableTargetTimeCorr && !(_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace))
                    {
                        // Corrections also stop 0.05 before the last checkpoint of the reference
                        // result, so the final stretch runs on the plain curves.
                        if (diff > 250f && lockCurrentTotalProgress > 0.1f && (lockCurrentTotalProgress < GameExt.Last(_raceManager.CarReferenceResult).Item1 - 0.05f))
                        {
                            InTargetTimeCorrection = true;
                            if (curve < 1)
                            {
                                var DiffModifier = GameMath.Min(diff / 250f, 1.1f);
                                curve /= DiffModifier;
                                var newSpeedDecel = GameMath.Lerp(speed, GameMath.Max(CarRMPEngine.ModifiedSpeed * curve, _raceManager.SpeedStartRange * 0.35f), 0.5f);
                                CarRMPEngine.SetAIMaxSpeed(newSpeedDecel);
                            }
                            else
                            {
                                var diffModifier = GameMath.Min(diff / 20f, 25);
                                curve *= diffModifier;
                                // Unlike the autopilot, acceleration is set directly to acc ×
                                // curve without blending. A lerp factor of 1 makes the cap exactly
                                // min(speed × curve, SpeedEndRange).
                                CarRMPEngine.SetAIAcc(acc * curve);
                                var newSpeed = GameMath.Lerp(speed, GameMath.Min(speed * curve, _raceManager.SpeedEndRange), 1f);
                                CarRMPEngine.SetAIMaxSpeed(newSpeed);
                            }
                        }
                        else
                        {
                            InTargetTimeCorrection = false;
                            CarRMPEngine.SetAIMaxSpeed(speed);
                            CarRMPEngine.SetAIAcc(acc);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Delegates to the engine to convert an in-game speed to the value displayed on screen.
        /// </summary>
        public float GetSpeedOnScreen(float speed)
        {
            return _carRMPEngine.GetSpeedOnScreen(speed);
        }

        /// <summary>
        /// Inverse mapping from a displayed speed to game speed, in two linear pieces joined at
        /// WorstSpeedKmH, with the result floored to a whole number.
        /// </summary>
        public float GetSpeedInGameInMs(float SpeedOnScreen)
        {
            float SpeedToRet = 0;
            // on recupere l'ancienne vitesse pour rester en cohérence avec les perfs données aux joueurs
            if (SpeedOnScreen <= _raceManager.WorstSpeedKmH)
            {
                // Below the joint the scale is linear from 0 up to SpeedStartRange. For example,
                // with WorstSpeedKmH 100 and SpeedStartRange 20, an input of 50 gives floor(0.5 ×
                // 20) = 10.
                SpeedToRet = GameMath.Floor((SpeedOnScreen / _raceManager.WorstSpeedKmH) * _raceManager.SpeedStartRange);
            }
            else
            {
                // Above the joint, each extra displayed unit adds SpeedRatio × KmHToMSFactor on
                // top of SpeedStartRange.
                SpeedToRet = GameMath.Floor(_raceManager.SpeedStartRange + ((SpeedOnScreen - _raceManager.WorstSpeedKmH) * _raceManager.SpeedRatio * RaceManager.KmHToMSFactor));
            }
            return SpeedToRet;
        }

        /// <summary>
        /// Caches the displayed speed. The parameterless GetSpeedOnScreen returns this cached value
        /// until this method runs again.
        /// </summary>
        public void UpdateSpeedOnScreen()
        {
            _speedOnScreen = GetSpeedOnScreen(Speed);
        }

        public float GetSpeedOnScreen()
        {
            return _speedOnScreen;
        }

        /// <summary>
        /// Asks the engine to accelerate, then adjusts ForceDrifting, but only when Speed is above
        /// _GPGrip. The flag RC_Debug_newCarBehaviour picks between a time-based ramp and a
        /// turn-shaped model.
        /// </summary>
        protected virtual void Accelerate(float dt, float factor = 1f, float maxSpeed = -1)
        {
            if (_carRMPEngine.initialized)
            {
                _carRMPEngine.Accelerate(dt, true);
                if (Speed > _GPGrip)
                {
                    // The fraction of the way from the grip speed to the max speed. For example,
                    // grip 40, max 80 and Speed 60 give 0.5.
                    float ratio = (Speed - _GPGrip) / (_GPMaxSpeed - _GPGrip);
                    if (!RaceManager.RC_Debug_newCarBehaviour)
                    {
                        // on ajoute de la force drift en fonction des secondes passées
                        ForceDrifting = ForceDrifting < _maxForceDrifting ? ForceDrifting + (_maxForceDrifting - _minForceDrifting) * dt * IncreaseForceDriftingFactor : _maxForceDrifting;
                    }
                    else
                    {
                        // A turn's length caps the drift: reductionFactor falls from 1 to 0 as the
                        // length goes from 0 to 150. For example, a 90° turn of length 75 gives
                        // reductionFactor 0.5, factorProgressAngle 1.2 and angleFactor 1, so the
                        // limit is 0.5 × max + 1.2 × max = 1.7 × _maxForceDrifting.
                        if (_isInTurn && _currentTurn != null)
                        {
                            float reductionFactor = GameMath.Max(0, 1 - _currentTurn.Length / 150f);
                            float factorProgressAngle = _currentTurn.Angle / _currentTurn.Length;
                            float angleFactor = _currentTurn.Angle / 90f;
                            float splusPercent = _maxForceDrifting * reductionFactor * ratio * angleFactor * factorProgressAngle / 3;
                            float limitForceDrifting = _maxForceDrifting * reductionFactor + _maxForceDrifting * angleFactor * factorProgressAngle;
                            // Before 30% of the turn is covered, the drift decays 10% toward 0 per
                            // call. After that it grows by a half-blended step until it reaches
                            // limitForceDrifting, and then it is held at the limit.
                            ForceDrifting = progressInTurn >= 0.3f ? ForceDrifting < limitForceDrifting ? GameMath.Lerp(ForceDrifting, ForceDrifting + splusPercent + (limitForceDrifting - _minForceDrifting) * dt, 0.5f) : limitForceDrifting : GameMath.Lerp(ForceDrifting, 0, 0.1f);
                        }
                        else if (!_isInTurn && !IsOffTheTrack)
                        {
                            // Outside turns and on the road, the drift halves toward zero on each
                            // call.
                            ForceDrifting = GameMath.Lerp(ForceDrifting, 0f, 0.5f);
                        }
                    }

                }
                else
                {
                    if (RaceManager.RC_Debug_newCarBehaviour)
                    {
                        // Below grip speed, only the new behaviour bleeds off drift. The old
                        // behaviour leaves it for Decelerate to reduce.
                        ForceDrifting = GameMath.Lerp(ForceDrifting, 0f, 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Brakes through the engine with _braking × factor, or with fixedDeceleration when it is
        /// not -1, then reduces ForceDrifting.
        /// </summary>
        protected virtual void Decelerate(float dt, float factor = 1f, float minSpeed = 0, float fixedDeceleration = -1)
        {
            if (_carRMPEngine.initialized)
            {
                // Braking only happens while Speed is at or above minSpeed, or when the engine is
                // in gear 0.
                if (minSpeed <= Speed || _carRMPEngine.CurrentGear == 0)
                {
                    if (fixedDeceleration == -1)
                    {
                        _carRMPEngine.Decelerate(dt, _braking * factor, minSpeed, true);
                    }
                    else
                    {
                        _carRMPEngine.Decelerate(dt, fixedDeceleration, minSpeed, true);
                    }
                }
                // On decrement la puissance du drift que si on n'est pas hors piste ou alors hors piste mais a moins de 15
                if (!IsOffTheTrack || (IsOffTheTrack && Speed < 15))
                {
                    if (!RaceManager.RC_Debug_newCarBehaviour)
                    {
                        // on enleve de la force drift en fonction des secondes passées                 
                        ForceDrifting = ForceDrifting > _minForceDrifting ? ForceDrifting - (_maxForceDrifting - _minForceDrifting) * dt * DecreaseForceDriftingFactor : _minForceDrifting;
                    }
                    else
                    {
                        if (_isInTurn && _currentTurn != null)
                        {
                            // The new behaviour only reduces drift here while in a turn. Outside
                            // turns, Accelerate handles the decay.
                            ForceDrifting = GameMath.Lerp(ForceDrifting, 0f, 0.5f);
                        }
                    }
                }
            }
        }

        [VerbAttribute]
        public void Debug_FinishRace(RacingProgression.RaceProg.RaceTrophy trophy = RacingProgression.RaceProg.RaceTrophy.None)
        {
            _cheatTrophy = trophy | RacingProgression.RaceProg.RaceTrophy.Completition;
            _currentLap = _raceManager.RacingModeRules.nbLap - 1;
            _onLapCompletedCalled = false;
            progress = IsGoingForward ? 1 : -0.1f;
            checkLapAndEndRace();
        }

        /// <summary>
        /// Returns 0 when no engine is attached.
        /// </summary>
        public float GetCurrentRPM()
        {
            if (_carRMPEngine != null)
                return _carRMPEngine.RPM;
            else
                return 0;
        }

        /// <summary>
        /// Finds the drift bone, the four wheel nodes, the chassis and the effect anchors at fixed
        /// paths under the car's hierarchy. Any node not found is left null, and the methods that
        /// use them check for null.
        /// </summary>
        public virtual void SetWheels(GameObject car)
        {
            _driftBone = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL");
            FrontWheelsL = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Left_Front_Wheel_Suspension_CTRL/Left_Front_Wheel_CTRL");
            FrontWheelsR = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Right_Front_Wheel_Suspension_CTRL/Right_Front_Wheel_CTRL");
            RearWheelsL = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Left_Rear_Wheel_Suspension_CTRL/Left_Rear_Wheel_CTRL");
            RearWheelsR = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Right_Rear_Wheel_Suspension_CTRL/Right_Rear_Wheel_CTRL");
            Chassis = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group");
            if (Chassis != null)
            {
                // Lifts the chassis 0.1 on Y in world space. Each call adds another 0.1, so this
                // is meant to run once per car object.
                Chassis.WorldPosition += new Vector3(0, 0.1f, 0);
            }

            // The effect anchors are the suspension nodes, which are the parents of the spinning
            // wheel nodes, so effects follow the suspension but not the wheel spin.
            RearWheelLVfx = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Left_Rear_Wheel_Suspension_CTRL");
            RearWheelRVfx = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Right_Rear_Wheel_Suspension_CTRL");
            FrontWheelLVfx = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Left_Front_Wheel_Suspension_CTRL");
            FrontWheelRVfx = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Right_Front_Wheel_Suspension_CTRL");
            ExhaustVFxR = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Exhaust_FX");
            ExhaustVFxL = car.FindObject($"{car.Path}/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Exhaust_FX");
        }

        /// <summary>
        /// Resets progress and places the car on the grid. It starts from StartProgress when that
        /// is positive. Otherwise it starts at the start line and is pushed back by its grid index,
        /// with a lateral offset for its side, then faces the car along the path and snapshots its
        /// transform.
        /// </summary>
        protected virtual void InitPosition()
        {
            CurrentTotalProgress = _currentTotalProgressForPosition = 0;
            _onLapCompletedCalled = false;

            bool hasStartProgress = StartProgress > 0;
            // On a looping spline, the car starts just short of the line for its direction: 0.9999
            // going forward, 0.0001 going backward.
            float lockLoopedProgressModifier = _splineCreatorComponent.IsALoopSpline ? (IsGoingForward ? 0.9999f : 0.0001f) : 0f;

            progress = hasStartProgress ? StartProgress : lockLoopedProgressModifier;

            ComputeStats();
            var bbCar = base.GameObject.GetChildByName("carbody", true);
            var mesh = bbCar?.FindComponent<MeshComponent>(GameExt.FindDirection.Leaf);
            // Car length is taken from the max Z of the first mesh under "carbody", or 0 if there
            // is none.
            var carZLength = mesh == null ? 0f : mesh.LocalBoundingBox.MaxEdge.Z;
            Vector3 perp;
            if (!hasStartProgress)
            {
                // on decale la position de depart base sur l'index de depart
                var decalStartIndex = (((15 * (IndexCarStartPos + 1)) + carZLength) / SplineMiddle.Length);
                progress += IsGoingForward ? -decalStartIndex : decalStartIndex;
                CheckProgress(ref progress);
                DiffProgressFromFirst = decalStartIndex;

            }
            else
            {
                DiffProgressFromFirst = GameMath.Abs(lockLoopedProgressModifier - StartProgress);
            }
            _tangentCurrentPoint = IsGoingForward ? SplineMiddle.GetTangent(progress).GetNormalized() : -SplineMiddle.GetTangent(progress).GetNormalized();
            // Odd grid indices are offset to one side (tangent turned +90° about Y) and even ones
            // to the other side (−90°). Each is pushed a third of the road width, and
            // reduceLateralInitialForce later blends this offset away.
            perp = IndexCarStartPos % 2 != 0 ? GameExQuat.FromEulerDeg(new Vector3(0, 90, 0)) * _tangentCurrentPoint : GameExQuat.FromEulerDeg(new Vector3(0, -90, 0)) * _tangentCurrentPoint;
            _lateralStartedForce = hasStartProgress ? Vector3.Zero : perp.GetNormalized() * (_splineCreatorComponent.WidthRoad / 3);
            CurrentTargetPos = SplineMiddle.GetPoint(progress);
            base.GameObject.WorldPosition = CurrentTargetPos + _lateralStartedForce;
            // Flattens the car onto Y = 0.
            base.GameObject.WorldPosition *= new Vector3(1, 0, 1);
            PointOnSpline = SplineMiddle.GetPoint(progress);
            PointOnSpline = new Vector3(PointOnSpline.X, 0, PointOnSpline.Z);

            // A car starting in the half of the lap before the line is marked as having already
            // completed a lap, so crossing the line just after the start does not count.
            // checkLapAndEndRace re-arms the flag mid-lap.
            _onLapCompletedCalled = ((IsGoingForward && progress > 0.5f) || (!IsGoingForward && progress < 0.5f));
            if (LookForward)
            {
                var lookingForwardQuat = IsGoingForward ? Quaternion.LookRotation(_tangentCurrentPoint, new Vector3(0, 1, 0)) :
                        Quaternion.LookRotation(_tangentCurrentPoint, new Vector3(0, 1, 0));
                _carGoRotated.WorldRotation = lookingForwardQuat;
            }


            _cachedTransform = new Transform();
            _cachedTransform.Translation = base.GameObject.WorldPosition;
            _cachedTransform.Rotation = _carGoRotated.WorldRotation;
            _cachedTransform.Scale = base.GameObject.LocalScale;

            // StartProgress is overwritten with the final, wrapped start progress.
            StartProgress = progress;
            UpdateCamPosition(0f, 1);

        }

        /// <summary>
        /// Updates the angle fields used by updateWheels and updateTiltAndRoll, then reports a
        /// drift. These fields are refreshed even when the speed check below returns false.
        /// </summary>
        private bool isDrifting(Vector3 tangentCurrentPoint)
        {
            // The cross product with Up tells which side the car is turned to. On one side, the
            // rotation angle becomes 360 − angle and _angleWay becomes −1.
            _angleFrontWithBehindPos = tangentCurrentPoint.AngleBetween(_carGoRotated.Front).Degrees;
            var cross = Vector3.Cross(tangentCurrentPoint, _carGoRotated.Front);
            _angleFrontWithBehindPosForRotation = _angleFrontWithBehindPos;
            _angleWay = 1;
            if (Vector3.Up.Dot(cross) < 0)
            {
                _angleFrontWithBehindPosForRotation = 360 - _angleFrontWithBehindPos;
                _angleWay = -1;
            }


            // No drift is reported at or below VisualDriftingMinSpeed. Above it, a drift is
            // reported when the angle exceeds DriftingAngleDetection.
            if (Speed <= _raceManager.VisualDriftingMinSpeed)
            {
                return false;
            }
            return (GameMath.Abs(_angleFrontWithBehindPos) > DriftingAngleDetection);
        }

        /// <summary>
        /// Measures how far the car is from the center spline, then classifies it as off track
        /// (beyond half the road width), in the warning strip (within the outer 10% of the half
        /// width) or on the road. Warning events are raised only when the state changes.
        /// </summary>
        protected virtual bool isOffTrack()
        {
            Vector3 splInv = -(SplineMiddle.GetTangent(progress).GetNormalized() * 100f);
            Vector3 pc = base.GameObject.WorldPosition - PointOnSpline;
            float splInvLenSq = splInv.LengthSq;
            // Projects the car onto the line through PointOnSpline along the tangent. The ×100
            // scale cancels out in the projection, so the distance measured is perpendicular to
            // the path.
            ProjPoint = (pc.Dot(splInv) / splInvLenSq * splInv) + PointOnSpline;
            _distanceFromSpline = (base.GameObject.WorldPosition - ProjPoint).Length;

            _roadLength = _splineCreatorComponent.WidthRoad / 2;
            if (_distanceFromSpline > _roadLength)
            {
                if (IsInWarningStrip)
                {
                    OnWarningStripTriggered?.Invoke(this, new WarningStripEventArgs(false));
                }
                IsInWarningStrip = false;
                SurfaceTypeCurrent = SurfaceType.Border;
                if (IsPlayer)
                {
                    // The progress is logged to _OffRoadTracker only on the first frame of an
                    // off-track stretch for the player, because _wasOffTrack is set right after.
                    if (!_wasOffTrack)
                    {
                        _OffRoadTracker += $"{GameMath.RoundToSignificant(progress, 3, 10)}-";
                    }
                }
                _stuckOffTrack = true;
                _wasOffTrack = true;
                if (IsPlayer && !_playingAudioOfftrack && !_raceManager.RaceFinished)
                {
                    _audioActorComponent?.StartAction("Play_sfx_off_track_loop");
                    _playingAudioOfftrack = true;
                }
                return true;
            }
            else
            {
                // The strip band runs from 90% to 100% of the half width. For example, a road
                // width of 10 gives a half width of 5, so the band is 4.5 to 5. Entering the strip
                // is signalled only while _wasOffTrack is false.
                if (!_wasOffTrack && _distanceFromSpline >= _roadLength - (_roadLength * 0.1f))
                {
                    if (!IsInWarningStrip)
                    {
                        OnWarningStripTriggered?.Invoke(this, new WarningStripEventArgs(true));
                    }
                    IsInWarningStrip = true;
                }
                if (_distanceFromSpline < _roadLength - (_roadLength * 0.1f))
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
        /// Frame-rate-independent decay factor: (1 − f) raised to the frame time in seconds. For
        /// example, f = 0.9 and a 0.5 s frame give 0.1^0.5 ≈ 0.316.
        /// </summary>
        private float lerpFactor(float f)
        {
            return GameMath.Pow(1f - f, World.DeltaTime.Seconds);
        }

        /// <summary>
        /// Steers the front wheels by the drift angle and spins the wheels by speed. It is skipped
        /// for simulated cars, stopped cars and the player simulation.
        /// </summary>
        protected void updateWheels(float SpeedOverwrite = -1, bool reviving = false)
        {
            if (!_raceManager.IsPlayerSimulation && !IsCarSimulated && FrontWheelsL != null && FrontWheelsR != null && !CarStopped)
            {
                // The speed used is SpeedOverwrite when given. Otherwise it is Speed, or
                // ForwardSpeed when Speed is 0.
                float Speed = SpeedOverwrite == -1 ? this.Speed != 0 ? this.Speed : ForwardSpeed : SpeedOverwrite;

                // Steering turns the parent nodes of the front wheels, so the spin applied to the
                // wheel nodes themselves stays separate.
                FrontWheelsL.Parent.LocalRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(_angleFrontWithBehindPosForRotation),
                                                        Angle.FromDegrees(0));

                FrontWheelsR.Parent.LocalRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(_angleFrontWithBehindPosForRotation),
                                                        Angle.FromDegrees(0));

                if (RearWheelsL != null && RearWheelsR != null && FrontWheelsR != null && FrontWheelsL != null && Speed != 0)
                {
                    var lastRotation = NewRotation.Degrees;
                    // The spin advances by (Speed / _GPMaxSpeed) × 32 degrees per call. For
                    // example, half of max speed gives 16°. The C# % operator keeps the sign of
                    // the dividend, so a negative angle stays within (−360, 0].
                    NewRotation = Angle.FromDegrees((lastRotation - ((Speed / _GPMaxSpeed) * 32f)) % -360);



                    // While reviving, only the driven axle spins: rear for RWD, front for FWD.
                    // Otherwise the rear wheels spin, and the front wheels copy them below.
                    if (!reviving || CarInfo.Data.TractionType == Car.tractionType.RWD)
                    {
                        RearWheelsR.LocalRotation = GameExQuat.FromEuler(NewRotation, Angle.FromDegrees(0), Angle.FromDegrees(0));
                        RearWheelsL.LocalRotation = RearWheelsR.LocalRotation;
                    }
                    else if (CarInfo.Data.TractionType == Car.tractionType.FWD)
                    {
                        FrontWheelsL.LocalRotation = GameExQuat.FromEuler(NewRotation, Angle.FromDegrees(0), Angle.FromDegrees(0));
                        FrontWheelsR.LocalRotation = FrontWheelsL.LocalRotation;
                    }

                    if (!reviving)
                    {
                        FrontWheelsL.LocalRotation = RearWheelsR.LocalRotation;
                        FrontWheelsR.LocalRotation = RearWheelsR.LocalRotation;
                    }

                }

            }
        }

        /// <summary>
        /// Computes chassis roll from the drift angle and pitch from acceleration, blends both
        /// toward their targets, and applies them to the chassis in degrees.
        /// </summary>
        protected virtual void updateTiltAndRoll()
        {
            // Roll only starts once the angle passes RollAngleDetection. For example, an angle of
            // 30 with a threshold of 10 at half max speed gives 20 × 0.5 = 10. The blended target
            // is then 10 × −_angleWay × 0.5 = −5 × _angleWay, reached 50% per call.
            _percentRoll = _angleFrontWithBehindPos > RollAngleDetection ? (GameMath.Abs(_angleFrontWithBehindPos) - RollAngleDetection) * (Speed / _GPMaxSpeed) : 0;
            _currentPercentRoll = GameMath.Lerp(_currentPercentRoll, _percentRoll * -_angleWay * 0.5f, 0.5f);
            IsCarTakeOff = false;
            // Launch pitch: while accelerating below 80% of the grip speed, the target is (Speed /
            // max) × 0.4 and IsCarTakeOff is set.
            if (Speed < _GPGrip * 0.8f && IsAccelating)
            {
                var percentTilt = (Speed / _GPMaxSpeed) * 0.2f;
                percentTilt = IsAccelating ? percentTilt * 1 : percentTilt * -1;
                IsCarTakeOff = true;
                _currentPercentTilt = GameMath.Lerp(_currentPercentTilt, percentTilt * 2, 0.5f);
            }
            else if (!IsAccelating)
            {
                // When not accelerating, the nose dips toward −(Speed / max), easing 10% per call.
                var percentTilt = Speed / _GPMaxSpeed;
                percentTilt = IsAccelating ? percentTilt * 1 : percentTilt * -1;
                _currentPercentTilt = GameMath.Lerp(_currentPercentTilt, percentTilt, 0.1f);
            }
            else
            {
                float percentTilt = 0;
                _currentPercentTilt = GameMath.Lerp(_currentPercentTilt, percentTilt, 0.1f);

            }

            if (Chassis != null)
            {
                // Pitch uses the car data's MaxTiltAngle when it is available, and TiltAngle
                // otherwise.
                Chassis.LocalRotation = GameExQuat.FromEuler(Angle.FromDegrees(_currentPercentTilt *
                    (CarInfo != null && CarInfo.Data != null ? CarInfo.Data.MaxTiltAngle : TiltAngle)), Angle.FromDegrees(0),
                                                        Angle.FromDegrees(_currentPercentRoll));
            }
        }

        /// <summary>
        /// Closes a lap. The best time treats 0 as unset, the lap time is added to the total,
        /// progress is wrapped, the position is refreshed, and the lap flag is set so the same
        /// crossing is not counted twice.
        /// </summary>
        protected virtual void completeLap()
        {
            _currentLap++;
            BestTimeInMilliseconds = ((_timeInMilliseconds < BestTimeInMilliseconds) || BestTimeInMilliseconds == 0 ) ? _timeInMilliseconds : BestTimeInMilliseconds;
            _totalTimeInMilliseconds += _timeInMilliseconds;
            _raceHistory.Lap();
            CheckProgress(ref progress);
            _currentPos = _raceManager.GetCarPosition(this);


            _onLapCompletedCalled = true;
            // The lap time is cleared after the event fires, so the event receives the lap's time.
            OnLapCompleted?.Invoke(this, new PathCompletedEventArgs(TimeInMilliseconds, TotalTimeInMilliseconds, (float)_raceHistory.bestLapTime.TotalMilliseconds, _currentLap, _currentPos, new List<float>(), false, _raceManager.RacingModeRules));
            _timeInMilliseconds = 0;
        }


        /// <summary>
        /// Elapsed race time: finished laps plus the current lap.
        /// </summary>
        public virtual float GetTimeToShow()
        {
            return TotalTimeInMilliseconds + TimeInMilliseconds;
        }

        /// <summary>
        /// Freezes input and movement, and records the speed at which the car stopped.
        /// </summary>
        public void StopCar()
        {
            IsAccelating = AccelatingPressed = false;
            MovementLerpModifier = 0;

            CarStopped = true;
            _speedAtStopped = Speed;

            int chk = _raceManager.GetCarPosition(this);
            float spline = IsGoingForward ? 1000 * (_raceManager.RacingModeRules.nbCars - chk) : -1000 * (_raceManager.RacingModeRules.nbCars - chk);
        }

        /// <summary>
        /// The leader reports its actual total. Other cars extrapolate from elapsed time and the
        /// fraction of the race covered. For example, 60000 ms at lap 1 with progress 0.5 out of 3
        /// laps gives 60000 / 0.5 = 120000.
        /// </summary>
        public virtual float GetRaceTotalTime()
        {
            return CurrentPos == 1 ? TotalTimeInMilliseconds : (TotalTimeInMilliseconds + TimeInMilliseconds) / ((CurrentLap + Progress) / _raceManager.RacingModeRules.nbLap);
        }

        /// <summary>
        /// Refreshes the cached race position of this car and of every AI car.
        /// </summary>
        public void UpdateCarPosition()
        {
            _currentPos = _raceManager.GetCarPosition(this);
            foreach (var car in _raceManager.GetAICarsController())
            {
                car._currentPos = _raceManager.GetCarPosition(car);
            }
        }

        /// <summary>
        /// Ends the race for the player. Setting RaceFinished stops both speed-scheduling methods.
        /// The method then collects estimated totals for each AI car, reports the result and skill
        /// data, and raises OnRaceCompleted.
        /// </summary>
        protected virtual void completeRace()
        {
            StopCar();
            _raceManager.StopSounds();
            _raceManager.RaceFinished = true;

            ForceDrifting = _minForceDrifting;

            UpdateCarPosition();

            CheckProgress(ref progress);


            var RcAI = _raceManager.GetAICarsController();
            List<float> ttList = new List<float>();

            bool passedDelay = false;
            foreach (var car in RcAI)
            {
                ttList.Add(car.GetRaceTotalTime());
            }
            // Sorted ascending, so the first entry is the fastest AI estimate. With no AI cars,
            // FirstOrDefault gives 0.
            ttList.Sort();
            var fastestCarTime = ttList.FirstOrDefault();

            var progression = World.GetRacingProgression();
            if (progression != null && progression.__CurrentRacingConfig != null)
            {
                progression.RaceResult(fastestCarTime, _totalTimeInMilliseconds + _timeInMilliseconds,
                        _currentPos, _cheatTrophy);
                if (_skillComponent != null)
                {
                    _skillComponent.AddRaceInfo
                    (
                        new SkillComponent.RaceInfos
                        (
                            progression.__CurrentRacingConfig.raceTime,
                            _raceManager.BestTimePossible,
                            CarInfo,
                            _raceManager.currentConfig.chapterId,
                            _raceManager.currentConfig.raceId,
                            progression.__CurrentRacingConfig.racingMode
                        ),
                        _usedAutoPilot,
                        CurrentTotalProgress > 0 ? TotalProgressWithAutoPilotActived / CurrentTotalProgress : 0
                    );
                }
            }


            // True when the fastest AI estimate is at or above the player's total, so a tie counts
            // as passing.
            passedDelay = fastestCarTime >= _totalTimeInMilliseconds + _timeInMilliseconds;

            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_cross_finish_line");

            OnRaceCompleted?.Invoke(this, new PathCompletedEventArgs(TimeInMilliseconds, _totalTimeInMilliseconds + _timeInMilliseconds, (float)_raceHistory.bestLapTime.TotalMilliseconds,
                _currentLap, _currentPos, ttList, passedDelay, _raceManager.RacingModeRules));
        }

        /// <summary>
        /// Detects line crossings from progress in the direction of travel: progress at or past 1
        /// going forward, or at or below 0 going backward. A crossing completes a lap once per
        /// pass; the flag is re-armed when progress is between 0.3 and 0.7. It runs only for moving
        /// cars in a started race, or for simulated cars.
        /// </summary>
        protected virtual void checkLapAndEndRace()
        {
            if (!CarStopped && (_raceManager.RaceStarted || IsCarSimulated))
            {
                if (IsGoingForward)
                {
                    if (progress >= 1f)
                    {
                        if (!_onLapCompletedCalled && _currentLap < _raceManager.RacingModeRules.nbLap)
                        {
                            completeLap();

                            // The race ends after the last lap, or after the first crossing on a
                            // non-looping spline.
                            if (_currentLap == _raceManager.RacingModeRules.nbLap || !_splineCreatorComponent.IsALoopSpline)
                            {
                                if (IsPlayer)
                                {
                                    // With the unlimited-lap cheat, the player keeps lapping and
                                    // the race never completes here.
                                    if (!RaceManager.RC_Cheat_unlimitedLap)
                                    {
                                        completeRace();
                                    }
                                }
                                else
                                {
                                    // A finished AI car gets a position bonus that is larger for
                                    // better places. For example, with 5 AI cars, position 2 adds
                                    // 5 + 1 − 2 = 4.
                                    _currentTotalProgressForPosition += 1 * (_raceManager.GetAICarsController().Count + 1 - CurrentPos);
                                    StopCar();
                                }
                            }
                        }
                    }
                    else if (progress > 0.3f && progress < 0.7f)
                    {
                        _onLapCompletedCalled = false;
                    }
                }
                else
                {
                    if (progress <= 0f)
                    {

                        if (!_onLapCompletedCalled && _currentLap < _raceManager.RacingModeRules.nbLap)
                        {
                            completeLap();
                            if (_currentLap == _raceManager.RacingModeRules.nbLap || !_splineCreatorComponent.IsALoopSpline)
                            {
                                if (IsPlayer)
                                {
                                    if (!RaceManager.RC_Cheat_unlimitedLap)
                                    {
                                        completeRace();
                                    }
                                }
                                else
                                {
                                    _currentTotalProgressForPosition += 1 * (_raceManager.GetAICarsController().Count + 1 - CurrentPos);
                                    StopCar();
                                }
                            }
                        }
                    }
                    else if (progress < 0.7f && progress > 0.3f)
                    {
                        _onLapCompletedCalled = false;
                    }
                }
            }
        }

        /// <summary>
        /// On a looping spline, progress wraps by a single period (1.3 → 0.3, −0.2 → 0.8), and an
        /// exact 0 becomes 0.0001. On an open spline, it is clamped to [0, 1].
        /// </summary>
        public void CheckProgress(ref float progress)
        {
            if (_splineCreatorComponent.IsALoopSpline)
            {
                progress = progress >= 1 ? progress - 1 : progress;
                progress = progress < 0 ? 1 + progress : progress;
                progress = progress == 0 ? 0.0001f : progress;
            }
            else
            {
                progress = progress >= 1 ? 1f : progress;
                progress = progress < 0 ? 0f : progress;
                progress = progress == 0 ? 0f : progress;
            }

        }

        /// <summary>
        /// Blends the starting lateral offset toward zero by lerpModifier × dt per call. For
        /// example, 2 × 0.016 removes 3.2% per frame.
        /// </summary>
        protected virtual void reduceLateralInitialForce(float lerpModifier, float dt, Vector3 tangentCurrentPoint)
        {
            _lateralStartedForce = Vector3.Lerp(_lateralStartedForce, Vector3.Zero, lerpModifier * dt);
        }

        /// <summary>
        /// Sets the point ahead of the car on the spline. On an open spline after the finish flag,
        /// the point is fixed 10 units past progress 0.95 along the tangent, so it lies beyond the
        /// end of the path.
        /// </summary>
        protected virtual void updateProgressPossForward(float progressForward)
        {
            ForwardPos = _splineCreatorComponent.IsALoopSpline ? SplineMiddle.GetPoint(progressForward) : 
                         _ForwardPosFinishRace ? SplineMiddle.GetPoint(0.95f) + SplineMiddle.GetTangent(0.95f) * 10.0f : SplineMiddle.GetPoint(progressForward);
        }

        #endregion


    }


}
