/*
 * Runs a racing mode where AI cars get spline checkpoints that alternately raise and cut their
 * grip, and the player scores by driving close to an AI car. setupRacingModeElement builds and
 * orders the AI checkpoints, and updateRacingModeElement walks them in driving order and starts
 * again each lap. On the player side, updateRacingModeElement adds to the score, and completeRace
 * turns that score into a win or a loss and reports it. Wheel setup and the constant update run
 * only for the player car.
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

namespace Game.Components.Gameplay.MiniGames.racing
{
    public class CarControllerStayInZone : CarControllerBase
    {
        /// <summary>
        /// Points at the checkpoint the AI car must reach next; it stays null for the player car,
        /// so the AI branch of the update never fires there.
        /// </summary>
        private IEnumerator<RacingTrigger> _currentCheckPointTrigger = null;
        private List<RacingTrigger> _checkPointTrigger = new List<RacingTrigger>();

        private int _nbCheckPoints = 5;
        private float _distanceToTrigger = 15;
        /// <summary>
        /// Counts checkpoints from 1 within a lap, and its parity decides whether the next grip
        /// change is a boost or a cut.
        /// </summary>
        private int _currentTriggerIndex = 1;
        /// <summary>
        /// The player's score, built from movement made near the AI car and returned by
        /// GetTimeToShow.
        /// </summary>
        public float PercentOfTheSplineMadeInTheRectangle = 0;
        IOrderedEnumerable<RacingTrigger> _checkPointTriggerOrdered;

        public float InitialGrip = 0;
        public override void setupRacingModeElement()
        {
            if (!IsPlayer)
            {
                // The loop starts at 1 and stops before _nbCheckPoints, so with 5 it places four
                // checkpoints, at 0.2, 0.4, 0.6 and 0.8 of the spline, and none at the start or
                // end.
                for (int i = 1; i < _nbCheckPoints; ++i)
                {
                    var point = SplineMiddle.GetPoint(i * (1.0f / _nbCheckPoints));
                    point.Y++;
                    var go = World.Root.AddGameObject(null, $"checkPoint-{i}", point);
                    var racingTrigger = go.AddComponent<RacingTrigger>();
                    racingTrigger.DistanceToTrigger = _distanceToTrigger;
                    racingTrigger.Init(SplineMiddle, this);
                    _checkPointTrigger.Add(racingTrigger);
                }

                // Sorting by Progress makes the enumeration follow the driving direction, and
                // keeping the ordered query lets a fresh enumerator be made at each lap wrap.
                _checkPointTriggerOrdered = _raceManager.IsGoingForward ? _checkPointTrigger.OrderBy(w => w.Progress) : _checkPointTrigger.OrderByDescending(w => w.Progress);
                _currentCheckPointTrigger = _checkPointTriggerOrdered.GetEnumerator();
                // Advances once so Current already holds the first checkpoint before the first
                // update reads it.
                _currentCheckPointTrigger.MoveNext();
                // Saves the starting grip, so every checkpoint scales from this one value and the
                // changes never compound.
                InitialGrip = _GPGrip;
                var carPosition = GameObject.GetChildByName("CarRot", false).WorldPosition;
                GameObject.GetChildByName("CarRot", false).WorldPosition = new Vector3(carPosition.X, carPosition.Y += 0.3f, carPosition.Z);
            }
        }
        public override float GetTimeToShow()
        {
            return PercentOfTheSplineMadeInTheRectangle;
        }
        protected override void updateRacingModeElement(float dt)
        {
            if (!IsPlayer)
            {
                if (_raceManager != null && _raceManager.RaceStarted && !_raceManager.RaceFinished && _currentCheckPointTrigger != null && _currentCheckPointTrigger.Current != null && _currentCheckPointTrigger.Current.CheckDistance())
                {
                    triggerCheckPoint(_currentCheckPointTrigger.Current);
                    _currentCheckPointTrigger.Current.Reset();
                    _currentTriggerIndex++;
                    // After the last checkpoint a new enumerator and an index of 1 restart the
                    // same grip pattern for the next lap.
                    if (!_currentCheckPointTrigger.MoveNext())
                    {
                        _currentCheckPointTrigger = _checkPointTriggerOrdered.GetEnumerator();
                        _currentCheckPointTrigger.MoveNext();
                        _currentTriggerIndex = 1;
                    }
                }
            }
            else
            {
                if (_raceManager != null && _raceManager.RaceStarted && !_raceManager.RaceFinished)
                {
                    // The score grows only while the player is less than 10 units from the AI car
                    // that GetFirstAICarController returns.
                    if (_raceManager.GetFirstAICarController().GameObject.WorldPosition.Distance(GameObject.WorldPosition) < 10f)
                    {
                        // Dividing by the lap count spreads the score over the race: with 3 laps,
                        // a move of 0.3 adds 0.1.
                        PercentOfTheSplineMadeInTheRectangle += lastMoveToDo / _raceManager.RacingModeRules.nbLap;
                    }
                }
            }
        }
        private void triggerCheckPoint(RacingTrigger racingTrigger)
        {
            if (!IsPlayer)
            {
                // An even index cuts grip and an odd index raises it by 15% per step: index 1
                // gives 1.15×, 2 gives 0.7×, 3 gives 1.45× and 4 gives 0.4× InitialGrip.
                _GPGrip = (_currentTriggerIndex / 2f) % 1 == 0 ? InitialGrip * (1 - (_currentTriggerIndex * 0.15f)): InitialGrip * (1 + (_currentTriggerIndex * 0.15f));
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
            // The player wins only with a score strictly above minScoreToReach.
            var haveWin = PercentOfTheSplineMadeInTheRectangle > _raceManager.RacingModeRules.minScoreToReach;
            RacingProgression prog = World.GetRacingProgression();
            if (prog != null && prog.__CurrentRacingConfig != null)
            {
                // The zone score is passed on as the race result in place of a time.
                prog.RaceResult(PercentOfTheSplineMadeInTheRectangle , _totalTimeInMilliseconds + TimeInMilliseconds, _currentPos, _cheatTrophy, null);
                _skillComponent = World.GetSkillComponent();
                if (_skillComponent != null)
                {
                    _skillComponent.AddRaceInfo(
                        new SkillComponent.RaceInfos(prog.__CurrentRacingConfig.raceTime,
                        _raceManager.BestTimePossible,
                        CarInfo,
                        _raceManager.currentConfig.chapterId,
                        _raceManager.currentConfig.raceId,
                        prog.__CurrentRacingConfig.racingMode),
                        _usedAutoPilot,
                        CurrentTotalProgress > 0f ? TotalProgressWithAutoPilotActived / CurrentTotalProgress : 0f);
                }
            }
            // The score is also the only entry in the results list.
            OnRaceCompleted?.Invoke(this, new PathCompletedEventArgs(TimeInMilliseconds, PercentOfTheSplineMadeInTheRectangle, 0f, CurrentLap, 0, new List<float>() { PercentOfTheSplineMadeInTheRectangle }, haveWin, _raceManager.RacingModeRules));
        }
        public override void SetWheels(GameObject car)
        {
            // AI cars skip the base wheel setup.
            if (IsPlayer)
                base.SetWheels(car);
        }

        public override void OnConstantUpdate()
        {
            // AI cars skip the base constant update.
            if (IsPlayer)
                base.OnConstantUpdate();
        }
    }
}
