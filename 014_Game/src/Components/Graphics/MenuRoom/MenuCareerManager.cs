/*
 * Drives the career-menu map, where a player car and a companion "line" walker travel one spline
 * and stop at indexed race positions held in RacePositions. AddCar and AddLine set up the walkers.
 * LetCarGoToPosition, LetLineGoToPosition and LetCarToGoNextPosition set a target index and
 * release a walker. Each frame, OnUpdate eases the car's speed down as it nears its target, stops
 * it on arrival and raises OnCarReachNewPoint. The same pass stops the line and refreshes the
 * PathIndicator from the line's progress. When the line finishes a move, OnLineMoveCompleted can
 * send the car to the line's last stop, so the car trails the line.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Game.Components.DebugUtilities;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils.Extensions;
using BezierSolution;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using Vector2 = Ixtarex.Engine.Vector2;

namespace Game.Components.Graphics.MenuRoom
{
    [KeepInHeadlessMode(false)]
    public class MenuCareerManager : Component
    {
        #region vars
        /// <summary>
        /// Looked up in OnPostStart; while it is null, OnUpdate skips all movement and indicator
        /// work.
        /// </summary>
        [FastAccess]
        MenuCareerLoader _menuCareerLoader = null;
        /// <summary>
        /// Non-player walkers are only registered and removed here; OnUpdate never drives them.
        /// </summary>
        [FastAccess]
        List<BezierWalkerWithSpeed> _cars = new List<BezierWalkerWithSpeed>();

        [FastAccess]
        BezierWalkerWithSpeed _playerCar;
        [FastAccess]
        BezierWalkerWithSpeed _playerLine;

        /// <summary>
        /// Index into RacePositions the car is heading for; -1 means no target, and 999 passes
        /// every bound check but then stops the car only at Progress &gt;= 1.
        /// </summary>
        [FastAccess]
        int _nextPointToStop = 0;
        /// <summary>
        /// Index where the car last stopped, -1 if none; when it equals _nextPointToStop, OnUpdate
        /// treats the car as arrived.
        /// </summary>
        [FastAccess]
        int _lastPointStopped = 0;
        [FastAccess]
        int _nextLinePointToStop = 0;
        /// <summary>
        /// Starts at -1 so the line has no stop recorded until AddLine sets one.
        /// </summary>
        [FastAccess]
        int _lastLinePointStopped = -1;
        [FastAccess]
        public PathIndicator PathIndicator;
        [FastAccess]
        float _lastProgressUpdated = -1f;
        /// <summary>
        /// Seeded with -1 so it differs from any real progress and the indicator refreshes at least
        /// once even while the line is stopped.
        /// </summary>
        [FastAccess]
        float _lastLineProgressUpdated = -1f;

        /// <summary>
        /// Returns the last stop reached, not the pending target.
        /// </summary>
        public int CurrentPointToStop { get => _lastPointStopped; set => _lastPointStopped = value; }
        public int NextPointToStop { get => _nextPointToStop; set => _nextPointToStop = value; }

        public List<RacePosition> RacePositions { get; set; } = new List<RacePosition>();

        /// <summary>
        /// Receives the index just reached, after _lastPointStopped has already been set to it.
        /// </summary>
        public Action<int> OnCarReachNewPoint;

        /// <summary>
        /// Cruise speed the car eases toward; every AddCar call overwrites it, player or not.
        /// </summary>
        [FastAccess]
        float _initialCarSpeed = 0;
        [FastAccess]
        float _currentSpeed = 0;
        /// <summary>
        /// Spline progress at which braking starts for the current leg; 0 means not yet computed,
        /// and it is reset to 0 on each arrival.
        /// </summary>
        [FastAccess]
        float _progToDecelerate = 0;

        #endregion

        /// <summary>
        /// Reuses an existing walker component or adds one, then parks it with speed 0 and Stopped
        /// set, leaving OnUpdate to set the speed. Only the player car is tracked for movement and
        /// gets the path-completed handler.
        /// </summary>
        public void AddCar(bool goingForward, GameObject Go, SplineCreatorComponent splineCreatorComponent, float speed, float progress = 0, int initialPointPosition = -1, bool isPlayer = false)
        {
            BezierWalkerWithSpeed car = Go.GetComponent<BezierWalkerWithSpeed>() ?? Go.AddComponent<BezierWalkerWithSpeed>();

            car.Speed = 0;
            _initialCarSpeed = speed;

            // With initialPointPosition 2 and positions present, the car starts at
            // RacePositions[2].PosOnSpline; otherwise the given progress is used.
            car.Progress = initialPointPosition != -1 && RacePositions.Any() ? RacePositions.ElementAt(initialPointPosition).PosOnSpline : progress;

            car.GameObject.WorldPosition = splineCreatorComponent.Spline.GetPoint(car.Progress);

            car.Init(splineCreatorComponent);
            car.forceDrifting = 0.002f;
            car.travelMode = BezierWalkerWithSpeed.TravelMode.Once;
            car.DistanceFromRoadCenter = 0;

            car.isGoingForward = goingForward;
            car.Stopped = true;
            car.GameObject.Enabled = true;
            if (isPlayer)
            {
                _playerCar = car;
                _playerCar.onPathCompleted += OnPlayerCarPathCompleted;
                car.rotationLerpModifier = 0.4f;

                // Both indices are set equal, so the car counts as already arrived at its start
                // point.
                _lastPointStopped = _nextPointToStop = initialPointPosition != -1 ? initialPointPosition : -1;
            }
            else
            {
                car.rotationLerpModifier = -1f;
                _cars.Add(car);
            }

            car.UpdateRotationWithSpline();
            car.Enabled = true;

            _lastProgressUpdated = -1;
        }

        /// <summary>
        /// Unlike AddCar, this always adds a new walker and gives it a fixed speed that OnUpdate
        /// never eases. If initialPointPosition is -1, both line indices are -1 and the line stays
        /// put until LetLineGoToPosition sets a target.
        /// </summary>
        public void AddLine(bool goingForward, GameObject Go, SplineCreatorComponent splineCreatorComponent,  float speed, float progress = 0, int initialPointPosition = -1)
        {
            BezierWalkerWithSpeed line = Go.AddComponent<BezierWalkerWithSpeed>();

            line.Speed = speed;

            line.Progress = initialPointPosition != -1 && RacePositions.Any() ? RacePositions.ElementAt(initialPointPosition).PosOnSpline : progress;

            line.GameObject.WorldPosition = splineCreatorComponent.Spline.GetPoint(line.Progress);

            line.Init(splineCreatorComponent);
            line.forceDrifting = 0.002f;
            line.travelMode = BezierWalkerWithSpeed.TravelMode.Once;
            line.DistanceFromRoadCenter = 0;

            line.isGoingForward = goingForward;
            line.Stopped = true;
            line.GameObject.Enabled = true;

            _playerLine = line;
            _playerLine.onMoveCompleted += OnLineMoveCompleted;
            line.rotationLerpModifier = 0.4f;

            // Equal indices mean the line counts as arrived at its start point.
            _lastLinePointStopped = _nextLinePointToStop = initialPointPosition;

            _lastLineProgressUpdated = -1;
        }

        /// <summary>
        /// Removing the player car also detaches and disables the line, since the two are handled
        /// as a pair.
        /// </summary>
        public void RemoveCar(BezierWalkerWithSpeed car)
        {
            if (car == null)
                return;

            if (car == _playerCar)
            {
                _playerCar.onPathCompleted -= OnPlayerCarPathCompleted;
                _playerCar.Stopped = true;
                _playerCar.Enabled = false;
                _playerCar = null;

                _playerLine.onMoveCompleted -= OnLineMoveCompleted;
                _playerLine.Stopped = true;
                _playerLine.Enabled = false;
                _playerLine = null;
            }
            else
            {
                car.Stopped = true;
                car.Enabled = false;
                _cars.Remove(car);
            }
        }

        public void OnPlayerCarPathCompleted()
        {
        }

        /// <summary>
        /// Runs after the line finishes a move. It refreshes the pulse, then sends the car to the
        /// line's last stop unless the race in red status is the one right after the car's last
        /// stop.
        /// </summary>
        public void OnLineMoveCompleted()
        {
            _menuCareerLoader?.UpdatePulse();
        
            if(_menuCareerLoader.RaceInRedStatus != _lastPointStopped + 1)
            {
                LetCarGoToPosition(_lastLinePointStopped);
            }
        }

        public override void OnUpdate()
        {
            bool dispatchOnPointReachedEvent = false;

            if (_menuCareerLoader != null
                && !_menuCareerLoader.IsInLoading
                && _playerCar != null
                && _playerCar.isGoingForward
                && !_playerCar.SplineCreatorComponent.Destroyed
                && _playerCar.SplineCreatorComponent.SplineIsBuilt)
            {
                if (!_playerCar.Stopped)
                {
                    // Moves only toward a valid target that differs from the last stop; 999 passes
                    // the bound check in place of a real index.
                    if (_nextPointToStop != -1 && _nextPointToStop != _lastPointStopped && (_nextPointToStop < RacePositions.Count() || _nextPointToStop == 999))
                    {
                        // Braking needs a real target and a known previous stop; a 999 target, or
                        // a car with no stop yet, just accelerates toward cruise speed.
                        if (_nextPointToStop != 999 && _lastPointStopped != -1)
                        {
                            float nextPointProgress = RacePositions.ElementAt(_nextPointToStop).PosOnSpline;
                            if (_progToDecelerate == 0)
                            {
                                float previousPointProgress = RacePositions.ElementAt(_lastPointStopped).PosOnSpline;
                                float diffBetweenTwoPoints = nextPointProgress - previousPointProgress;
                                // The braking window is half the gap for gaps up to 0.05, else
                                // 0.05: previous 0.30 and next 0.32 give a start at 0.31, while
                                // previous 0.20 and next 0.50 give 0.45.
                                _progToDecelerate = nextPointProgress - (diffBetweenTwoPoints <= 0.05f ? diffBetweenTwoPoints / 2.0f : 0.05f);
                            }

                            if (_playerCar.Progress >= _progToDecelerate)
                            {
                                // t runs from 0 at the braking point to 1 at the target. With
                                // cruise 10 at t 0.5, the goal is 5, and a 1% lerp from 10 gives
                                // 9.95, so speed lags the goal and falls off smoothly.
                                float t = (_playerCar.Progress - _progToDecelerate) / (nextPointProgress - _progToDecelerate);
                                _currentSpeed = GameMath.Lerp(_currentSpeed, _initialCarSpeed * (1.0f - t), 0.01f);
                            }
                            else
                            {
                                _currentSpeed = GameMath.Lerp(_currentSpeed, _initialCarSpeed, 0.01f);
                            }
                        }
                        else
                        {
                            _currentSpeed = GameMath.Lerp(_currentSpeed, _initialCarSpeed, 0.01f);
                        }

                        _playerCar.Speed = _currentSpeed;

                        // Arrival is either the end of the spline or reaching the target's
                        // PosOnSpline. Resetting speed and the braking point makes the next leg
                        // start from rest and recompute its window.
                        if (_playerCar.Progress >= 1 || (_nextPointToStop < RacePositions.Count() && _playerCar.Progress >= RacePositions.ElementAt(_nextPointToStop).PosOnSpline))
                        {
                            dispatchOnPointReachedEvent = true;
                            _playerCar.Stopped = true;
                            _lastPointStopped = _nextPointToStop;
                            _progToDecelerate = _currentSpeed = 0;
                        }
                    }
                    else if (_nextPointToStop == _lastPointStopped)
                    {
                        _lastProgressUpdated = _playerCar.Progress;
                        _playerCar.Stopped = true;
                        _progToDecelerate = _currentSpeed = 0;
                    }
                }

                if (!_playerCar.Stopped && _lastProgressUpdated != _playerCar.Progress && PathIndicator != null && !PathIndicator.Destroyed)
                {
                    _lastProgressUpdated = _playerCar.Progress;
                    var carCurrentPoint = _playerCar.SplineCreatorComponent.Spline.GetLengthApproximately(0, _lastProgressUpdated, 300);
                }

                if (_playerLine != null
                    && _playerLine.isGoingForward
                    && !_playerLine.SplineCreatorComponent.Destroyed
                    && _playerLine.SplineCreatorComponent.SplineIsBuilt)
                {
                    if (!_playerLine.Stopped)
                    {
                        // Same stop rules as the car, without speed easing, because the line moves
                        // at the fixed speed set in AddLine.
                        if (_nextLinePointToStop != -1 && _nextLinePointToStop != _lastLinePointStopped && (_nextLinePointToStop < RacePositions.Count() || _nextLinePointToStop == 999))
                        {
                            if (_playerLine.Progress >= 1 || (_nextLinePointToStop < RacePositions.Count() && _playerLine.Progress >= RacePositions.ElementAt(_nextLinePointToStop).PosOnSpline))
                            {
                                _playerLine.Stopped = true;
                                _lastLinePointStopped = _nextLinePointToStop;
                            }
                        }
                        else if (_nextLinePointToStop == _lastLinePointStopped)
                        {
                            _lastLineProgressUpdated = _playerLine.Progress;
                            _playerLine.Stopped = true;
                        }
                    }

                    // Refreshes while the line moves, and once more after it stops if its progress
                    // changed since the last refresh.
                    if ((!_playerLine.Stopped || (_lastLineProgressUpdated != _playerLine.Progress))
                        && PathIndicator != null && !PathIndicator.Destroyed)
                    {
                        _lastLineProgressUpdated = _playerLine.Progress;
                        int currentShapeId = PathIndicator.GetShapeId(_lastLineProgressUpdated);
                        int gaugeValue;
                        // If the race after the car's last stop is in red status, and the car has
                        // no stop yet or that stop's race has bronze, the gauge holds at the last
                        // stop. The visible range then extends to the next race position;
                        // otherwise both follow the line's progress.
                        if (((_lastPointStopped > -1 && _menuCareerLoader.RaceStates[_lastPointStopped].RaceProg.HasBronze) || _lastPointStopped == -1)
                            && _menuCareerLoader.RaceInRedStatus == _lastPointStopped + 1)
                        {
                            gaugeValue = PathIndicator.GetShapeId(_lastPointStopped == -1 ? 0f : RacePositions.ElementAt(_lastPointStopped).PosOnSpline);
                            currentShapeId = PathIndicator.GetShapeId(RacePositions.ElementAt(_lastPointStopped + 1).PosOnSpline);
                        }
                        else
                        {
                            gaugeValue = currentShapeId;
                        }
                        // Max keeps the visible upper bound from going below shape 0.
                        PathIndicator?.UpdateVisiblity3(0, GameMath.Max(0, currentShapeId), gaugeValue);
                    }
                }
            }

            // Dispatch spline point reached event.
            if (dispatchOnPointReachedEvent)
            {
                // Raised after all state updates, so listeners see _lastPointStopped already equal
                // to the reached index.
                OnCarReachNewPoint?.Invoke(_nextPointToStop);
            }
        }

        /// <summary>
        /// Snaps the player car to its last stop's spline position and reorients it without moving
        /// it.
        /// </summary>
        [Verb]
        public void UpdateCarPositionOnSpline()
        {
            if (_playerCar != null && _lastPointStopped < RacePositions.Count())
            {
                _playerCar.Progress = RacePositions.ElementAt(_lastPointStopped).PosOnSpline;
                _playerCar.UpdateRotationWithSpline();
            }
        }

        /// <summary>
        /// Out-of-range indices other than 999 are ignored. A valid target unstops the car, and
        /// OnUpdate takes over.
        /// </summary>
        public void LetCarGoToPosition(int position)
        {
            if (_playerCar != null && (position < RacePositions.Count() || position == 999))
            {
                _nextPointToStop = position;
                _playerCar.Stopped = false;
            }
        }

        /// <summary>
        /// Hides the pulse for the trip; OnLineMoveCompleted shows it again when the move ends.
        /// </summary>
        public void LetLineGoToPosition(int position)
        {
            if (_playerLine != null && (position < RacePositions.Count() || position == 999))
            {
                _menuCareerLoader?.HidePulse();
                _nextLinePointToStop = position;
                _playerLine.Stopped = false;
            }
        }

        /// <summary>
        /// Advances the car one stop from where it last halted; at the last position it does
        /// nothing.
        /// </summary>
        [Verb]
        public void LetCarToGoNextPosition()
        {
            if (_playerCar != null && _lastPointStopped + 1 < RacePositions.Count())
            {
                _nextPointToStop = _lastPointStopped + 1;
                _playerCar.Stopped = false;
            }
        }

        /// <summary>
        /// Unsubscribes the handlers so surviving walkers no longer call into this component, then
        /// drops the references and lists.
        /// </summary>
        protected override void OnDestroy()
        {
            if(_playerCar != null)
            {
                _playerCar.onPathCompleted -= OnPlayerCarPathCompleted;
                _playerCar = null;
            }
            if (_playerLine != null)
            {
                _playerLine.onMoveCompleted -= OnLineMoveCompleted;
                _playerLine = null;
            }
            PathIndicator = null;
            _cars.Clear();
            _cars = null;
            RacePositions?.Clear();
            RacePositions = null;
        }

        /// <summary>
        /// The loader is searched for from this object's grandparent.
        /// </summary>
        public override void OnPostStart()
        {
            _menuCareerLoader = base.GameObject.Parent.Parent.FindComponent<MenuCareerLoader>(GameExt.FindDirection.Leaf);
        }

        /// <summary>
        /// A stop on the spline; PosOnSpline is compared directly with walker Progress, whose end
        /// is 1.
        /// </summary>
        public class RacePosition
        {
            public float RangeSplineDeviationBetweenInAndOut { get; set; } = 0.6f;
            public float inPosN { get; set; } = 0;
            public float outPosN { get; set; } = 0;

            public RacePosition(){}

            public RacePosition(float posOnSpline, Vector2 offsetForButton, Vector3 offsetForParkingPlace)
            {
                PosOnSpline = posOnSpline;
                OffsetForButton = offsetForButton;
                OffsetForParkingPlace = offsetForParkingPlace;
            }

            public float PosOnSpline { get; set; }
            public Vector2 OffsetForButton { get; set; }
            public Vector3 OffsetForParkingPlace { get; set; }
            [TemplateIgnore(true)]
            public Vector3 LastPosOnSpline { get; set; }

            /// <summary>
            /// Finds or creates a single root object by name and reuses it on later calls, drawing
            /// a red cross at the last spline position plus the parking offset.
            /// </summary>
            [Verb]
            public void ShowDebugPositionForParkingPlace()
            {
                var tempGoDbg = GameApplication.Instance.World.Root.FindObject("tempsDbgGo");

                if (tempGoDbg == null)
                {
                    tempGoDbg = GameApplication.Instance.World.Root.AddGameObject(null, "tempsDbgGo");
                }

                GameObject Go = tempGoDbg;
                DebugComponent.DrawCross(Go, LastPosOnSpline + OffsetForParkingPlace, Color32.Red);
            }

            [TemplateIgnore(true)]
            public BezierSpline Spline { get; set; }
        }
    }
}
