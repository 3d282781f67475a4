/*
 * Runs a countdown racing mode for the player car: the clock starts with the time needed to reach
 * the first checkpoint, and each checkpoint reached adds more time. setupRacingModeElement places
 * the checkpoint markers and precomputes how much time each one is worth, using a reference time
 * curve scaled to the race duration. updateRacingModeElement detects when a checkpoint is reached
 * and moves the visible marker on to the next one. checkLapAndEndRace flags a loss when the clock
 * runs out, after which the car cannot accelerate and slows hard until completeRace reports the
 * time that was left.
 */
using System;
using System.Linq;
using System.Collections.Generic;

// Ixtarex framework
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.VSS;
using Ixtarex.Util;
using Ixtarex.Aspects;

// Project
using Game;
using Game.Utils.Extensions;
using Game.Utils;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public class CarControllerTickingClock : CarControllerBase
    {
        public class TimeAddedEventArgs : EventArgs
        {
            public float timeSec;
            /// <summary>
            /// Carries a time amount in seconds, already divided by the race's OffsetTime.
            /// </summary>
            public TimeAddedEventArgs(float second) { timeSec = second; }
        }

        private IEnumerator<RacingTrigger> _currentCheckPointTrigger = null;
        private List<RacingTrigger> _checkPointTrigger = new List<RacingTrigger>();
        private float _distanceToTrigger = 15;
        /// <summary>
        /// Total clock time granted so far, in milliseconds; the time left is this minus the
        /// elapsed race time.
        /// </summary>
        private float _ClockTotalTimeAddedInMilliseconds = 0;
        public float ClockTotalTimeAddedInMilliseconds
        {
            get
            {
                return _ClockTotalTimeAddedInMilliseconds;
            }
        }

        private string _checkPointMesh = "3d/SpecialEvent/Racing/SplineTest/textures/Marker.tx";

        /// <summary>
        /// Set once the clock runs out; it blocks acceleration and makes the car slow down harder.
        /// </summary>
        private bool _lose = false;
        private bool _accelatingPressed = false;
        public override bool AccelatingPressed
        {
            // Reads false after a loss whatever the input, so the car cannot drive on once time
            // has run out.
            get { return _accelatingPressed && !_lose; }
            set { _accelatingPressed = value; }
        }
        private int _nbCheckPoints = 5;
        /// <summary>
        /// Holds one time increment per checkpoint pass over all laps, in pass order, and
        /// currentCheckPointIndex walks through it.
        /// </summary>
        private List<float> _timeToAdd = new List<float>();
        IOrderedEnumerable<RacingTrigger> _checkPointTriggerOrdered;
        private int currentCheckPointIndex = 0;
        private float _ratioToAdd;
        private float _duration;
        private float _aITIme;
        public EventHandler<TimeAddedEventArgs> OnTimeAdded;
        public override void setupRacingModeElement()
        {
            if (this.IsPlayer)
            {
                int nbLaps = _raceManager.RacingModeRules.nbLap;
                _aITIme = _raceManager.CarReferenceResult.Last().Item2;
                // RaceTargetTime is in seconds and becomes milliseconds here, for example 60
                // becomes 60000; without one, the target is the reference time plus 30%, so 50000
                // becomes 65000.
                float raceTargetTimeInSeconds = RaceTargetTime > 0 ? RaceTargetTime * 1000 : _aITIme * 1.30f;
                _duration = raceTargetTimeInSeconds * _raceManager.OffsetTime;

                if (_skillComponent != null)
                {
                    _skillComponent.Time = (_duration - raceTargetTimeInSeconds) / 1000f;
                }

                // Scales the reference time curve so that its times are stretched from the
                // reference time to _duration.
                _ratioToAdd = _duration / _aITIme;

                float firstCheckPointProgress = 1 * (1.0f / _nbCheckPoints);
                // The clock starts with the scaled reference time to the first checkpoint.
                _ClockTotalTimeAddedInMilliseconds = _raceManager.CarReferenceTimeCurve.Evaluate(firstCheckPointProgress) * _ratioToAdd;
                // Builds one marker per checkpoint at i × 0.18 of the spline, so with 5
                // checkpoints they sit at 0.18 to 0.9 and none is at the very end.
                for (int i = 1; i <= _nbCheckPoints; ++i)
                {
                    var point = SplineMiddle.GetPoint(i * (0.9f / _nbCheckPoints));
                    point.Y += 1;
                    point.Y += 1;
                    var go = World.Root.AddGameObject(null, $"checkPoint-{i}", point);
                    var meshObject = go.AddGameObjectFromFile(_checkPointMesh, "mesh");
                    meshObject.WorldRotation = Quaternion.LookRotation(SplineMiddle.GetTangent(progress).GetNormalized(), Vector3.Up);

                    // Markers start hidden, and only the current target is shown.
                    meshObject.Enabled = false;
                    // Subscribes so that a marker can hide itself when its end clip finishes.
                    meshObject.FindComponent<Ixtarex.Engine.EmbeddedAnimatorComponent>(GameExt.FindDirection.Leaf).EventHandlers += EventHandlers;

                    var racingTrigger = go.AddComponent<RacingTrigger>();
                    racingTrigger.DistanceToTrigger = _distanceToTrigger;
                    racingTrigger.AudioID = "sfx_get_tickingclock";
                    racingTrigger.Init(SplineMiddle, this);
                    _checkPointTrigger.Add(racingTrigger);
                }

                float OldClockTotalTimeAddedInMilliseconds = _ClockTotalTimeAddedInMilliseconds;

                // For each later checkpoint pass, stores the difference between consecutive scaled
                // curve values, so that reaching a checkpoint adds the time needed to get to the
                // next one.
                for (int i = 2; i <= _nbCheckPoints * nbLaps; ++i)
                {
                    // Progress is in laps, like the curve: the lap index (i - 1) / _nbCheckPoints
                    // plus the checkpoint's place in that lap, so lap 2's first checkpoint is 1.18.
                    float progress = (i - 1) / _nbCheckPoints + (((i - 1) % _nbCheckPoints) + 1) * (0.9f / _nbCheckPoints);
                    float ClockTotalTimeAddedInMilliseconds = _raceManager.CarReferenceTimeCurve.Evaluate(progress) * _ratioToAdd;
                    _timeToAdd.Add(ClockTotalTimeAddedInMilliseconds - OldClockTotalTimeAddedInMilliseconds);
                    OldClockTotalTimeAddedInMilliseconds = ClockTotalTimeAddedInMilliseconds;
                }
                // The last increment brings the total to exactly _duration: with 5 checkpoints and
                // 2 laps the list holds 10 entries, and the last one is _duration minus the scaled
                // curve value at 1.9.
                _timeToAdd.Add(_duration - OldClockTotalTimeAddedInMilliseconds);

                // Orders the checkpoints by Progress, in the driving direction, and keeps the
                // query so that it can be enumerated again on each lap.
                _checkPointTriggerOrdered = _raceManager.IsGoingForward ? _checkPointTrigger.OrderBy(w => w.Progress) : _checkPointTrigger.OrderByDescending(w => w.Progress);
                _currentCheckPointTrigger = _checkPointTriggerOrdered.GetEnumerator();
                _currentCheckPointTrigger.MoveNext();
                // Shows the marker of the first target.
                _currentCheckPointTrigger.Current.GameObject.GetChildByName("mesh", false).Enabled = true;
            }
        }

        private void EventHandlers(object sender, AnimatorEventArgs e)
        {
            var embAntimator = (sender as GameObject).GetComponent<EmbeddedAnimatorComponent>();
            if(embAntimator != null)
            {
                // Only the end of the non-looping "end" clip hides the marker, by disabling the
                // parent object that holds the mesh.
                if (e.Name == "clipEnd" && embAntimator.CurrentClipName == "end")
                {
                    embAntimator.GameObject.Parent.Enabled = false;
                }
            }
        }

        protected override void updateRacingModeElement(float dt)
        {
            // The checkpoints exist only for the player, so for other cars the null enumerator
            // keeps this block from running.
            if (_raceManager != null && _raceManager.RaceStarted && !_raceManager.RaceFinished && _currentCheckPointTrigger != null && _currentCheckPointTrigger.Current != null && _currentCheckPointTrigger.Current.CheckDistance())
            {
                EmbeddedAnimatorComponent embAnimator = _currentCheckPointTrigger.Current.GameObject.FindComponent<EmbeddedAnimatorComponent>(GameExt.FindDirection.Leaf);
                embAnimator.Loop = false;
                // Plays the reached marker's end clip once; EventHandlers hides the marker when
                // the clip finishes.
                embAnimator.CurrentClipName = "end";

                triggerCheckPoint(_currentCheckPointTrigger.Current);
                _currentCheckPointTrigger.Current.Reset();
                // After the last checkpoint of a lap, enumeration starts again from the first one.
                if (!_currentCheckPointTrigger.MoveNext())
                {
                    _currentCheckPointTrigger = _checkPointTriggerOrdered.GetEnumerator();
                    _currentCheckPointTrigger.MoveNext();
                }
                embAnimator = _currentCheckPointTrigger.Current.GameObject.FindComponent<EmbeddedAnimatorComponent>(GameExt.FindDirection.Leaf);
                // The new target marker loops its idle clip and is made visible.
                embAnimator.Loop = true;
                embAnimator.CurrentClipName = "loop";
                _currentCheckPointTrigger.Current.GameObject.GetChildByName("mesh", false).Enabled = true;
            }
        }

        protected override void Decelerate(float dt, float factor = 1, float minSpeed = 0, float fixedDeceleration = -1)
        {
            // After a loss the car slows four times as hard and may drop to zero speed;
            // fixedDeceleration is not passed on.
            base.Decelerate(dt, _lose ? factor * 4 : factor, _lose ? 0 : minSpeed);
        }
        private void triggerCheckPoint(RacingTrigger racingTrigger)
        {
            if (!_lose && !_raceManager.RaceFinished)
            {
                // Despite its name, this value is in milliseconds.
                float secondsToAdd = _timeToAdd[currentCheckPointIndex];
                // The value is converted to seconds and divided by OffsetTime for display: 13000
                // ms with an OffsetTime of 1.3 gives 10 seconds.
                OnTimeAdded?.Invoke(this, new TimeAddedEventArgs(secondsToAdd / 1000f / _raceManager.OffsetTime));
                _ClockTotalTimeAddedInMilliseconds += secondsToAdd;
                currentCheckPointIndex++;
            }
        }
        protected override void checkLapAndEndRace()
        {
            base.checkLapAndEndRace();
            if (!_raceManager.RaceFinished && IsPlayer)
            {
                if (_lose)
                {
                    // A lost race ends only once the car has nearly stopped, or when the autopilot
                    // is forced.
                    if (Speed < 1 || ForceAutoPilot)
                    {
                        completeRace();
                    }
                }
                else if (ClockTotalTimeAddedInMilliseconds - (TotalTimeInMilliseconds + TimeInMilliseconds) <= 0)
                {
                    _lose = true;
                }
            }
        }

        protected override void completeRace()
        {
            StopCar();
            _raceManager.StopSounds();
            _raceManager.RaceFinished = true;
            ForceDrifting = _minForceDrifting;
            _currentPos = _raceManager.GetCarPosition(this);

            CheckProgress(ref progress);
            float result = GetTimeToShow();
            // The race counts as won only if time was left on the clock; otherwise -1 is reported
            // as the result.
            bool haveWin = result > 0;
            RacingProgression prog = World.GetRacingProgression();
            if (prog != null && prog.__CurrentRacingConfig != null)
            {
                prog.RaceResult(haveWin ? result : -1, _totalTimeInMilliseconds + TimeInMilliseconds, _currentPos, _cheatTrophy, null);
                _skillComponent = World.GetSkillComponent();
                if(_skillComponent != null)
                {
                    _skillComponent.AddRaceInfo(
                        new SkillComponent.RaceInfos(prog.__CurrentRacingConfig.raceTime,
                        _raceManager.BestTimePossible,
                        CarInfo,
                        _raceManager.currentConfig.chapterId ,
                        _raceManager.currentConfig.raceId,
                        prog.__CurrentRacingConfig.racingMode),
                        _usedAutoPilot,
                        CurrentTotalProgress > 0f ? TotalProgressWithAutoPilotActived / CurrentTotalProgress : 0f);
                }
            }

            if(!_lose)
            {
                // The finish line sound plays only for a race that was not lost.
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_cross_finish_line");
            }
           
            OnRaceCompleted?.Invoke(this, new PathCompletedEventArgs(TimeInMilliseconds, _totalTimeInMilliseconds + _timeInMilliseconds, 0, CurrentLap, 0, new List<float>() { result }, haveWin, _raceManager.RacingModeRules));
            // Removes the animator handlers added during setup.
            foreach (var triggers in _checkPointTrigger)
            {
                triggers.GameObject.FindComponent<Ixtarex.Engine.EmbeddedAnimatorComponent>(GameExt.FindDirection.Leaf).EventHandlers -= EventHandlers;

            }
        }
        public override float GetTimeToShow()
        {
            // Time left on the clock in milliseconds, clamped so that it never goes below zero.
            return GameMath.Max((_ClockTotalTimeAddedInMilliseconds) - (TotalTimeInMilliseconds + (TimeInMilliseconds)), 0);
        }
    }
}
