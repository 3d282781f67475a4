/*
 * Drives a race car's visual feedback and speed each frame: light, trail, skidmark and camera
 * effects, camera curve input, shadow orientation and acceleration. spawnVfx creates the light
 * effects, and updateVfx then toggles the brake lights and swaps trail and skidmark sets by
 * surface and driving state. The _vfxCurrentTrail, _vfxCurrentSkidmark and _vfxCurrentCamera
 * fields hold the active set, which isVfxIsAlreadyPlaying checks and the stop helpers retire with
 * an "end" clip. Effect spawning and updating are skipped during player simulation, for simulated
 * cars, or when RC_Cheat_NoVfx is set.
 */
using BezierSolution;
using Game.Components.Gameplay.Camera;
using Game.Components.Graphics.VFX;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.VSS;
using System;
using System.Linq;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public partial class CarControllerBase : Component, IFastAccess
    {
        /// <summary>
        /// Brake lights start on their "off" clip and only begin to show once updateVfx switches
        /// them to "loop", while their trails and the front and ground lights loop from the start;
        /// effects are attached to anchors found by fixed hierarchy paths under this car's
        /// GameObject.
        /// </summary>
        public void spawnVfx()
        {
            // Runs only when neither the race is a player simulation nor this car is simulated,
            // and the no-VFX cheat is off.
            if (!(!_raceManager.IsPlayerSimulation && !IsCarSimulated) || RaceManager.RC_Cheat_NoVfx) { return; }

            GameObject RearLightL = GameObject.FindObject(GameObject.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
            GameObject RearLightR = GameObject.FindObject(GameObject.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
            GameObject RearLightM = GameObject.FindObject(GameObject.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/M_Rear_Light_FX");

            GameObject FrontLightL = GameObject.FindObject(GameObject.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Front_Light_FX");
            GameObject FrontLightR = GameObject.FindObject(GameObject.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Front_Light_FX");
            GameObject GroundLightFx = GameObject.FindObject(GameObject.Path + "/CarRot/CarModel/Spline_Contraint_CTRL/Root_CTRL");

            // Both the brake-light path and its trail path must be set, or no rear effect is
            // spawned at all.
            if (!String.IsNullOrEmpty(VfxPathRedBackLight) && !String.IsNullOrEmpty(VfxPathRedBackLightTrail))
            {
                if (RearLightL != null && RearLightR != null)
                {
                    _vfxRedBackLightL = _vfxManager.SpawnVFXOnObject(RearLightL, VfxPathRedBackLight, "off", 1, true, true);
                    _vfxRedBackLightR = _vfxManager.SpawnVFXOnObject(RearLightR, VfxPathRedBackLight, "off", 1, true, true);
                    _vfxRedBackLightTrailL = _vfxManager.SpawnVFXOnObject(RearLightL, VfxPathRedBackLightTrail, "loop", 1, true, true);
                    _vfxRedBackLightTrailR = _vfxManager.SpawnVFXOnObject(RearLightR, VfxPathRedBackLightTrail, "loop", 1, true, true);
                }
                // The middle brake light is optional and is spawned even when the left or right
                // anchor is missing.
                if (RearLightM != null){ _vfxRedBackLightM = _vfxManager.SpawnVFXOnObject(RearLightM, VfxPathRedBackLight, "off", 1, true, true); }
            }
            // Front and ground lights are all-or-nothing: both paths and all three anchors must
            // exist.
            if(!String.IsNullOrEmpty(_vfxPathFrontLight) && !String.IsNullOrEmpty(_vfxPathGroundLight)) 
            {
                if (FrontLightL != null && FrontLightR != null && GroundLightFx != null)
                {
                    _vfxFrontLightR = _vfxManager?.SpawnVFXOnObject(FrontLightL, _vfxPathFrontLight, "loop", 1, true, true);
                    _vfxFrontLightL = _vfxManager?.SpawnVFXOnObject(FrontLightR, _vfxPathFrontLight, "loop", 1, true, true);
                    _vfxGroundLight = _vfxManager?.SpawnVFXOnObject(GroundLightFx, _vfxPathGroundLight, "loop", 1, true, true, new Vector3(0, 0, 0));
                }
            }
        }

        /// <summary>
        /// Each active trail and skidmark is moved to World.Root while keeping its world position,
        /// so it stays where it is instead of following the car while its "end" clip plays; it is
        /// then handed back to the manager for reuse and the field is cleared, so a second call
        /// does nothing.
        /// </summary>
        private void stopCurrentVfxWithEndClip()
        {
            if (_vfxCurrentTrailL != null)
            {
                // Saving the world position before reparenting and restoring it afterwards keeps
                // the effect from jumping when its parent changes.
                Vector3 vfxCurrentA = _vfxCurrentTrailL.WorldPosition;
                _vfxCurrentTrailL.Parent = World.Root;
                _vfxCurrentTrailL.WorldPosition = vfxCurrentA;
                _vfxManager.UpdateVfx(_vfxCurrentTrailL, null, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
                _vfxCurrentTrailL = null;
            }
            if (_vfxCurrentTrailR != null)
            {
                Vector3 vfxCurrentB = _vfxCurrentTrailR.WorldPosition;
                _vfxCurrentTrailR.Parent = World.Root;
                _vfxCurrentTrailR.WorldPosition = vfxCurrentB;
                _vfxManager.UpdateVfx(_vfxCurrentTrailR, null, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
                _vfxCurrentTrailR = null;
            }
            if(_vfxCurrentSkidmarkL != null)
            {
                Vector3 vfxCurrentSkidmarkL = _vfxCurrentSkidmarkL.WorldPosition;
                _vfxCurrentSkidmarkL.Parent = World.Root;
                _vfxCurrentSkidmarkL.WorldPosition = vfxCurrentSkidmarkL;
                _vfxManager.UpdateVfx(_vfxCurrentSkidmarkL, null, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
                _vfxCurrentSkidmarkL = null;
            }
            if(_vfxCurrentSkidmarkR != null)
            {
                Vector3 vfxCurrentSkidmarkR = _vfxCurrentSkidmarkR.WorldPosition;
                _vfxCurrentSkidmarkR.Parent = World.Root;
                _vfxCurrentSkidmarkR.WorldPosition = vfxCurrentSkidmarkR;
                _vfxManager.UpdateVfx(_vfxCurrentSkidmarkR, null, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
                _vfxCurrentSkidmarkR = null;
            }
        }
        /// <summary>
        /// Only the player's camera effect is stopped; for other cars the field is left as it is.
        /// </summary>
        private void stopCamVfxWithEndClip()
        {
            if (_vfxCurrentCamera != null && IsPlayer)
            {
                _vfxManager.UpdateVfx(_vfxCurrentCamera, null, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "end");
                _vfxCurrentCamera = null;
            }
        }
        /// <summary>
        /// True only when the effect is enabled, its animator is not paused and is on its "loop"
        /// clip, and its source matches VfxPath; a missing animator makes the clip-name test fail,
        /// so the result is false.
        /// </summary>
        private bool isVfxIsAlreadyPlaying(string VfxPath, ref GameObject CurrentVfx)
        {
            if(CurrentVfx != null && CurrentVfx.Enabled && CurrentVfx.GetComponent<EmbeddedAnimatorComponent>()?.TimeScale != 0 && CurrentVfx.GetComponent<EmbeddedAnimatorComponent>()?.CurrentClipName == "loop")
            {
                // The source is the template's name when there is one, otherwise the Collada file
                // name; a null source yields false.
                string pathOfActualVfx = CurrentVfx.Template != null ? CurrentVfx.Template.SourceName : CurrentVfx.GetColladaFileName();
                return pathOfActualVfx?.Equals(VfxPath) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Per-frame effect selection: on Road, one of four branches runs (pre-start burnout,
        /// take-off, drift or brake trail, or stop), on Border the border trail is used, and other
        /// surfaces leave trails untouched; brake lights are updated afterwards whatever the
        /// surface.
        /// </summary>
        protected void updateVfx()
        {
            if (!(!_raceManager.IsPlayerSimulation && !IsCarSimulated) || RaceManager.RC_Cheat_NoVfx) { return; }

            Vector3 place = new Vector3(0,0,0);
            switch (SurfaceTypeCurrent)
            {
                case SurfaceType.Road:
                    
                    // Pre-start burnout: the race has neither started nor finished, accelerate is
                    // held, and the mode is not CatchUp.
                    if (!_raceManager.RaceFinished && !_raceManager.RaceStarted && AccelatingPressed && _raceManager.RacingModeRules.racingMode != RacingProgression.RacingMode.CatchUp)
                    {
                        // Only the left trail is checked, since left and right are always spawned
                        // and replaced together.
                        if (!isVfxIsAlreadyPlaying(VfxPathSmokeOnStart, ref _vfxCurrentTrailL)) {
                            stopCurrentVfxWithEndClip();
                            if (!string.IsNullOrEmpty(VfxPathSmokeOnStart))
                            {
                                // RWD smokes at the rear wheels, AWD and FourWD use ExhaustVFxR
                                // for both sides, and any other traction type uses the front
                                // wheels.
                                GameObject vfxTractionTypeL = CarInfo.Data.TractionType == Car.tractionType.RWD ? RearWheelLVfx :
                                    CarInfo.Data.TractionType == Car.tractionType.AWD || CarInfo.Data.TractionType == Car.tractionType.FourWD
                                        ? ExhaustVFxR
                                        : FrontWheelLVfx;
                                GameObject vfxTractionTypeR = CarInfo.Data.TractionType == Car.tractionType.RWD ? RearWheelRVfx :
                                    CarInfo.Data.TractionType == Car.tractionType.AWD || CarInfo.Data.TractionType == Car.tractionType.FourWD
                                        ? ExhaustVFxR
                                        : FrontWheelRVfx;
                                _vfxTSmokeOnStartL = _vfxManager.SpawnVFXOnObject(vfxTractionTypeL, VfxPathSmokeOnStart, "loop", 1, true, true, place);
                                _vfxTSmokeOnStartR = _vfxManager.SpawnVFXOnObject(vfxTractionTypeR, VfxPathSmokeOnStart, "loop", 1, true, true, place);
                                _vfxSkidmarkL = _vfxManager.SpawnVFXOnObject(vfxTractionTypeL, VfxPathSkidmark, "loop", 1, true, true, place);
                                _vfxSkidmarkR = _vfxManager.SpawnVFXOnObject(vfxTractionTypeR, VfxPathSkidmark, "loop", 1, true, true, place);
                                // Recording the new set as current lets the next frame's
                                // already-playing check and the next stop call find it.
                                _vfxCurrentTrailL = _vfxTSmokeOnStartL;                            
                                _vfxCurrentTrailR = _vfxTSmokeOnStartR;
                                _vfxCurrentSkidmarkL = _vfxSkidmarkL;
                                _vfxCurrentSkidmarkR = _vfxSkidmarkR;
                            }
                        }
                    }
                    else if (IsCarTakeOff)
                    {
                        if (!isVfxIsAlreadyPlaying(VfxPathTrailOnAcceleration, ref _vfxCurrentTrailL)) {
                            stopCurrentVfxWithEndClip();
                            if (!string.IsNullOrEmpty(VfxPathTrailOnAcceleration))
                            {
                                _vfxTrailOnAccelerationL = _vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnAcceleration, "loop", 1, true, true, place);
                                _vfxTrailOnAccelerationR = _vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnAcceleration, "loop", 1, true, true, place);
                                _vfxSkidmarkL = _vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathSkidmark, "loop", 1, true, true, place);
                                _vfxSkidmarkR = _vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathSkidmark, "loop", 1, true, true, place);
                                _vfxCurrentTrailL = _vfxTrailOnAccelerationL;
                                _vfxCurrentTrailR = _vfxTrailOnAccelerationR;
                                _vfxCurrentSkidmarkL = _vfxSkidmarkL;
                                _vfxCurrentSkidmarkR = _vfxSkidmarkR;
                            }
                        }
                    }
                    else if (isVfxIsAlreadyPlaying(VfxPathTrailOnRoad, ref _vfxCurrentTrailL) == false && (IsCarDrifting || IsCarBraking))
                    {
                        stopCurrentVfxWithEndClip();
                        if (!string.IsNullOrEmpty(VfxPathTrailOnRoad))
                        {
                            _vfxTrailOnRoadL = _vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnRoad, "loop", 1, true, true, place);
                            _vfxTrailOnRoadR = _vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnRoad, "loop", 1, true, true, place);
                            _vfxSkidmarkL = _vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathSkidmark, "loop", 1, true, true, place);
                            _vfxSkidmarkR = _vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathSkidmark, "loop", 1, true, true, place);
                            _vfxCurrentTrailL = _vfxTrailOnRoadL;
                            _vfxCurrentTrailR = _vfxTrailOnRoadR;
                            _vfxCurrentSkidmarkL = _vfxSkidmarkL;
                            _vfxCurrentSkidmarkR = _vfxSkidmarkR;
                        }
                    }
                    else if (!IsCarDrifting && !IsCarBraking){ stopCurrentVfxWithEndClip(); }

                    // Braking on road ends the camera effect and, for the player, stops the
                    // off-track sound loop once.
                    if (IsCarBraking)
                    {
                        stopCamVfxWithEndClip();
                        if (IsPlayer && _playingAudioOfftrack)
                        {
                            _audioActorComponent?.StartAction("Stop_sfx_off_track_loop");
                            _playingAudioOfftrack = false;
                        }
                    }
                    break;
                case SurfaceType.Border:
                    // The border set is respawned only when the left border trail is missing or
                    // disabled, so staying on the border keeps the existing effects.
                    if(_vfxTrailOnBorderL == null || !_vfxTrailOnBorderL.Enabled)
                    {
                        stopCurrentVfxWithEndClip();
                        if (!string.IsNullOrEmpty(VfxPathTrailOnBorder))
                        {
                            _vfxTrailOnBorderL = _vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathTrailOnBorder, "loop", 1, true, true, place);
                            _vfxTrailOnBorderR = _vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathTrailOnBorder, "loop", 1, true, true, place);
                            _vfxSkidmarkL = _vfxManager.SpawnVFXOnObject(RearWheelLVfx, VfxPathSkidmark, "loop", 1, true, true, place);
                            _vfxSkidmarkR = _vfxManager.SpawnVFXOnObject(RearWheelRVfx, VfxPathSkidmark, "loop", 1, true, true, place);
                            _vfxCurrentTrailL = _vfxTrailOnBorderL;
                            _vfxCurrentTrailR = _vfxTrailOnBorderR;
                            _vfxCurrentSkidmarkL = _vfxSkidmarkL;
                            _vfxCurrentSkidmarkR = _vfxSkidmarkR;
                        }
                        // The camera off-road effect is player-only and is attached to
                        // _vfxCameraTarget.
                        if (IsPlayer && !string.IsNullOrEmpty(VfxPathCameraOffRoad))
                        {
                            if (!isVfxIsAlreadyPlaying(VfxPathCamera, ref _vfxCurrentCamera))
                            {
                                _vfxCameraOffRoad = _vfxManager.SpawnVFXOnObject(_vfxCameraTarget, VfxPathCameraOffRoad, "loop", 1, true, true, place);
                                _vfxCurrentCamera = _vfxCameraOffRoad;
                            }
                        }
                    }
                    break;
            }

            // Brake lights switch clip only when the current one differs, so a held brake does not
            // restart the "loop" clip every frame.
            if (_vfxRedBackLightL != null && _vfxRedBackLightR != null)
            {
                if (IsCarBraking)
                {
                    if (_vfxManager.GetCurrentClip(ref _vfxRedBackLightL) != "loop")
                    {
                        _vfxManager.PlayVfx(ref _vfxRedBackLightL, "loop");
                        _vfxManager.PlayVfx(ref _vfxRedBackLightR, "loop");
                        if (_vfxRedBackLightM != null) { _vfxManager.PlayVfx(ref _vfxRedBackLightM, "loop"); }
                    }
                }
                else if (_vfxManager.GetCurrentClip(ref _vfxRedBackLightL) != "off")
                {
                    _vfxManager.PlayVfx(ref _vfxRedBackLightL, "off");
                    _vfxManager.PlayVfx(ref _vfxRedBackLightR, "off");
                    if (_vfxRedBackLightM != null) { _vfxManager.PlayVfx(ref _vfxRedBackLightM, "off"); }
                }
            }
        }

        /// <summary>
        /// Does nothing before the race starts unless the car is simulated.
        /// </summary>
        private void UpdateAcceleration(float dt)
        {
            if (_raceManager.RaceStarted || IsCarSimulated)
            {
                // && binds tighter than ||: full throttle applies when accelerating and not
                // returning to the road, when neither player control nor AI drives the car, or
                // after the race finishes.
                if (!IsGoingBackToTheRoad && IsAccelating || !IsPlayerControl && !UseAI || _raceManager.RaceFinished)
                {
                    Accelerate(dt, 1.0f);
                    if (IsOffTheTrack)
                    {
                        if (!RaceManager.RC_Debug_newCarBehaviour)
                        {
                            // The speed floor is the smaller of minimumSpeedOffTheRoad and Speed,
                            // e.g. 20 and 15 give 15, so off-track braking never raises speed.
                            Decelerate(dt, _raceManager.BrakingFactorOffTheRoad, minimumSpeedOffTheRoad < Speed ? minimumSpeedOffTheRoad : Speed);
                        }
                        else
                        {
                            // Under the new-behaviour debug flag, the drift force magnitude
                            // replaces the fixed off-road braking factor.
                            Decelerate(dt, _driftDirectionForce.Length, minimumSpeedOffTheRoad < Speed ? minimumSpeedOffTheRoad : Speed);
                        }
                    }
                    else
                    {
                        if (IsPlayer)
                        {
                            if (_wasOffTrack)
                            {
                                // When the player rejoins the track, the spline progress is
                                // appended to _OffRoadTracker as a semicolon-separated entry.
                                _OffRoadTracker += $"{(GameMath.RoundToSignificant(progress, 3, 10))};";
                            }
                        }
                        _wasOffTrack = false;
                        
                    }
                }
                else
                {
                    if (IsOffTheTrack)
                    {
                        // Off track without throttle, the car accelerates toward CurrentTargetPos
                        // with the gap length as the factor, capped at 70% of _GPMaxSpeed.
                        Vector3 gapToRoad = CurrentTargetPos - GameObject.WorldPosition;
                        float distanceGap = gapToRoad.Length;
                        Accelerate(dt, distanceGap, _GPMaxSpeed * 0.7f);
                    }
                    else
                    {
                        // Reaching the road ends the return-to-road state, then normal on-road
                        // braking applies.
                        IsGoingBackToTheRoad = false;
                        
                        Decelerate(dt, _raceManager.BrakingFactorOnTheRoad);
                    }
                }
            }
        }

        /// <summary>
        /// Feeds each camera effect's curve with a speed-based input; relativeSpeed is shared
        /// across loop iterations, so a value adjusted for one effect is what the next camera in
        /// _cameraList receives.
        /// </summary>
        protected virtual void updateCamera(bool isPostInit = false)
        {
            float relativeSpeed = Speed / _GPMaxSpeed;
            foreach (var camera in _cameraList)
            {
                bool isCameraEffectMagnification = camera is CameraEffectMagnification;
                bool isCameraEffectShake = camera is CameraEffectShake;

                if (isCameraEffectMagnification)
                {
                    // Large jumps are smoothed: if the curve's current input differs by more than
                    // 0.1, it moves 1% toward the target, e.g. 0.2 toward 0.6 gives 0.204;
                    // otherwise the raw ratio is used.
                    relativeSpeed = GameMath.Abs(camera.Curve.CurrentAbscisseVariable - relativeSpeed) > 0.1f ? GameMath.Lerp(camera.Curve.CurrentAbscisseVariable, relativeSpeed, 0.01f) : relativeSpeed;
                    _cameraEffectMagnification.Idle = ForceAutoPilot && !isPostInit;
                }
                if (isCameraEffectShake)
                {
                    // Shake ramps with time off track, reaching full strength at 1.5 s, e.g. 0.75
                    // s gives 0.5.
                    relativeSpeed = _timeOffTheTrack < 1.5f ? _timeOffTheTrack / 1.5f : 1f;
                }

                // During autopilot the magnification curve is frozen unless this is the post-init
                // call.
                if (!ForceAutoPilot || !isCameraEffectMagnification || isPostInit)
                {
                    camera.Curve.UpdateAbscisseExternal(relativeSpeed);
                }
            }
            if (_vfxCurrentCamera != null)
            {
                // The camera effect scales uniformly as _magProgression times the main camera
                // magnification plus _magConstant.
                _vfxCurrentCamera.LocalScale = (Vector3.One * (_magProgression * World.MainCamera.Magnification + _magConstant));
            }
        }

        /// <summary>
        /// Maps the angle between the car's front and the rotated model's front onto the shadow
        /// animation time over a full turn.
        /// </summary>
        protected void updateShadow()
        {
            if (_shadow != null)
            {
                float shadowAngle = GameObject.Front.AngleBetween(_carGoRotated.Front).Degrees;
                Vector3 crossed1 = Vector3.Cross(GameObject.Front, _carGoRotated.Front);
                Vector3 crossed2 = Vector3.Up;
                // The unsigned angle is turned into 0 to 360 using the cross product's side, e.g.
                // 30° with the cross pointing down becomes 330°, giving time 0.9167.
                if (crossed2.Dot(crossed1) < 0)
                {
                    shadowAngle = 360 - shadowAngle;
                }
                _shadow.GetComponent<AnimationBinderComponent>().Time = shadowAngle / 360;
            }

        }
        /// <summary>
        /// Sets PosFarAway to the spline point at progress and returns a curvature factor from the
        /// angle between the tangent there and the chord to a point 0.03 further along, in the
        /// car's travel direction.
        /// </summary>
        protected float computeFuturPoint(float progress,ref Vector3 PosFarAway, ref float oldAngle)
        {
            _tangentForwardFarAwayPoint = _movingForward ? SplineMiddle.GetTangent(progress).GetNormalized() : -SplineMiddle.GetTangent(progress).GetNormalized();
            PosFarAway = SplineMiddle.GetPoint(progress);

            Vector3 angleVec = _movingForward ? SplineMiddle.GetPoint((progress + 0.03f) % 1f) : SplineMiddle.GetPoint((progress - 0.03f) % 1f);
            Vector3 proceduralAngleForCar = _movingForward ? (angleVec - PosFarAway).GetNormalized() : (PosFarAway - angleVec).GetNormalized();
            float angle = _tangentForwardFarAwayPoint.AngleBetween(proceduralAngleForCar).Degrees;
            // The angle is scaled so 32° or more gives 1, then blended 80% toward the new value,
            // e.g. 16° gives 0.5 and, with oldAngle 0, returns 0.4.
            float angleFactor = GameMath.Min(1, GameMath.Abs(angle) / 32f);
            angleFactor = GameMath.Lerp(oldAngle, angleFactor, 0.8f);
            return angleFactor;
        }
    }
}
