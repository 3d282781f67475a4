using Ixtarex.Engine;

namespace BezierSolution
{
    /// <summary>
    /// One end point of a BezierSpline: the object it stands on gives its position, and the two
    /// control points shape the curve before and after it (the spline sets them when it builds).
    /// </summary>
    [Component("Bezier/", false)]
    public class BezierPoint : Ixtarex.Engine.Component
    {
        /// <summary>
        /// The point in world space.
        /// </summary>
        public Vector3 Position
        {
            get => GameObject.WorldPosition;
            set => GameObject.WorldPosition = value;
        }

        public Vector3 PrecedingControlPointPosition { get; set; }

        public Vector3 FollowingControlPointPosition { get; set; }

        /// <summary>
        /// Set when the point moved; the spline it belongs to rebuilds its curve on the next query.
        /// </summary>
        public bool IsDirty { get; private set; } = true;

        /// <summary>
        /// Marks the point as moved, so that its spline takes the new position.
        /// </summary>
        public void Revalidate()
        {
            IsDirty = true;
        }

        internal void SetControlPoints(Vector3 preceding, Vector3 following)
        {
            PrecedingControlPointPosition = preceding;
            FollowingControlPointPosition = following;
            IsDirty = false;
        }
    }
}
