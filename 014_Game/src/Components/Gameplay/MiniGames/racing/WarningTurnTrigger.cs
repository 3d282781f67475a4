/*
 * Fires staged turn warnings on a car as it nears this object's point on a spline. Init stores
 * that point's spline progress and resets the stage. CheckDistance is called repeatedly and acts
 * only while the car's progress is within 0.1 of the stored value. It then walks DistanceList in
 * order and calls TriggerWarningTurn on the car for each threshold the car has come within.
 */
using Game.Data.Tutorial;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using System.Collections.Generic;

namespace Game.Components.Gameplay.MiniGames.racing
{
    internal class WarningTurnTrigger : Component, IFastAccess
    {
        public float Progress { get; set; } = 0.0f;
        private BezierSolution.BezierSpline _spline =  null;
        CarControllerBase _target = null;
        public List<int> DistanceList { get; set; } = new List<int>();
        private int _currentIndexDistance = 0;

        public void Init(BezierSolution.BezierSpline spline, CarControllerBase target)
        {
            _spline = spline;
            _target = target;

            float progress;
            _spline.FindNearestPointTo(base.GameObject.WorldPosition, out progress);
            this.Progress = progress;
            _currentIndexDistance = 0;
        }

        /// <summary>
        /// At most one threshold is tested per call, so a later entry is reached only after the
        /// earlier ones have fired. The method returns true when the last entry fires, and the
        /// index goes back to 0 so the sequence can run again.
        /// </summary>
        public bool CheckDistance()
        {
            if (GameMath.Abs(Progress - _target.Progress) < 0.1f)
            {
                if (_currentIndexDistance < DistanceList.Count)
                {
                    if (_target.GameObject.WorldPosition.Distance(base.GameObject.WorldPosition) <= DistanceList[_currentIndexDistance])
                    {
                        _target.TriggerWarningTurn(DistanceList[_currentIndexDistance]);
                        _currentIndexDistance = _currentIndexDistance + 1 > DistanceList.Count ? DistanceList.Count : _currentIndexDistance + 1;

                        if (_currentIndexDistance == DistanceList.Count)
                        {
                            _currentIndexDistance = 0;
                            return true; 
                        }
                    }
                }
            }
            return false;
        }
    }
}
