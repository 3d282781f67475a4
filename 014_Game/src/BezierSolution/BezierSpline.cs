using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace BezierSolution
{
    /// <summary>
    /// A chain of cubic Bezier segments through the BezierPoints standing on this object's
    /// children, in child order. Positions along it are normalized: 0 is the first point, 1 the
    /// last (or the first again on a loop), and every segment takes an equal share.
    /// </summary>
    [Component("Bezier/", false)]
    public class BezierSpline : Ixtarex.Engine.Component
    {
        private readonly List<BezierPoint> _endPoints = new List<BezierPoint>();
        private Vector3[] _positions = new Vector3[0];
        private Vector3[] _preceding = new Vector3[0];
        private Vector3[] _following = new Vector3[0];
        private bool _loop;
        private float _length = -1f;

        public bool Loop
        {
            get => _loop;
            set
            {
                if (_loop == value)
                    return;
                _loop = value;
                ConstructControlPoints();
            }
        }

        public IReadOnlyList<BezierPoint> EndPoints => _endPoints;

        public int Count => _endPoints.Count;

        /// <summary>
        /// The length of the curve, measured once per build.
        /// </summary>
        public float Length
        {
            get
            {
                EnsureBuilt();
                if (_length < 0f)
                    _length = GetLengthApproximately(0f, 1f, 50 * Math.Max(1, SegmentCount));
                return _length;
            }
        }

        private int SegmentCount => _positions.Length < 2 ? 0 : (_loop ? _positions.Length : _positions.Length - 1);

        /// <summary>
        /// Takes the points of the children again, in child order.
        /// </summary>
        public void Refresh()
        {
            _endPoints.Clear();
            foreach (var child in GameObject.Children)
            {
                var point = child.GetComponent<BezierPoint>();
                if (point != null && !child.Destroyed)
                    _endPoints.Add(point);
            }
            ReadPositions();
        }

        /// <summary>
        /// Sets every point's control points so that the curve passes smoothly through the points:
        /// each point's tangent follows the line between its neighbours (one-sided at the ends of
        /// an open spline), and its control points stand a third of the way along it.
        /// </summary>
        public void AutoConstructSpline2()
        {
            ReadPositions();
            ConstructControlPoints();
        }

        private void ReadPositions()
        {
            _positions = _endPoints.Select(p => p.Position).ToArray();
            _preceding = (Vector3[])_positions.Clone();
            _following = (Vector3[])_positions.Clone();
            _length = -1f;
        }

        private void ConstructControlPoints()
        {
            int n = _positions.Length;
            _length = -1f;
            if (n < 2)
                return;
            for (int i = 0; i < n; i++)
            {
                Vector3 previous, next;
                if (_loop)
                {
                    previous = _positions[(i - 1 + n) % n];
                    next = _positions[(i + 1) % n];
                }
                else
                {
                    previous = i > 0 ? _positions[i - 1] : _positions[i];
                    next = i < n - 1 ? _positions[i + 1] : _positions[i];
                }
                Vector3 tangent = (next - previous) * (i > 0 && i < n - 1 || _loop ? 0.5f : 1f);
                _preceding[i] = _positions[i] - tangent / 3f;
                _following[i] = _positions[i] + tangent / 3f;
                if (i < _endPoints.Count)
                    _endPoints[i].SetControlPoints(_preceding[i], _following[i]);
            }
        }

        /// <summary>
        /// A point that moved since the build (Revalidate) brings the curve up to date.
        /// </summary>
        private void EnsureBuilt()
        {
            if (_endPoints.Any(p => p.IsDirty && !p.Destroyed))
            {
                ReadPositions();
                ConstructControlPoints();
            }
        }

        /// <summary>
        /// Brings t into the spline: wrapped on a loop, held to 0..1 otherwise; gives the segment and
        /// the position inside it.
        /// </summary>
        private int Locate(float normalizedT, out float localT)
        {
            int segments = SegmentCount;
            if (_loop)
            {
                normalizedT %= 1f;
                if (normalizedT < 0f)
                    normalizedT += 1f;
            }
            else
            {
                normalizedT = normalizedT < 0f ? 0f : (normalizedT > 1f ? 1f : normalizedT);
            }
            float t = normalizedT * segments;
            int index = Math.Min((int)t, segments - 1);
            localT = t - index;
            return index;
        }

        public Vector3 GetPoint(float normalizedT)
        {
            EnsureBuilt();
            if (_positions.Length == 0)
                return GameObject.WorldPosition;
            if (_positions.Length == 1)
                return _positions[0];
            int i = Locate(normalizedT, out float t);
            int j = (i + 1) % _positions.Length;
            float u = 1f - t;
            return _positions[i] * (u * u * u) + _following[i] * (3f * u * u * t) + _preceding[j] * (3f * u * t * t) + _positions[j] * (t * t * t);
        }

        /// <summary>
        /// The derivative of GetPoint by the normalized position: it points along the spline and its
        /// length is the speed at which that position covers the curve.
        /// </summary>
        public Vector3 GetTangent(float normalizedT)
        {
            EnsureBuilt();
            if (_positions.Length < 2)
                return Vector3.Zero;
            int i = Locate(normalizedT, out float t);
            int j = (i + 1) % _positions.Length;
            float u = 1f - t;
            Vector3 d = (_following[i] - _positions[i]) * (3f * u * u) + (_preceding[j] - _following[i]) * (6f * u * t) + (_positions[j] - _preceding[j]) * (3f * t * t);
            return d * SegmentCount;
        }

        public float GetLengthApproximately(float startNormalizedT, float endNormalizedT, float accuracy = 50f)
        {
            if (endNormalizedT < startNormalizedT)
            {
                float swap = startNormalizedT;
                startNormalizedT = endNormalizedT;
                endNormalizedT = swap;
            }
            int steps = Math.Max(1, (int)Math.Ceiling(accuracy * (endNormalizedT - startNormalizedT)));
            float length = 0f;
            Vector3 last = GetPoint(startNormalizedT);
            for (int s = 1; s <= steps; s++)
            {
                Vector3 p = GetPoint(startNormalizedT + (endNormalizedT - startNormalizedT) * s / steps);
                length += (p - last).Length;
                last = p;
            }
            return length;
        }

        public Vector3 FindNearestPointTo(Vector3 worldPos, out float normalizedT, float accuracy = 100f)
        {
            return FindNearestPointTo(worldPos, out normalizedT, 0f, 1f, accuracy);
        }

        /// <summary>
        /// The point of the curve between two normalized positions that is nearest to worldPos:
        /// accuracy samples per segment, then a finer search around the best one.
        /// </summary>
        public Vector3 FindNearestPointTo(Vector3 worldPos, out float normalizedT, float minNormalizedT, float maxNormalizedT, float accuracy = 100f)
        {
            EnsureBuilt();
            if (!_loop)
            {
                minNormalizedT = Math.Max(0f, minNormalizedT);
                maxNormalizedT = Math.Min(1f, maxNormalizedT);
            }
            int steps = Math.Max(1, (int)Math.Ceiling(accuracy * Math.Max(1, SegmentCount) * (maxNormalizedT - minNormalizedT)));
            float step = (maxNormalizedT - minNormalizedT) / steps;
            float bestT = minNormalizedT;
            float bestDist = float.MaxValue;
            for (int s = 0; s <= steps; s++)
            {
                float t = minNormalizedT + step * s;
                float d = (GetPoint(t) - worldPos).LengthSq;
                if (d < bestDist)
                {
                    bestDist = d;
                    bestT = t;
                }
            }
            // Halves the window around the best sample a few times.
            for (int refine = 0; refine < 10; refine++)
            {
                step *= 0.5f;
                foreach (float t in new[] { bestT - step, bestT + step })
                {
                    if (t < minNormalizedT || t > maxNormalizedT)
                        continue;
                    float d = (GetPoint(t) - worldPos).LengthSq;
                    if (d < bestDist)
                    {
                        bestDist = d;
                        bestT = t;
                    }
                }
            }
            if (_loop)
            {
                bestT %= 1f;
                if (bestT < 0f)
                    bestT += 1f;
            }
            normalizedT = bestT;
            return GetPoint(bestT);
        }

        /// <summary>
        /// Moves the normalized position by deltaMovement along the curve (in world units, backward
        /// when negative), in accuracy steps, and gives the point it reaches.
        /// </summary>
        public Vector3 MoveAlongSpline(ref float normalizedT, float deltaMovement, int accuracy = 3)
        {
            accuracy = Math.Max(1, accuracy);
            for (int i = 0; i < accuracy; i++)
            {
                float speed = GetTangent(normalizedT).Length;
                if (speed <= 0f)
                    break;
                normalizedT += deltaMovement / accuracy / speed;
            }
            return GetPoint(normalizedT);
        }

        /// <summary>
        /// Gives each turn the normalized positions of the curve nearest to its begin and end points.
        /// </summary>
        public void ExtractPRogressFromTurnPos(ref List<SplineCreatorComponent.Turn> turns)
        {
            if (turns == null)
                return;
            foreach (var turn in turns)
            {
                FindNearestPointTo(turn.BeginPoint, out float begin);
                FindNearestPointTo(turn.EndPoint, out float end);
                turn.BeginProg = begin;
                turn.EndProg = end;
            }
        }

        /// <summary>
        /// Draws the curve as red lines on a child object named "debugTrajectory" (replacing an
        /// earlier one).
        /// </summary>
        public void ShowDebugSplineTrajectory()
        {
            GameObject.GetChildByName("debugTrajectory", false)?.Destroy();
            var go = GameObject.AddGameObject(null, "debugTrajectory");
            go.CanSave = false;
            var mesh = go.AddComponent<MeshComponent>();
            int samples = Math.Max(2, 20 * Math.Max(1, SegmentCount));
            var points = new List<Vector3>();
            for (int s = 0; s <= samples; s++)
                points.Add(GetPoint((float)s / samples));
            GeometryFactory.CreateLines(mesh, points.ToArray(), Color32.Red);
        }
    }
}
