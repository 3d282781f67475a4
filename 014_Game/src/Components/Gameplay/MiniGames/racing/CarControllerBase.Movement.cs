/*
 * Moves one race car each frame along a spline of normalized progress. update(dt) turns Speed*dt
 * into a progress step using the spline length, samples the spline for a target point, and adds a
 * lateral drift offset and a start-grid offset. It then writes the resulting position and a
 * smoothed look-ahead rotation to the game object. The same pass handles AFK detection for the
 * player, AI and autopilot throttle decisions based on distance from the centre line, recovery
 * after leaving the road, and a grid-exit manoeuvre while CarStopped is set. Before the start it
 * plays engine revving instead. Helpers track which turn the car is in, raise tutorial prompts and
 * place the camera targets.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Aspects;
using GameExQuat = Game.Utils.Extensions.GameExQuat;
using GameExt = Game.Utils.Extensions.GameExt;

using BezierSolution;
using Game.Components.Gameplay.Camera;
using Game.Utils;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.DebugUtilities;
using Ixtarex.VSS;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public partial class CarControllerBase : Component, IFastAccess
    {
        /// <summary>
        /// Per-frame driver. Progress fields, drift forces and the off-track flags carry state from
        /// frame to frame, so the order of steps below matters: progress, then target point, then
        /// drift, then throttle, then transform, then the off-track test.
        /// </summary>
        protected virtual void update(float dt)
        {
            // Check for AFK
            if (RaceManager.BlockAfk == false && IsPlayer && _raceManager.RaceStarted && !ForceAutoPilot && !_raceManager.RaceFinished)
            {
                // The AFK timer counts unclamped dt, because the clamp to 0.2 is applied further
                // down, after this block.
                if (AccelatingPressed == true)
                {
                    _afkTime = 0;
                }
                else
                {
                    _afkTime += dt;
                    // Falls back to 10 seconds when there is no skill component. The timer is
                    // reset before OnAFK fires, so the event repeats once per full interval of
                    // idling.
                    if (_afkTime > (_skillComponent?.AfkPauseTime ?? 10f))
                    {
                        _afkTime = 0;
                        OnAFK?.Invoke();
                    }
                }
            }

            // For a player who is driving without autopilot, the throttle counts as released while
            // the car is steering back to the road. AI and autopilot use the raw pressed state.
            IsAccelating = IsPlayerControl && !ForceAutoPilot ? AccelatingPressed && !IsGoingBackToTheRoad : AccelatingPressed;

            if (IsOffTheTrack == true && IsAccelating == false && IsGoingBackToTheRoad == false)
            {
                this.IsGoingBackToTheRoad = true;
            }

            // Caps the step so that a long frame cannot jump the car far along the spline, for
            // example after a hitch of 1 second.
            dt = GameMath.Clamp(dt, 0, 0.2f);

            IsCarBraking = IsAccelating == false && Speed != 0;

            if (SplineMiddle != null && ShouldUpdate && !CarStopped)
            {
                this._timeInMilliseconds += dt * 1000;

                float projectedSpeed = IsGoingForward ? Speed : -Speed;

                _movingForward = IsGoingForward;

                Vector3 lastPosition = CurrentTargetPos;
                // Worked example: at Speed 30 and dt 0.02 the car moves 0.6 world units. On a
                // spline 600 units long, moveToDo is 0.001 of the lap.
                float movedDistance = (Speed * dt);

                float moveToDo = movedDistance / _raceManager.LengthSpline;

                lastMoveToDo = moveToDo;


                _lastProgress = progress;
                // Moving backward subtracts the step, so progress can move in either direction
                // around the lap.
                progress = IsGoingForward ? progress + moveToDo : progress - moveToDo;

                checkLapAndEndRace();
                // checkLapAndEndRace runs on the raw value before CheckProgress adjusts progress
                // by reference.
                CheckProgress(ref progress);

                _progressDif = progress - _lastProgress;


                CurrentTargetPos = SplineMiddle.GetPoint(progress);

                _distanceDif = Vector3.Distance(lastPosition, CurrentTargetPos);

                bool hasToBackToRoad = IsOffTheTrack && IsAccelating;

                // Eases out leftover pre-race revving wobble on the drift bone, keeping 40% of the
                // value each frame.
                if (_driftBone != null && _revvingAngle != 0 && _revvingVar != 0)
                {
                    _revvingVar = GameMath.Lerp(_revvingVar, 0f, 0.6f);
                    _driftBone.LocalRotation = GameExt.ToQuatFromEulerDeg(new Vector3(0, (_revvingVar) * _revvingAngle, 0));

                }
               
                if (CurrentTargetPos != lastPosition)
                {
                    // The spline parameter does not map evenly to distance, so the chord between
                    // samples can differ from movedDistance. For AI cars this block trims or
                    // extends the target to exactly movedDistance and nudges progress to match.
                    if (RaceManager.RC_Debug_stableAcc == false && !IsPlayerControl)
                    {
                        float distanceTraveled = Vector3.Distance(lastPosition, CurrentTargetPos);

                        if (distanceTraveled > movedDistance && !hasToBackToRoad && !IsGoingBackToTheRoad)
                        {
                            CurrentTargetPos = lastPosition + (CurrentTargetPos - lastPosition).GetNormalized() * movedDistance;

                            if (IsGoingForward)
                            {
                                // Example: a chord of 0.8 against a wanted 0.6 gives a ratio of
                                // 0.75, so progress is pulled back by 0.25 of moveToDo.
                                progress -= moveToDo * (1 - movedDistance / distanceTraveled);
                            }
                            else
                            {
                                progress += moveToDo * (1 - movedDistance / distanceTraveled);
                            }
                        }
                        else if (distanceTraveled < movedDistance && !hasToBackToRoad && !IsGoingBackToTheRoad)
                        {
                            CurrentTargetPos = lastPosition + (CurrentTargetPos - lastPosition).GetNormalized() * movedDistance;

                            if (IsGoingForward)
                            {
                                // Example: a chord of 0.4 against a wanted 0.6 gives 1.5 - 1 =
                                // 0.5, so progress advances a further 0.5 of moveToDo. The clamp
                                // caps the boost at 20 steps when the chord is tiny.
                                progress += moveToDo * GameMath.Clamp(movedDistance / distanceTraveled - 1, 0, 20);
                            }
                            else
                            {
                                progress -=  moveToDo * GameMath.Clamp(movedDistance / distanceTraveled - 1, 0, 20);
                            }
                        }
                    }

                    checkLapAndEndRace();
                    // The corrections above can push progress past the lap seam again, so the lap
                    // check and the range check run a second time.
                    CheckProgress(ref progress);

                    this.CurrentProg = progress;

                    float CurrentTotalProgressToDo = IsGoingForward ? CurrentProg - LastProgress : LastProgress - CurrentProg;
                    // The delta goes through CheckProgress too, so crossing the seam adds a small
                    // step instead of almost a whole lap to CurrentTotalProgress.
                    CheckProgress(ref CurrentTotalProgressToDo);
                    this.CurrentTotalProgress += CurrentTotalProgressToDo;

                    if (ForceAutoPilot == true)
                    {
                        this._totalProgressWithAutoPilotActived += CurrentTotalProgressToDo;
                    }

                    if (!CarStopped)
                    {
                        _currentTotalProgressForPosition += CurrentTotalProgressToDo;
                    }

                   

                    // Calculate Forward Position
                    PointOnSpline = SplineMiddle.GetPoint(progress);
                    // The look-ahead point is placed DistanceForwardFromTarget ahead. Off the
                    // track it is shortened to 55% of that distance.
                    _progressForward = IsGoingForward ? CurrentProg + DistanceForwardFromTarget * (IsOffTheTrack ? 0.55f : 1) : CurrentProg - DistanceForwardFromTarget * (IsOffTheTrack ? 0.55f : 1);
                    // This flag can only stay true while the look-ahead progress, before
                    // adjustment, is at or beyond 1, which is the end of the spline.
                    _ForwardPosFinishRace &= _progressForward >= 1;
                    CheckProgress(ref _progressForward);
                    _lastProgressForward = _progressForward;
                    updateProgressPossForward(_progressForward);
                }
             
                Vector3 Tangent = Vector3.Zero;
                // The tangent sample is clamped to [0.001, 1] rather than passed through
                // CheckProgress.
                float offset = GameMath.Clamp(progress + DistanceBeforeFromTarget, 0.001f, 1);

                if (_movingForward == true)
                {
                    Tangent = SplineMiddle.GetTangent(offset).GetNormalized();
                }
                else
                {
                    // The direction is flipped when the car drives backward, so the tangent always
                    // points along travel.
                    Tangent = -SplineMiddle.GetTangent(offset).GetNormalized();
                }
                // Calculate Direction Force to remove

                // Refresh drift SHIT
                if (DriftDirectionForce.IsNaN == true)
                {
                    // Resets a NaN drift vector so it does not spread into the transform through
                    // the lerps below.
                    DriftDirectionForce = new Vector3(0, 0, 0);
                }

                // While returning to the road without accelerating off track, the drift takes its
                // rotated form from the last frame. Lateral drift strength is then dropped at once
                // or eased down 30% per frame, depending on the behaviour flag.
                if (IsGoingBackToTheRoad == true && !hasToBackToRoad)
                {
                    DriftDirectionForce = DriftDirectionForceRotated;
                    if (RaceManager.RC_Debug_newCarBehaviour == false)
                    {
                        ForceDrifting = 0;
                    }
                    else
                    {
                        ForceDrifting = GameMath.Lerp(ForceDrifting, 0, 0.3f);
                    }

                }

                UpdateCurrentTurn();

                // Calculate Drift
                float gripLerp = 0;

                float currentDifMod = DriftDirectionForce.GetNormalized().AngleBetween(Tangent).Degrees;
                // Angles under 5 degrees count as aligned, to stop small jitter.
                currentDifMod = currentDifMod < 5 ? 0f : currentDifMod;

                // Drift within 45 degrees of travel is damped to 0.7. Wider angles use the turn
                // drift factor.
                Tangent = GameMath.Abs(currentDifMod) < 45 ? Tangent * 0.7f : Tangent * _driftFactorTurn;

                // Grip rate rises linearly with speed up to _GPGrip and is 2 above it. Example:
                // Speed 10 with _GPGrip 20 gives 1.
                gripLerp = (Speed <= _GPGrip) ? (Speed / _GPGrip) * 2f : 2.0f;

                if (!(_raceManager.RacingModeRules.racingMode == RacingProgression.RacingMode.DragRace))
                {
                    // Drag races skip lateral drift. On the road, drift eases toward
                    // Tangent*ForceDrifting at rate dt*gripLerp, capped at 1. When accelerating
                    // off the track, it is scaled by gripLerp above minimumSpeedOffTheRoad, by 0.3
                    // below it, and kept as it is at exactly that speed.
                    DriftDirectionForce = !hasToBackToRoad ? Vector3.Lerp(DriftDirectionForce, Tangent * ForceDrifting, GameMath.Clamp(dt * gripLerp, 0, 1f)) : Vector3.Lerp(DriftDirectionForce, DriftDirectionForce * ((Speed) > minimumSpeedOffTheRoad ? gripLerp : (Speed) < minimumSpeedOffTheRoad ? 0.3f : 1f), GameMath.Clamp(dt * gripLerp, 0, 1f));

                    if (initialRotationSetted == false && ProjPoint != Vector3.Zero && _lateralStartedForce == Vector3.Zero)
                    {
                        float distToSpline = ProjPoint.Distance(base.GameObject.WorldPosition);
                        // Outside the recovery snap, and with no grid offset, a car drifting more
                        // than 1.1 road widths from the spline has its drift pulled 30% toward
                        // that length.
                        if( distToSpline > _splineCreatorComponent.WidthRoad * 1.1f )
                        {
                            DriftDirectionForce = Vector3.Lerp(DriftDirectionForce, DriftDirectionForce.GetNormalized() * _splineCreatorComponent.WidthRoad * 1.1f, 0.3f);
                        }
                    }
                }

                // Check if needed to use throttle
                if ((!IsPlayerControl && UseAI || ForceAutoPilot) && ProjPoint != Vector3.Zero )
                {
                    // Distance from the projected spline point, less the length of the grid
                    // offset. The start-grid slot is therefore not counted as straying.
                    float distanceTargetFromCenter = ProjPoint.Distance(base.GameObject.WorldPosition) - _lateralStartedForce.Length;

                    if (IsAccelating && (Speed > _GPGrip || IsOffTheTrack))
                    {
                        float driftDist = (Tangent * ForceDrifting).LengthSq;
                        // AI lifts off when too far from the centre. Allowed distance shrinks as
                        // drift grows: 0.45 road width with no condition, 0.4 when drift exceeds 5
                        // units (squared length 25), and 0.35 when drift exceeds 8 units (squared
                        // 64).
                        if (distanceTargetFromCenter > _splineCreatorComponent.WidthRoad * 0.45f || (distanceTargetFromCenter > _splineCreatorComponent.WidthRoad * 0.4f && driftDist > 25) || (distanceTargetFromCenter > _splineCreatorComponent.WidthRoad * 0.35f && driftDist > 64))
                        {
                            // eject
                            this.AccelatingPressed = this.IsAccelating = false;
                        }
                    }
                    else if (IsAccelating == false && !hasToBackToRoad && !IsGoingBackToTheRoad)
                    {
                        float driftDist = (Tangent * this.ForceDrifting).LengthSq;
                        // AI presses again when slow, when drift is under 5 units, or when within
                        // 0.35 road width with drift under 7 units (squared 49).
                        if ((Speed < _GPGrip || driftDist < 25) || (distanceTargetFromCenter < _splineCreatorComponent.WidthRoad * 0.35f && driftDist < 49))
                        {
                            this.AccelatingPressed = this.IsAccelating = true;
                        }

                    }
                    if (RaceTargetTime > 0 && RaceManager.Rc_Cheat_OpponentUseTimeTarget)
                    {
                        UpdateAIGripAndSpeed(dt, false);
                    }
                    if(IsPlayer && ForceAutoPilot )
                    {
                        UpdateAutoPlayGripAndSpeed(dt, false);
                    }

                }




                 // Tangents at the current point and at the look-ahead point, flipped for reverse
                 // travel. The second one is used as the look direction during slow off-track
                 // recovery.
                 _tangentCurrentPoint = (_movingForward == false) ? -(SplineMiddle.GetTangent(progress).GetNormalized()) : (SplineMiddle.GetTangent(progress).GetNormalized());
                _tangentForwardPoint = (_movingForward == false) ? -(SplineMiddle.GetTangent(_progressForward).GetNormalized()) : (SplineMiddle.GetTangent(_progressForward).GetNormalized());

                if (IsPlayer)
                {
                    // Three fixed look-ahead offsets, for the player only, each put through
                    // CheckProgress.
                    _progressForwardFarAway3 = IsGoingForward ? CurrentProg + 0.032f : CurrentProg - 0.032f;
                    CheckProgress(ref _progressForwardFarAway3);
                    _progressForwardFarAway2 = IsGoingForward ? CurrentProg + 0.022f : CurrentProg - 0.022f;
                    CheckProgress(ref _progressForwardFarAway2);
                    _progressForwardFarAway1 = IsGoingForward ? CurrentProg + 0.015f : CurrentProg - 0.015f;
                    CheckProgress(ref _progressForwardFarAway1);
                }



                // Calc Lateral Drift Force
                DriftDirectionForceRotated = DriftDirectionForce;

                // Recovery while accelerating off track at low speed. On the first frame, the
                // target snaps to the projected point and progress is re-seeded from the nearest
                // spline point. The gap moves into the drift force, so the car's world position
                // does not jump.
                if (hasToBackToRoad == true && Speed <= minimumSpeedOffTheRoad * 2)
                {
                    if (initialRotationSetted == false)
                    {
                        initialRotationSetted = true;
                        isOffTrack();
                        Vector3 newClosestPos = _splineCreatorComponent.Spline.FindNearestPointTo(ProjPoint, out progress, 200);

                        Vector3 tmpNewDriftForceToDo = CurrentTargetPos - ProjPoint;
                        DriftDirectionForce += tmpNewDriftForceToDo;
                        DriftDirectionForceRotated = DriftDirectionForce;

                        CurrentTargetPos = ProjPoint;
                        _tangentCurrentPoint = (_movingForward == false) ? -(SplineMiddle.GetTangent(progress).GetNormalized()) : (SplineMiddle.GetTangent(progress).GetNormalized());
                        initialDriftAngle = Vector3.AngleAroundAxis(this._tangentCurrentPoint.GetNormalized(), DriftDirectionForceRotated.GetNormalized(), new Vector3(0, 1, 0)).Degrees;
                    }

                    float distToSpline = ProjPoint.Distance(base.GameObject.WorldPosition);

                    // Beyond 0.9 road width the drift is pulled 20% toward that length. Otherwise,
                    // under the new behaviour flag, it is reset once to point from the spline to
                    // the car at exactly one road width.
                    if (distToSpline > _splineCreatorComponent.WidthRoad * 0.9f)
                    {
                        DriftDirectionForce = Vector3.Lerp(DriftDirectionForceRotated, DriftDirectionForceRotated.GetNormalized() * _splineCreatorComponent.WidthRoad * 0.9f, 0.2f);
                    }
                    else if(forceReseted == false && distToSpline < _splineCreatorComponent.WidthRoad)
                    {
                        if(RaceManager.RC_Debug_newCarBehaviour == true)
                        {
                            forceReseted = true;
                            DriftDirectionForce = (base.GameObject.WorldPosition - ProjPoint).GetNormalized() * _splineCreatorComponent.WidthRoad;
                            initialRotationSetted = false;
                        }
                       
                    }

                    // keep lateral force direction
                    float difAutoPilotRot = this.initialDriftAngle - Vector3.AngleAroundAxis(this._tangentCurrentPoint.GetNormalized(), DriftDirectionForceRotated.GetNormalized(), new Vector3(0, 1, 0)).Degrees;
                    DriftDirectionForceRotated = GameExQuat.FromEulerDeg(new Vector3(0, difAutoPilotRot, 0)) * DriftDirectionForceRotated;
                }
                else
                {

                    // Leaving this state clears the snap flag, so the next off-track recovery
                    // snaps again.
                    initialRotationSetted = false;

                }


                if (_debugMeshCmpt != null && IsPlayer == true)
                {
                    Vector3 start = base.GameObject.WorldPosition;
                    start.Y += 1;
                    Vector3 end = base.GameObject.WorldPosition + DriftDirectionForceRotated;
                    end.Y += 1;
                    // Debug line, lifted 1 unit, showing the player's rotated drift vector.
                    DebugComponent.DrawLine(ref _debugMeshCmpt, start, end, Color32.Red);

                }

                reduceLateralInitialForce(gripLerp, dt, _tangentCurrentPoint);

                bool lateralDirectionForceToSum = IsPlayerControl || UseAI;

                // A lerp factor of 1 yields the target itself. Player and AI cars get target plus
                // drift plus grid offset. Other cars sit on the centre line.
                _cachedTransform.Translation = lateralDirectionForceToSum ? Vector3.Lerp(_cachedTransform.Translation, CurrentTargetPos + DriftDirectionForceRotated + _lateralStartedForce, 1) : CurrentTargetPos;
                // ForwardSpeed is world displacement divided by the clamped dt, measured before
                // the object is moved.
                ForwardSpeed = base.GameObject.WorldPosition.Distance(_cachedTransform.Translation) / dt;
                float RPMnum = ForwardSpeed / _GPMaxSpeed;
                // RPMnum is the speed fraction of the maximum. It scales the rotation smoothing
                // and is passed to the camera.
                float LerpForQuat = (RPMnum * lerpFactor(GameMath.Clamp(1 - RPMnum, 0, 1)));

                if (LookForward)
                {
                    // The car faces the look-ahead point. During slow off-track recovery it faces
                    // along the tangent at that point instead.
                    Vector3 lookPos = (!hasToBackToRoad) ? ForwardPos - base.GameObject.WorldPosition : Speed > minimumSpeedOffTheRoad ? ForwardPos - base.GameObject.WorldPosition : _tangentForwardPoint;
                   

                    // Normal steering eases rotation by at most 95% per frame, so the car never
                    // snaps fully.
                    float factorToUse = GameMath.Clamp(LerpForQuat * 0.9f, 0, 0.95f);
                    if (IsGoingBackToTheRoad)
                    {
                        factorToUse = 0.1f;
                    }
                    else if (hasToBackToRoad)
                    {
                        if (Speed > minimumSpeedOffTheRoad )
                        {
                            float minMaxSpeedDif = (_GPMaxSpeed - minimumSpeedOffTheRoad);
                            float alteredDifMod = ((Speed - minimumSpeedOffTheRoad) / minMaxSpeedDif);

                            // Above the minimum off-road speed, the blend rises linearly from 0.3
                            // to 0.65 at max speed. Example: min 10, max 50 and Speed 30 give 0.5,
                            // so 0.475.
                            factorToUse = 0.3f + (alteredDifMod * 0.35f);

                        }
                        else
                        {
                            factorToUse = 0.15f;
                        }

                    }

                    // A zero look vector would have no direction, so the car's current front is
                    // used instead.
                    lookPos = (lookPos != Vector3.Zero) ? lookPos.GetNormalized() : _carGoRotated.Front.GetNormalized();
                    Quaternion QuaternionToReach = Quaternion.LookRotation(lookPos, new Vector3(0, 1,0)) ;

                    _cachedTransform.Rotation = IsGoingBackToTheRoad == true ? Quaternion.Slerp(_cachedTransform.Rotation, QuaternionToReach, factorToUse) : !hasToBackToRoad ? Quaternion.Slerp(_cachedTransform.Rotation, QuaternionToReach, factorToUse) :
                        Quaternion.Slerp(_cachedTransform.Rotation, QuaternionToReach, factorToUse);
                }

                // Distance moved this frame, taken before the new position is written, for the
                // stat debugger.
                _moveDif = _cachedTransform.Translation.Distance(base.GameObject.WorldPosition);

                base.GameObject.WorldPosition = _cachedTransform.Translation;
                _carGoRotated.WorldRotation = _cachedTransform.Rotation;

                if (IsPlayer == true)
                {
                    UpdateCamPosition(this.Speed / _GPMaxSpeed , LerpForQuat);
                }              
                IsOffTheTrack = isOffTrack();

                if( RaceManager.RC_Debug_newCarBehaviour == true)
                {
                    // Under the new behaviour flag, a car flagged stuck stays off track while
                    // accelerating. The stuck flag is cleared once the car is back on the track.
                    IsOffTheTrack = IsOffTheTrack || (_stuckOffTrack && IsAccelating);
                    _stuckOffTrack = !IsOffTheTrack ? IsOffTheTrack : _stuckOffTrack;
                }

                if (forceReseted && !IsOffTheTrack)
                {
                    forceReseted = false;
                }
                IsCarDrifting = isDrifting(_tangentCurrentPoint);


                if (IsPlayerControl)
                {
                    if(_cameraEffectShake != null && !ForceAutoPilot)
                    {
                        // Camera shake runs only while off track at or below the minimum off-road
                        // speed. Autopilot forces it idle.
                        _cameraEffectShake.Idle = !(IsOffTheTrack && Speed <= minimumSpeedOffTheRoad);
                    }
                    else if (_cameraEffectShake != null && ForceAutoPilot && !_cameraEffectShake.Idle)
                    {
                        _cameraEffectShake.Idle = true;
                    }
                    TutorialAction(dt);
                }

                if (IsPlayer)
                {
                    if (RaceManager.ActivateStatDebugger == true)
                    {
                        _carDebugger.AddInfo(new CarDebugger.carInfo(Speed,CarRMPEngine.CurrentGear, CarRMPEngine.RPM, CarRMPEngine.Acceleration, _progressDif, _distanceDif, _moveDif));
                    }
                    _raceHistory.Tick(dt);
                    _raceManager.CheckTriggers();
                }
            }
            else if(CarStopped && _raceManager.RaceStarted == true)
            {
                // After the start with CarStopped set, the car leaves its grid slot. Odd slot
                // indices are offset 90 degrees to one side of the tangent, even ones the other
                // way, one road width out.
                Vector3 moveTangent = _movingForward == true ? SplineMiddle.GetTangent(this.progress).GetNormalized() : -SplineMiddle.GetTangent(this.progress).GetNormalized();

                // Calc Lateral Drift Force
                var tmpRot = GameExQuat.FromEulerDeg(new Vector3(0, (IndexCarStartPos % 2 != 0) ? 90 : -90, 0)) * moveTangent;
                _lateralStartedForce = tmpRot.GetNormalized() * _splineCreatorComponent.WidthRoad * 1;

                // Each slot further back drives further before merging. Slot 0 drives 25 units and
                // slot 2 drives 45.
                float baseMoveDist = 15 + (IndexCarStartPos + 1) * 10;

                Vector3 endPos = _cachedTransform.Translation + moveTangent * baseMoveDist;
                Vector3 baseTmpDriftForce = _lateralStartedForce + endPos - base.GameObject.WorldPosition;

                float difBasePoint = baseTmpDriftForce.Length;

                // The lateral offset shrinks with the remaining distance ratio, curving the car
                // onto the racing line.
                Vector3 tmpLatForce = _lateralStartedForce * (1- difBasePoint / baseMoveDist);

                endPos = endPos + tmpLatForce;
                Vector3 ToPosPlace = endPos - base.GameObject.WorldPosition;


                // The manoeuvre stops once the car is within 0.3 units of the end point or under
                // 5% of the base distance.
                if (ToPosPlace.Length > 0.3f && difBasePoint/baseMoveDist > 0.05f)
                {
                    ToPosPlace = ToPosPlace.GetNormalized();
                    Quaternion QuaternionToReach = Quaternion.LookRotation(ToPosPlace, new Vector3(0, 1, 0));
                    _cachedTransform.Rotation = Quaternion.Slerp(_cachedTransform.Rotation, QuaternionToReach,  (1-difBasePoint/baseMoveDist)/2);

                    base.GameObject.WorldPosition += ((endPos - base.GameObject.WorldPosition).GetNormalized() * Speed * dt);

                    _carGoRotated.WorldRotation = _cachedTransform.Rotation;
                    // fix value
                    float progressToUse;
                    _splineCreatorComponent.Spline.FindNearestPointTo(base.GameObject.WorldPosition, out progressToUse, 100);

                    this.Progress = progressToUse;
                    // Speed fades in proportion to the remaining ratio from the speed recorded
                    // when the car stopped. Progress is re-synced from the nearest spline point.
                    this.Speed = _speedAtStopped * (difBasePoint / baseMoveDist);
                }
            }
            else if(_raceManager.RaceFinished == false && (!_raceManager.RaceStarted && _raceManager != null && _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.CatchUp))
            {
                // Before the start, revving plays, except in CatchUp mode.
                this.updateCarRevving();
            }

        }

        /// <summary>
        /// Tracks turns one at a time through _turnIndex. A turn starts when progress enters the
        /// [BeginProg, EndProg] range of the indexed turn, and the index advances, wrapping, once
        /// progress passes EndProg.
        /// </summary>
        private void UpdateCurrentTurn()
        {
            if (_splineCreatorComponent.Turns.Any())
            {
                if (!_isInTurn)
                {
                    if (progress >= _splineCreatorComponent.Turns.ElementAt(_turnIndex).BeginProg &&
                        progress <= _splineCreatorComponent.Turns.ElementAt(_turnIndex).EndProg)
                    {
                        _currentTurn = _splineCreatorComponent.Turns.ElementAt(_turnIndex);
                        _isInTurn = true;                       
                    }
                }
                else
                {
                    if (progress > _splineCreatorComponent.Turns.ElementAt(_turnIndex).EndProg)
                    {
                        _turnIndex = (_turnIndex + 1) % (_splineCreatorComponent.Turns.Count);
                        _currentTurn = null;
                        _isInTurn = false;
                    }
                }

                // progressInTurn is 1 at the turn start and 0 at its end. Example: Begin 0.2, End
                // 0.3 and progress 0.25 give 0.5. It is 0 outside a turn.
                progressInTurn = _currentTurn != null ? 1f - ((progress - _currentTurn.BeginProg) / (_currentTurn.EndProg - _currentTurn.BeginProg)) : 0f;
            }
        }
        /// <summary>
        /// Pre-start engine revving. It eases _revvingVar toward 0.95 while the throttle is held
        /// and toward 0 when released, then spins the wheels and wobbles the drift bone.
        /// </summary>
        protected void updateCarRevving()
        {
            if (!IsCarSimulated)
            {
                if(_driftBone != null)
                {
                    _revvingVar = GameMath.Lerp(_revvingVar, AccelatingPressed ? 0.95f : 0, 0.5f);

                    updateWheels(_revvingVar * _GPMaxSpeed,true);

                    if ((AccelatingPressed) && CarInfo.Data.TractionType == Game.Data.Cars.Car.tractionType.RWD)
                    {
                        float freq = (CarInfo.Data.TractionType == Game.Data.Cars.Car.tractionType.RWD) ? 2 : 0.15f;

                        _revvingAngle = GameMath.Lerp(_revvingAngle, _carRMPEngine.GetSinusVariation2(this.World.DeltaTime.Seconds,ref _revvingSin, freq, 0.6f), 0.5f);
                        // Yaw scale runs from 0.5 up to about 0.975 of the sine wobble as revving
                        // builds.
                        _driftBone.LocalRotation = GameExt.ToQuatFromEulerDeg(new Vector3(0, (0.5f + (_revvingVar * 0.5f)) * _revvingAngle, 0));
                    }

                    if (IsPlayer == true)
                    {
                        if (AccelatingPressed && !ForceAutoPilot)
                        {
                            if (_revvingSoundOn == false)
                            {
                                if (CarInfo.Data.TractionType == Game.Data.Cars.Car.tractionType.RWD)
                                {
                                    _audioActorComponent?.StartAction("Play_sfx_race_burnout_loop");
                                    _revvingSoundOn = true;
                                }
                            }

                            if (_rpm < _carRMPEngine.MaxRPM)
                            {
                                // RPM climbs by _rpmFactor per frame while below MaxRPM and can
                                // overshoot it by one step. On release it falls at half that rate.
                                _rpm += _rpmFactor;
                            }

                            setEngineVariables(_rpm, 1f, 100f, 100f, 1, 1);
                        }
                        else
                        {
                            if (_revvingSoundOn == true)
                            {
                                _audioActorComponent?.StartAction("Stop_sfx_race_burnout_loop");
                                _revvingSoundOn = false;
                            }

                            if (_rpm > 0)
                            {
                                _rpm -= _rpmFactor / 2;
                            }

                            setEngineVariables(_rpm, 0f, 100f, 0, 1, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tutorial prompts for the player. One second off track asks to brake, and one second at
        /// zero speed asks to accelerate. A new prompt fires only when none is pending, and each is
        /// cleared with Nothing once its condition ends.
        /// </summary>
        private void TutorialAction(float dt)
        {
           
            if (IsOffTheTrack)
            {
                _timeOffTheTrack += dt;
                if (_timeOffTheTrack > 1 && CurrentAction == ActionNeededEventArgs.Action.Nothing)
                {
                    CurrentAction = ActionNeededEventArgs.Action.Brake;
                    OnActionNeeded?.Invoke(this, new ActionNeededEventArgs(ActionNeededEventArgs.Action.Brake));
                    _timeOffTheTrack = 0f;
                }
            }
            else
            {
                if (CurrentAction == ActionNeededEventArgs.Action.Brake)
                {
                    if (CurrentAction == ActionNeededEventArgs.Action.Brake)
                    {
                        CurrentAction = ActionNeededEventArgs.Action.Nothing;
                        OnActionNeeded?.Invoke(this, new ActionNeededEventArgs(ActionNeededEventArgs.Action.Nothing));
                    }
                    _timeOffTheTrack = 0f;
                }
            }

            if (Speed == 0)
            {
                _timeStayingAt0Speed += dt;
                if (_timeStayingAt0Speed > 1 && CurrentAction == ActionNeededEventArgs.Action.Nothing)
                {
                    CurrentAction = ActionNeededEventArgs.Action.Accelerate;
                    OnActionNeeded?.Invoke(this, new ActionNeededEventArgs(ActionNeededEventArgs.Action.Accelerate));
                    _timeStayingAt0Speed = 0f;
                }
            }
            else
            {
                if (CurrentAction == ActionNeededEventArgs.Action.Accelerate)
                {
                    if (CurrentAction == ActionNeededEventArgs.Action.Accelerate)
                    {
                        CurrentAction = ActionNeededEventArgs.Action.Nothing;
                        OnActionNeeded?.Invoke(this, new ActionNeededEventArgs(ActionNeededEventArgs.Action.Nothing));
                    }
                    _timeStayingAt0Speed = 0f;
                }
            }
        }

        protected virtual void UpdateCamPosition(float speedFactor, float lerpF)
        {
            if (CameraTarget != null)
            {
                float lastDist = _distanceCamVariable;
                // The camera lead distance follows speed but moves only 10% of the way to its new
                // value each frame, which smooths sudden speed changes.
                _distanceCamVariable = DistanceCameraFollow * speedFactor;
                _distanceCamVariable = GameMath.Lerp(lastDist, _distanceCamVariable, 0.1f);

                Vector3 pos = _splineCreatorComponent.Spline.GetPoint(this.progress + _distanceCamVariable);
                CameraTarget.WorldPosition = pos;
                UpdateVfxCamera();
            }

        }

        protected void UpdateVfxCamera()
        {
            if (_vfxCameraTarget != null)
            {
                // Places the VFX target _distanceVfx units from the main camera, toward the camera
                // target, with the camera's rotation. This keeps screen effects in front of the
                // view.
                _vfxCameraTarget.WorldPosition = World.MainCamera.GameObject.WorldPosition + _distanceVfx * Vector3.Normalize(CameraTarget.WorldPosition - World.MainCamera.GameObject.WorldPosition);
                _vfxCameraTarget.WorldRotation = World.MainCamera.GameObject.WorldRotation;
            }
                
        }

        /// <summary>
        /// Empty hook that subclasses override for mode-specific per-frame logic.
        /// </summary>
        protected virtual void updateRacingModeElement(float dt)
        {
            
        }

        /// <summary>
        /// Forwards a turn warning, with its distance, to OnWarningTurnTriggered listeners.
        /// </summary>
        public void TriggerWarningTurn(int distance)
        {
            OnWarningTurnTriggered?.Invoke(this, new WarningTurnEventArgs(distance));
        }

        /// <summary>
        /// Empty hook that subclasses override to set up mode-specific elements.
        /// </summary>
        public virtual void setupRacingModeElement()
        {

        }
    }
   
}
