using System;
using Ixtarex.Engine;

namespace BezierSolution
{
    /// <summary>
    /// Moves its object along the spline of a SplineCreatorComponent at Speed world units a second,
    /// while not Stopped, and turns it along the curve.
    /// </summary>
    [Component("Bezier/", false)]
    public class BezierWalkerWithSpeed : Ixtarex.Engine.Component
    {
        public enum TravelMode { Once, Loop, PingPong }

        public TravelMode travelMode = TravelMode.Loop;

        public float Speed { get; set; } = 5f;

        /// <summary>
        /// Normalized position on the spline.
        /// </summary>
        public float Progress { get; set; }

        public bool isGoingForward = true;

        public bool Stopped { get; set; }

        /// <summary>
        /// Sideways offset from the curve, to the right of the way the walker goes.
        /// </summary>
        public float DistanceFromRoadCenter { get; set; }

        /// <summary>
        /// Share of the way to the curve's direction the object turns each update; below 0 it
        /// turns at once.
        /// </summary>
        public float rotationLerpModifier = -1f;

        /// <summary>
        /// How far the object's heading may lag behind the curve (a drift look), as a share of the
        /// spline looked ahead for the heading.
        /// </summary>
        public float forceDrifting;

        /// <summary>
        /// Raised when a Once travel reaches the end of the spline.
        /// </summary>
        public Action onPathCompleted;

        /// <summary>
        /// Raised on the first update after the walker was stopped while moving.
        /// </summary>
        public Action onMoveCompleted;

        public SplineCreatorComponent SplineCreatorComponent { get; private set; }

        private BezierSpline Spline => SplineCreatorComponent?.Spline;

        private bool _moving;

        public void Init(SplineCreatorComponent splineCreatorComponent)
        {
            SplineCreatorComponent = splineCreatorComponent;
        }

        public override void OnUpdate()
        {
            if (Spline == null)
                return;
            if (Stopped)
            {
                if (_moving)
                {
                    _moving = false;
                    onMoveCompleted?.Invoke();
                }
                return;
            }
            _moving = true;
            Move(World.DeltaTime.Seconds);
        }

        /// <summary>
        /// One step of deltaSeconds along the spline.
        /// </summary>
        public void Move(float deltaSeconds)
        {
            float progress = Progress;
            Spline.MoveAlongSpline(ref progress, (isGoingForward ? 1f : -1f) * Speed * deltaSeconds);
            bool completed = false;
            switch (travelMode)
            {
                case TravelMode.Once:
                    if (progress >= 1f || progress <= 0f)
                    {
                        progress = progress >= 1f ? 1f : 0f;
                        completed = true;
                    }
                    break;
                case TravelMode.Loop:
                    progress %= 1f;
                    if (progress < 0f)
                        progress += 1f;
                    break;
                case TravelMode.PingPong:
                    if (progress >= 1f || progress <= 0f)
                    {
                        progress = progress >= 1f ? 2f - progress : -progress;
                        isGoingForward = !isGoingForward;
                    }
                    break;
            }
            Progress = progress;
            GameObject.WorldPosition = PositionAt(progress);
            UpdateRotationWithSpline();
            if (completed)
            {
                Stopped = true;
                _moving = false;
                onPathCompleted?.Invoke();
            }
        }

        private Vector3 PositionAt(float progress)
        {
            Vector3 point = Spline.GetPoint(progress);
            if (DistanceFromRoadCenter == 0f)
                return point;
            Vector3 right = Direction(progress).Cross(Vector3.Up).GetNormalized();
            return point + right * DistanceFromRoadCenter;
        }

        private Vector3 Direction(float progress)
        {
            Vector3 tangent = Spline.GetTangent(progress).GetNormalized();
            return isGoingForward ? tangent : -tangent;
        }

        /// <summary>
        /// Turns the object toward the curve's direction at its progress (looking forceDrifting
        /// behind it), at once or by rotationLerpModifier.
        /// </summary>
        public void UpdateRotationWithSpline()
        {
            if (Spline == null)
                return;
            Vector3 direction = Direction(Progress - (isGoingForward ? forceDrifting : -forceDrifting));
            if (direction.IsZero)
                return;
            Quaternion target = Quaternion.LookRotation(direction, Vector3.Up);
            GameObject.WorldRotation = rotationLerpModifier < 0f
                ? target
                : Quaternion.Slerp(GameObject.WorldRotation, target, Math.Min(1f, rotationLerpModifier));
        }
    }
}
