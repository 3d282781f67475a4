/*
 * Sets up, runs and tears down one racing car. Init links the car to its RaceManager, collects
 * camera effects and VFX paths, creates its camera targets and places it. ComputeStats turns the
 * car's stats into speed, grip, braking and drift values and starts the engine model with them.
 * ReInit later restarts the engine, sounds and position from those values, so it relies on Init
 * and ComputeStats having run first. OnUpdateMove and OnConstantUpdate drive movement, visuals and
 * sound only while the race is running or the car is simulated, and ModifyStatsForAutoPilot swaps
 * the player's stats between autopilot values and the saved defaults.
 */
using System;
using System.Linq;
using BezierSolution;
using Game.Components.Gameplay.Camera;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Graphics.VFX;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
using Newtonsoft.Json;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public partial class CarControllerBase : Component, IFastAccess
    {
        /// <summary>
        /// Sets up the car for one race. Only the player car collects camera components and gets a
        /// VFX camera target. Only cars that are not simulated read VFX paths and get a
        /// CameraTarget.
        /// </summary>
        public void Init(RaceManager raceManager, Components.PlayerProfile.PlayerProgressionComponent.CarInfo carInfo, int indexCarStartPos)
        {
            this._raceManager = raceManager;
            this._skillComponent = this.World.GetSkillComponent();
            this._carInfo = carInfo;
            this.IndexCarStartPos = indexCarStartPos;

            if (IsPlayer)
            {
                // Keeps only camera components whose curve abscissa comes from an external
                // variable, so the car can drive them.
                this._cameraList = this.World.MainCamera.GetComponents<CameraBaseComponent>()
                    .Where(c => c.Curve != null && c.Curve.AbscisseType == CameraBaseComponent.CameraCurve.abscisseType.ExternalVariable).ToList();

                this._cameraAllEffectList = this.World.MainCamera.GetComponents<CameraBaseComponent>().ToList();
            }

            // Tilt and roll are applied to the "CarRot" child rather than to the car's root
            // object.
            this._carGoRotated = GameObject.GetChildByName("CarRot");
            this._splineCreatorComponent = raceManager.SplineCreatorComponent;

            if (!this.IsCarSimulated)
            {
                // Each lookup takes the first VFX table entry with the given element ID. It yields
                // null when the race information, the table or a matching entry is missing.
                this.VfxPathSmokeOnStart = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "OnCountDown").FirstOrDefault()?.VFXPath;
                this.VfxPathTrailOnRoad = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Brake").FirstOrDefault()?.VFXPath;
                this.VfxPathTrailOnAcceleration = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Start").FirstOrDefault()?.VFXPath;
                this.VfxPathTrailOnBorder = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Offroad").FirstOrDefault()?.VFXPath;
                this.VfxPathRedBackLight = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Brake").FirstOrDefault()?.VFXPath;
                this.VfxPathRedBackLightTrail = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "RearLightTrail").FirstOrDefault()?.VFXPath;

                this._vfxPathFrontLight = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Frontlight").FirstOrDefault()?.VFXPath;
                // The ground light is read from this car's own data table, while the other paths
                // come from the race's table.
                this._vfxPathGroundLight = this._carInfo?.Data?.VfxTableRef?.Where((vfx) => vfx.VFXElementID == "GroundLight").FirstOrDefault()?.VFXPath;
                this.VfxPathGround = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Ground").FirstOrDefault()?.VFXPath;

                this.VfxPathCamera = this._raceManager.RaceInformations?.Item1?.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "Camera").FirstOrDefault()?.VFXPath;
                this.VfxPathCameraOffRoad = this._raceManager.RaceInformations?.Item1.VFXTableRef?.Where((vfx) => vfx.VFXElementID == "CameraOffroad").FirstOrDefault()?.VFXPath;
            }

            // Yields the number of turns when the list exists and is not empty, and 0 otherwise.
            this.NbTotalPerfectTurn = this._splineCreatorComponent.TurnList != null && this._splineCreatorComponent.TurnList.Any<SplineCreatorComponent.PerfectAngle>() ? this._splineCreatorComponent.TurnList.Count : 0;
            this._vfxManager = this.World.GetGlobalComponent<VFXManager>();
            this._raceHistory = new RaceProgress();

            if (!this.IsCarSimulated)
            {
                // The camera target is added under the world root, not under the car, so it does
                // not inherit the car's transform and must be destroyed separately.
                this.CameraTarget = this.World.Root.AddGameObject(null, null, null, null, CreateOptions.None);
                this.CameraTarget.Name = "CameraTarget-" + this.GameObject.Name;
            }


            if (this.IsPlayer)
            {
                this._vfxCameraTarget = this.World.Root.AddGameObject(null, null, null, null, CreateOptions.None);
                this._vfxCameraTarget.Name = "VfxCameraTarget-" + this.GameObject.Name;
            }

            if (this.CameraTarget != null)
                this.CameraTarget.WorldPosition = this.GameObject.WorldPosition;

            // Camera VFX is spawned only for the player, only when a path exists, and only when
            // the no-VFX cheat is off.
            if (IsPlayer && !string.IsNullOrEmpty(this.VfxPathCamera) && !RaceManager.RC_Cheat_NoVfx)
            {
                Random ran = new Random();
                // Next(0, 2) returns 0 or 1, so the looping camera and ground effects are spawned
                // on roughly half of the inits.
                int randomVfx = ran.Next(0, 2);

                if (randomVfx == 1)
                {
                    this._vfxCameraOnRoad = _vfxManager.SpawnVFXOnObject(this.GameObject, this.VfxPathCamera, "loop", 1, true, true, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.SyncWithEmitter);

                    if (!string.IsNullOrEmpty(this.VfxPathGround))
                    {
                        _vfxGround = _vfxManager.SpawnVFXOnObject(this.GameObject, this.VfxPathGround, "loop", 1, true, true, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.SyncWithEmitter);
                        // Raises the ground effect 0.05 above the emitter.
                        _vfxGround.LocalPosition = new Vector3(0, 0.05f, 0);
                    }
                }
            }

            // Runs after CameraTarget has been placed at the car's current position.
            InitPosition();

            // True for AI cars and for a player car on autopilot, false for a player driving by
            // hand, who must press to accelerate.
            this.AccelatingPressed = this.IsAccelating = !(this.IsPlayerControl && !this.ForceAutoPilot);
            this._cameraEffectShake = this.World.MainCamera?.GetComponent<CameraEffectShake>();
            this._cameraEffectMagnification = (CameraBehaviorComponent)this._cameraAllEffectList.Where(c => c.Name == "CameraEffectMagnification").FirstOrDefault();
            this._camSmoothing = (CameraEffectSmoothing)_cameraAllEffectList.Where(c => c.Name == "CameraEffectSmoothing").FirstOrDefault();

            if (this.IsPlayer && this.World.MainCamera != null && this._cameraEffectMagnification != null)
            {
                if (_cameraEffectMagnification != null)
                {
                    // Builds a linear map from camera magnification to a factor. The current
                    // magnification maps to 1 and MaxMag maps to 1 + _magFactor. For example, with
                    // _magFactor 0.5, MaxMag 2 and a current magnification of 1, the progression
                    // is 0.5 and the constant is 0.5.
                    this._magProgression = _magFactor / (((CameraEffectMagnification)_cameraEffectMagnification).MaxMag - this.World.MainCamera.Magnification);
                    this._magConstant = 1f - this.World.MainCamera.Magnification * this._magProgression;
                }

                this._pathIndicator = this.World.Root.FindComponent<PathIndicator>(GameExt.FindDirection.Leaf);

                // When the force-direction debug flag is on, a mesh component is added on a
                // sibling object.
                if (RaceManager.RC_Debug_showForceDir)
                    this._debugMeshCmpt = this.GameObject.Parent.AddGameObject(null, null, null, null, CreateOptions.None).AddComponent<MeshComponent>();
            }
        }

        /// <summary>
        /// Resets the car to its start state for another run, reusing the speed values last
        /// computed by ComputeStats.
        /// </summary>
        public virtual void ReInit()
        {
            this.StopSounds();
            // The last argument is true unless a player-controlled car is in a drag race.
            this._carRMPEngine.InitEngine(_GPMaxSpeed, Acceleration, ref _carInfo, _raceManager, (!IsPlayerControl || !(_raceManager.RacingModeRules.racingMode == RacingMode.DragRace)));
            this._carRMPEngine.ChangeGear(0);
            this._carRMPEngine.SetSpeed(0);
            this.CameraTarget.WorldPosition = this.GameObject.WorldPosition;
            this.AccelatingPressed = this.IsAccelating = !(this.IsPlayerControl && !this.ForceAutoPilot);
            this.InitPosition();
            this.InitSounds();
            this.PostInit();
        }

        /// <summary>
        /// Sounds are stopped before the object is disabled.
        /// </summary>
        public virtual void Disable()
        {
            this.StopSounds();
            this.GameObject.Enabled = false;
        }

        /// <summary>
        /// Makes a first camera update in initial mode so the camera starts in place before the
        /// per-frame updates.
        /// </summary>
        public virtual void PostInit()
        {
            if (this.IsPlayer)
            {
                this.updateCamera(true);
            }
        }

        public void InitSounds()
        {
            this._audioActorComponent = this.GameObject.GetComponent<AudioActorComponent>() ?? this.GameObject.AddComponent<AudioActorComponent>();

            // Maps the start slot to an NPC sound variant from 1 to 3. Index 0 gives 2, 1 gives 3,
            // 2 gives 1, and 3 gives 2 again.
            int indexYAIcar = (this.IndexCarStartPos + 1) % 3 + 1;

            // Picks the engine sound by gear count: up to 3 gears gives I4, 4 gives V6, 5 gives
            // V8, and 6 gives V10. With more than 6 gears no branch matches and the previous
            // container name is kept.
            if (this._carRMPEngine.MaxGear <= 3)
            {
                this._currentAudioContainer = IsPlayer ? "AE_Veh_Engine_I4" : $"AE_Veh_Engine_I4_NPC{indexYAIcar}";
            }
            else if (this._carRMPEngine.MaxGear <= 4)
            {
                this._currentAudioContainer = IsPlayer ? "AE_Veh_Engine_V6" : $"AE_Veh_Engine_V6_NPC{indexYAIcar}";
            }
            else if (this._carRMPEngine.MaxGear <= 5)
            {
                this._currentAudioContainer = IsPlayer ? "AE_Veh_Engine_V8" : $"AE_Veh_Engine_V8_NPC{indexYAIcar}";
            }
            else if (this._carRMPEngine.MaxGear <= 6)
            {
                this._currentAudioContainer = IsPlayer ? "AE_Veh_Engine_V10" : $"AE_Veh_Engine_V10_NPC{indexYAIcar}";
            }

            // StopSounds sends "Stop_" plus the same container name, so it silences whatever this
            // call started.
            this._audioActorComponent?.StartAction("Play_" + this._currentAudioContainer);
        }

        public void StopSounds()
        {
            // This looks the component up again because InitSounds reuses the existing one, and
            // stopping uses that instance.
            this._audioActorComponent = this.GameObject.GetComponent<AudioActorComponent>();
            this._audioActorComponent?.StartAction("Stop_" + this._currentAudioContainer);

            // The off-track loop is stopped only for the player and only while the flag says it is
            // playing.
            if (this.IsPlayer && _playingAudioOfftrack)
            {
                this._audioActorComponent?.StartAction("Stop_sfx_off_track_loop");
                this._playingAudioOfftrack = false;
            }
        }

        public override void OnStart()
        {

        }

        protected override void OnDestroy()
        {
            this.StopSounds();
            // OnDestroy stops the sounds and destroys CameraTarget, since it lives under the world
            // root.
            this.CameraTarget?.Destroy();
        }

        /// <summary>
        /// For the player, saves the stat debugger when it is active and turns camera shake off
        /// while the race is paused.
        /// </summary>
        public void OnGamePauseChanged()
        {
            if (this.IsPlayer)
            {
                if (RaceManager.ActivateStatDebugger)
                {
                    _carDebugger.saveToFile();
                }

                this._cameraEffectShake.Enabled = !_raceManager.RaceInPause;
            }
        }

        public void OnUpdateMove(float dt)
        {
            // Moves the car only when the race is not paused or the car is simulated, so simulated
            // cars keep running during a pause. Disabled cars are skipped.
            if (this._raceManager != null && (!this._raceManager.RaceInPause || this.IsCarSimulated) && this.GameObject.Enabled)
            {
                this.update(dt);
                this.updateRacingModeElement(dt);

                if (this.IsPlayer)
                {
                    this.updateCamera(false);
                }
            }
        }

        public override void OnConstantUpdate()
        {

            // Fixed-step physics runs when the race is ready and not paused, or when the car is
            // simulated, and stops once the race is finished.
            if (this.SplineMiddle != null && this._raceManager != null && (this._raceManager.IsReady && !this._raceManager.RaceInPause || this.IsCarSimulated) && !this._raceManager.RaceFinished)
            {
                this.UpdateAcceleration(this.World.ConstantDeltaTime.Seconds);

                // Fast-forward runs two extra acceleration steps, giving three per fixed tick once
                // the race has started.
                if (this.IsFastForwardUSed && this._raceManager.RaceStarted)
                {
                    this.UpdateAcceleration(this.World.ConstantDeltaTime.Seconds);
                    this.UpdateAcceleration(this.World.ConstantDeltaTime.Seconds);
                }

                // Visual and sound updates are skipped for simulated cars and until the engine
                // model is initialized.
                if (!this.IsCarSimulated && CarRMPEngine.initialized)
                {
                    this.UpdateSpeedOnScreen();
                    this.updateWheels();
                    this.updateTiltAndRoll();
                    this.updateVfx();
                    this.updateSound();
                }

                if (this.IsPlayer)
                {
                    this.updatePathAndPerfectTurn();
                }

            }
        }


        public virtual void OnRaceStarted()
        {
            // Lap and timing counters are cleared only once the manager reports that the race has
            // started.
            if (this._raceManager.RaceStarted)
            {
                this._currentLap = 0;
                this._timeInMilliseconds = 0f;
                this._totalTimeInMilliseconds = 0f;
                this.BestTimeInMilliseconds = 0f;
            }
        }

        public virtual void OnStartPreGameplayPhase()
        {
            // The pre-gameplay phase is not held here; the manager moves on at once.
            this._raceManager.GoToNextPhase();
        }

        public virtual void OnStartCountdown()
        {
            _countdownStarted = true;
        }

        [VerbAttribute]
        public void ComputeStats()
        {
            // Widens the race-wide range of top speeds to include this car. For example, with a
            // best of 250, a worst of 200 and a stat of 270, the best becomes 270 and the worst
            // stays 200.
            if (this._raceManager.BestSpeedKmH < StatMaxSpeed || StatMaxSpeed < this._raceManager.WorstSpeedKmH )
            {
                this._raceManager.BestSpeedKmH = _raceManager.BestSpeedKmH < StatMaxSpeed ? StatMaxSpeed : _raceManager.BestSpeedKmH;
                this._raceManager.WorstSpeedKmH = StatMaxSpeed < _raceManager.WorstSpeedKmH ? StatMaxSpeed : _raceManager.WorstSpeedKmH;
            }

            this._raceManager.ComputeStats();

            // In drag races the acceleration stat is scaled by 0.7 before the km/h to m/s
            // conversion.
            this._acceleration = this._raceManager.RacingModeRules.racingMode != RacingMode.DragRace ? this.StatAcceleration * RaceManager.KmHToMSFactor : this.StatAcceleration * 0.7f * RaceManager.KmHToMSFactor;
            this._braking = this.StatBraking * RaceManager.KmHToMSFactor;
            this._maxSpeed = this.StatMaxSpeed * RaceManager.KmHToMSFactor;
            this._grip = this.StatGrip;
            // The added drift force scales with how far this car's top speed exceeds 180 km/h
            // relative to the fastest car in the race, from 0 up to 12. For example, with a stat
            // of 240 and a best of 300, that gives 12 * 60 / 120 = 6. If the best speed is 180 or
            // less, nothing is added.
            this.MaxForceDrifting = this.StatMaxForceDrift + (this._raceManager.BestSpeedKmH > 180 ? 12 * (GameMath.Max(this.StatMaxSpeed - 180, 0) / (this._raceManager.BestSpeedKmH-180)) : 0);
            // Takes how far this car's top speed in m/s is above the slowest car's, scales it by
            // SpeedRatio and adds it to SpeedStartRange. The slowest car therefore gets exactly
            // SpeedStartRange.
            float worstSpeed = _maxSpeed - (_raceManager.WorstSpeedKmH * RaceManager.KmHToMSFactor);
            this._rangeOfSpeedGreaterThanStartRange = worstSpeed * this._raceManager.SpeedRatio;
            this._GPMaxSpeed = this._raceManager.SpeedStartRange + this._rangeOfSpeedGreaterThanStartRange;
            // Grip is stored as a fraction of top speed. The no-grip cheat sets it equal to the
            // top speed.
            this._GPGrip = this._GPMaxSpeed * this._grip;

            if (RaceManager.Rc_Cheat_NoGrip)
            {
                this._GPGrip = this._GPMaxSpeed;
            }

            this._carRMPEngine.InitEngine(_GPMaxSpeed, Acceleration, ref _carInfo, _raceManager, (!IsPlayerControl || !(_raceManager.RacingModeRules.racingMode == RacingMode.DragRace)));

            if (this.IsPlayer)
            {
                // The player's computed values are saved so that ModifyStatsForAutoPilot(false)
                // can restore them after autopilot.
                _defaultMaxForceDrifting = MaxForceDrifting;
                _defaultBraking = Braking;
                _defaultGPGrip = _GPGrip;
                _defaultGPMaxSpeed = _GPMaxSpeed;
                _defaultGrip = _grip;

                this._skillComponent = this.World.GetSkillComponent();
                // The autopilot target time starts from the second field of the last player result
                // entry. The skill component offsets it when it is present.
                this._playerAutoPilotargetTime = this._skillComponent != null ? this._skillComponent.GetAutoPilotOffsetTime(this._raceManager.CarPlayerResult[this._raceManager.CarPlayerResult.Count - 1].Item2, this._raceManager.RaceInformations.Item3) :  this._raceManager.CarPlayerResult[this._raceManager.CarPlayerResult.Count - 1].Item2;
                this._currentRatioForRaceSimulatorResult = this._raceManager.RaceSimulator.GetRatioWithTargetTime(this._raceManager.CarPlayerResult[this._raceManager.CarPlayerResult.Count - 1].Item2, this._playerAutoPilotargetTime);
                _newTargetTime = _playerAutoPilotargetTime;

                RacingProgression racingProgression = this.World.GetRacingProgression();
                if (racingProgression != null)
                {
                    // Autopilot needs both the progression flag and the track's AutoDriveEnabled.
                    // Fast-forward also needs AutoDriveX3Enabled and the speed-up flag. A target
                    // time of 0 or less turns both off.
                    this.ForceAutoPilot = racingProgression.EnableAutoPilot && this._raceManager.RaceInformations.Item3.AutoDriveEnabled;

                    if (ForceAutoPilot)
                    {
                        if (this._raceManager.RaceInformations.Item3.AutoDriveX3Enabled)
                        {
                            RaceManager.Rc_Cheat_fastforward = racingProgression.EnableAutoPilotSpeedUp;
                        }
                        else
                        {
                            RaceManager.Rc_Cheat_fastforward = false;
                        }

                        if (this._newTargetTime <= 0f)
                        {
                            this.ForceAutoPilot = false;
                            RaceManager.Rc_Cheat_fastforward = false;
                        }
                    }
                    else
                    {
                        RaceManager.Rc_Cheat_fastforward = false;
                    }
                }
            }
            // An AI car with a positive target time, while the opponent-target cheat is on, copies
            // the simulator car's stats instead. RaceTargetTime is multiplied by 1000 to get
            // milliseconds.
            if(!IsPlayerControl && this.RaceTargetTime > 0 && RaceManager.Rc_Cheat_OpponentUseTimeTarget)
            {
                UpdateAIGripAndSpeed(0.02f, true);
                this._currentRatioForRaceSimulatorResult = this._raceManager.RaceSimulator.GetRatioWithTargetTime(this._raceManager.CarReferenceResult[this._raceManager.CarReferenceResult.Count - 1].Item2, RaceTargetTime * 1000f);

                // Dividing by the ratio means a larger ratio gives lower grip.
                this._grip = this._raceManager.carInfoSimulator.Stats.Grip / _currentRatioForRaceSimulatorResult;
                this._GPMaxSpeed = this._raceManager.CarReferenceResult.Max(c => c.Item5);
                this._GPGrip = this._GPMaxSpeed * this._grip;

                if (RaceManager.Rc_Cheat_NoGrip)
                {
                    this._GPGrip = this._GPMaxSpeed;
                }

                this._braking = this._raceManager.carInfoSimulator.Stats.Braking * RaceManager.KmHToMSFactor;
                // Uses the track's drift override when it is set and nonzero. Otherwise it uses
                // the simulator stat, or under the new behaviour 13 + 13 * stat / best. For
                // example, 270 against a best of 300 gives 13 + 11.7 = 24.7.
                this.MaxForceDrifting = this._raceManager?.RaceInformations?.Item3?.Track?.MaxForceDrifingOverride != 0f && this._raceManager?.RaceInformations?.Item3?.Track?.MaxForceDrifingOverride != null ?
                                        this._raceManager.RaceInformations.Item3.Track.MaxForceDrifingOverride : !RaceManager.RC_Debug_newCarBehaviour ? this._raceManager.carInfoSimulator.Stats.MaxForceDrift : 13 + 13 * (this.StatMaxSpeed / this._raceManager.BestSpeedKmH);
            }
        }

        /// <summary>
        /// With autopilot on, re-tunes the player's stats to follow the simulated result. With it
        /// off, restores the defaults saved in ComputeStats.
        /// </summary>
        private void ModifyStatsForAutoPilot(bool autoPilotEnable)
        {
            if (autoPilotEnable)
            {
                // Before the start, the ratio keeps the value set in ComputeStats.
                if (this._raceManager.RaceStarted)
                {
                    this._currentRatioForRaceSimulatorResult = this._raceManager.RaceSimulator.GetRatioWithTargetTime(this._raceManager.CarPlayerResult[this._raceManager.CarPlayerResult.Count - 1].Item2, this._playerAutoPilotargetTime);

                    // Scales total progress by nbLap / (nbLap + DiffProgressFromFirst). For
                    // example, a progress of 1.5 over 3 laps with a difference of 0 stays 1.5.
                    float progressionNormalized = this.CurrentTotalProgress * this._raceManager.RacingModeRules.nbLap / (this._raceManager.RacingModeRules.nbLap + this.DiffProgressFromFirst);
                    float pvp = this._raceManager.CarPlayerTimeCurve.Evaluate(progressionNormalized) * this._currentRatioForRaceSimulatorResult;
                    float currentTime = this.TotalTimeInMilliseconds + this.TimeInMilliseconds;
                    // Elapsed time minus the reference time on the player's curve at this
                    // progress. A positive value, meaning the car is slower than the curve, raises
                    // the target time by the same amount.
                    float diffForVariableTargetTime = currentTime - pvp;

                    this._newTargetTime = this._playerAutoPilotargetTime + diffForVariableTargetTime;
                    this._currentRatioForRaceSimulatorResult = this._raceManager.RaceSimulator.GetRatioWithTargetTime(this._raceManager.CarPlayerResult[this._raceManager.CarPlayerResult.Count - 1].Item2, this._newTargetTime);
                    // The ratio is held between 0 and 1.5.
                    this._currentRatioForRaceSimulatorResult = GameMath.Clamp(this._currentRatioForRaceSimulatorResult, 0.00f, 1.50f);
                }
                

                this._grip = this._raceManager.currentConfig.cars.Stats.Grip / _currentRatioForRaceSimulatorResult;
                this._GPMaxSpeed = this._raceManager.CarPlayerResult.Max(c => c.Item5);
                this._GPGrip = this._GPMaxSpeed * this._grip;
                this._braking = this._raceManager.currentConfig.cars.Stats.Braking * RaceManager.KmHToMSFactor;
                this.MaxForceDrifting = this._raceManager?.RaceInformations?.Item3?.Track?.MaxForceDrifingOverride != 0f && this._raceManager?.RaceInformations?.Item3?.Track?.MaxForceDrifingOverride != null ?
                                        this._raceManager.RaceInformations.Item3.Track.MaxForceDrifingOverride : !RaceManager.RC_Debug_newCarBehaviour ? this._raceManager.currentConfig.cars.Stats.MaxForceDrift : 13 + 13 * (this.StatMaxSpeed / this._raceManager.BestSpeedKmH);

                // A target time of 0 or less cancels autopilot and fast-forward.
                if (this._playerAutoPilotargetTime <= 0f)
                {
                    this.ForceAutoPilot = false;
                    RaceManager.Rc_Cheat_fastforward = false;
                }
            }
            else
            {
                // Releases the accelerator, restores the saved player values and passes -1 to both
                // of the engine's AI settings.
                this.AccelatingPressed = false;
                this.MaxForceDrifting = _defaultMaxForceDrifting;
                this.Braking = _defaultBraking;
                this._GPGrip = _defaultGPGrip;
                this._GPMaxSpeed = _defaultGPMaxSpeed;
                this._grip = _defaultGrip;
                this.CarRMPEngine.SetAIAcc(-1f);
                this.CarRMPEngine.SetAIMaxSpeed(-1f);
            }
        }
    }
}
