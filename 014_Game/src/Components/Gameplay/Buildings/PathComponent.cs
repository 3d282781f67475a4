/*
 * Builds and caches the routes that traffic can take through path buildings. Each PathComponent
 * reads the PathSegmentComponent children under its "PathSegments" hook. It copies each valid one
 * into a CachedPathSegment, which holds reservations keyed by clip name, and expands that into
 * ISegment views: plain, reversed, or with fixed initial/final flags. GetSegmentsForArea gathers
 * the active path buildings inside an area and runs a breadth-first search for chains of segments
 * that go from a startable segment to an endable one. It caches the result under a key built from
 * the area and each building's data id, position, rotation and variant. Map lifecycle hooks ask
 * the traffic component to recalculate paths and drop the cache entries of a removed building.
 */
using Game.Components.Map;
using Game.Components.DebugUtilities;
using Game.Components.Gameplay.Buildings.Generic;
using static Game.Data.Building;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;

namespace Game.Components.Gameplay.Buildings
{
	/// <summary>
	/// A route may begin only at a segment flagged initial whose start point has Y zero by IsZero,
	/// and may end only at a segment flagged final whose end point has Y zero.
	/// </summary>
	public static class PathSegmentExt
	{
		public static bool CanStart(this PathComponent.ISegment self)
			=> self.IsInitial && self.StartPoint.Y.IsZero();
		public static bool CanEnd(this PathComponent.ISegment self)
			=> self.IsFinal && self.EndPoint.Y.IsZero();
	}

	[Component("Buildings/", false)]
	[Scriptable]
	public class PathComponent : BuildingComponent, DebugComponent.IDebugHudText
	{
		private const string SEGMENTS_OBJECT_PATH = "PathSegments";

		/// <summary>
		/// Places a segment endpoint on the map grid: the cell it falls in, the neighbouring cell
		/// across the nearest cell edge, and the traffic direction of that crossing.
		/// </summary>
		public class PointInfo
		{
			public readonly TrafficComponent.EDirection dir;
			public readonly MapComponent.Position selfPos;
			public readonly MapComponent.Position neighbourPos;

			/// <summary>
			/// Snaps a 1x1 area at the point to the building's area and compares the point with
			/// that cell's centre; the axis with the larger offset picks the edge, and ties go to
			/// Z. Example: centre (5.5,0,3.5), point (5.0,0,3.4) gives diff (0.5,0,0.1), so X wins,
			/// pt.X &lt; cPos.X, the neighbour is x-1, and dir is NegX for a start point or PosX
			/// for an end point.
			/// </summary>
			public PointInfo(PathComponent refCmp, Vector3 pt, bool isEnd)
			{
				MapComponent.Area refArea = refCmp.Area;
				MapComponent.Area singleArea = new MapComponent.Area(pt, 1, 1, MapComponent.Area.EOrigin.PosXPosZ);
				singleArea.SnapTo(refArea);

				Vector3 cPos = singleArea.GetCenteredPositionVec();
				Vector3 diff = cPos - pt;

				selfPos = singleArea.GetPosition(MapComponent.Area.EOrigin.PosXPosZ);

				if (GameMath.Abs(diff.X) > GameMath.Abs(diff.Z))
				{
					if (pt.X < cPos.X)
					{
						neighbourPos = new MapComponent.Position(selfPos.x - 1, selfPos.y, selfPos.z);
						dir = isEnd ? TrafficComponent.EDirection.PosX : TrafficComponent.EDirection.NegX;
					}
					else
					{
						neighbourPos = new MapComponent.Position(selfPos.x + 1, selfPos.y, selfPos.z);
						dir = isEnd ? TrafficComponent.EDirection.NegX : TrafficComponent.EDirection.PosX;
					}
				}
				else
				{
					if (pt.Z < cPos.Z)
					{
						neighbourPos = new MapComponent.Position(selfPos.x, selfPos.y, selfPos.z - 1);
						dir = isEnd ? TrafficComponent.EDirection.PosZ : TrafficComponent.EDirection.NegZ;
					}
					else
					{
						neighbourPos = new MapComponent.Position(selfPos.x, selfPos.y, selfPos.z + 1);
						dir = isEnd ? TrafficComponent.EDirection.NegZ : TrafficComponent.EDirection.PosZ;
					}
				}
			}

			/// <summary>
			/// One-directional: true when this point's outside cell is the other point's own cell.
			/// </summary>
			public bool Overlaps(PointInfo other)
				=> neighbourPos.Equals(other.selfPos);

			public override string ToString()
				=> $"{selfPos} - {neighbourPos} ({dir})";
		}

		/// <summary>
		/// Snapshot of one PathSegmentComponent: the data list is copied at construction, and the
		/// reservations made through its segments live here.
		/// </summary>
		private class CachedPathSegment
		{
			public PathComponent Owner { get; }
			public Vector3 StartPoint { get; }
			public Vector3 EndPoint { get; }
			public IReadOnlyList<ISegment> Segments => _GetSegments();
			public bool IsValid => Segments.Count > 0;

			/// <summary>
			/// Holds one vehicle per clip name. It is only read or written when _needReservation is
			/// set.
			/// </summary>
			private Dictionary<string, TrafficComponent.Vehicle> _reservations = new Dictionary<string, TrafficComponent.Vehicle>();

			private List<PathSegmentComponent.SegmentData> _data;
			private bool _needReservation;
			private List<ISegment> _segments;
			private bool _entered;

			public CachedPathSegment(PathSegmentComponent cmp)
			{
				_data = new List<PathSegmentComponent.SegmentData>(cmp.Data);
				_needReservation = cmp.NeedReservation;
				Owner = cmp.Owner;
				StartPoint = cmp.StartPoint;
				EndPoint = cmp.EndPoint;
			}

			/// <summary>
			/// An Either flag is expanded into both false and true, so Either/Either yields four
			/// variants and a single Either yields two. Fixed flags keep the segment's own Yes/No
			/// value, and with no Either the segment is returned unwrapped.
			/// </summary>
			private IEnumerable<ISegment> _GetSegmentsFor(ISegment segment, PathSegmentComponent.EBoolean initial, PathSegmentComponent.EBoolean final)
			{
				if (initial == PathSegmentComponent.EBoolean.Either && final == PathSegmentComponent.EBoolean.Either)
				{
					yield return new FlexibleSegment(segment, false, false);
					yield return new FlexibleSegment(segment, false, true);
					yield return new FlexibleSegment(segment, true, false);
					yield return new FlexibleSegment(segment, true, true);
				}
				else if (initial == PathSegmentComponent.EBoolean.Either)
				{
					yield return new FlexibleSegment(segment, false, segment.IsFinal);
					yield return new FlexibleSegment(segment, true, segment.IsFinal);
				}
				else if (final == PathSegmentComponent.EBoolean.Either)
				{
					yield return new FlexibleSegment(segment, segment.IsInitial, false);
					yield return new FlexibleSegment(segment, segment.IsInitial, true);
				}
				else
				{
					yield return segment;
				}
			}

			/// <summary>
			/// Built once on first access and then reused. Invalid data entries are skipped, and
			/// SwapPosition wraps the segment in ReversedSegment before expansion, so every
			/// flexible variant is also reversed.
			/// </summary>
			private List<ISegment> _GetSegments()
			{
				if (_segments == null)
				{
					_segments = new List<ISegment>();
					foreach (PathSegmentComponent.SegmentData segData in _data)
					{
						if (segData.IsValid)
						{
							BaseSegment segment = new BaseSegment(this, segData);
							if (segData.SwapPosition)
							{
								_segments.AddRange(_GetSegmentsFor(new ReversedSegment(segment), segData.IsInitial, segData.IsFinal));
							}
							else
							{
								_segments.AddRange(_GetSegmentsFor(segment, segData.IsInitial, segData.IsFinal));
							}
						}
					}
				}

				return _segments;
			}

			/// <summary>
			/// A null name returns null instead of reaching the dictionary lookup.
			/// </summary>
			private TrafficComponent.Vehicle _GetVehicle(string name)
			{
				if (name != null && _reservations.TryGetValue(name, out TrafficComponent.Vehicle result))
				{
					return result;
				}
				return null;
			}

			public bool IsOccupied()
				=> IsOccupied(string.Empty);
			/// <summary>
			/// When no reservation is needed this is always false; the parameterless overloads use
			/// the empty string as the key.
			/// </summary>
			public bool IsOccupied(string name)
				=> _needReservation ? _GetVehicle(name) != null : false;

			public bool IsOccupied(TrafficComponent.Vehicle v)
				=> IsOccupied(string.Empty, v);
			/// <summary>
			/// Only a different vehicle counts as occupying, so the current holder sees the clip as
			/// free and may reserve it again.
			/// </summary>
			public bool IsOccupied(string name, TrafficComponent.Vehicle v)
			{
				if (_needReservation)
				{
					TrafficComponent.Vehicle holder = _GetVehicle(name);
					return holder != null && holder != v;
				}

				return false;
			}

			public bool Reserve(TrafficComponent.Vehicle v)
				=> Reserve(string.Empty, v);
			/// <summary>
			/// Succeeds without storing anything when reservations are not needed. Otherwise it
			/// fails on a null name or vehicle, or when another vehicle holds the name, and
			/// overwrites when the same vehicle holds it.
			/// </summary>
			public bool Reserve(string name, TrafficComponent.Vehicle v)
			{
				if (!_needReservation)
				{
					return true;
				}
				else if (name != null && v != null && !IsOccupied(name, v))
				{
					_reservations[name] = v;
					return true;
				}

				return false;
			}

			public void Free()
				=> Free(string.Empty);
			/// <summary>
			/// Removes the entry whichever vehicle holds it; an unknown name is a no-op.
			/// </summary>
			public void Free(string name)
			{
				if (_needReservation && name != null)
				{
					_reservations.Remove(name);
				}
			}

			/// <summary>
			/// DOES NOT modify MapComponent's Occupied flag, if it is
			/// just because a previous vehicle stopped around
			/// </summary>
			public void Enter()
			{
				if (!_entered)
				{
					_entered = true;
				}
			}
			public void Exit()
			{
				if (_entered)
				{
					_entered = false;
				}
			}
		}

		/// <summary>
		/// Common view over base and proxy segments. ClipName is also the key under which
		/// reservations are stored.
		/// </summary>
		public interface ISegment
		{
			PathComponent Owner { get; }
			Vector3 StartPoint { get; }
			PointInfo StartInfo { get; }
			Vector3 EndPoint { get; }
			PointInfo EndInfo { get; }
			bool IsInitial { get; }
			bool IsFinal { get; }
			string ClipName { get; }



			bool IsOccupied();
			bool IsOccupied(TrafficComponent.Vehicle v);

			void Reserve(TrafficComponent.Vehicle v);
			void Free();

			void Enter();
			void Exit();

			bool CanConnectTo(ISegment other);
		}

		/// <summary>
		/// Start and end points come from the owning CachedPathSegment, so every segment built from
		/// one PathSegmentComponent shares the same endpoints. The PointInfo objects are computed
		/// lazily and kept.
		/// </summary>
		private class BaseSegment : ISegment
		{
			private CachedPathSegment _owner;
			private PathSegmentComponent.SegmentData _data;
			private PointInfo _startInfo;
			private PointInfo _endInfo;

			public PathComponent Owner
				=> _owner.Owner;
			public Vector3 StartPoint
				=> _owner.StartPoint;
			public Vector3 EndPoint
				=> _owner.EndPoint;
			public bool IsInitial
				=> _data.IsInitial == PathSegmentComponent.EBoolean.Yes;
			public bool IsFinal
				=> _data.IsFinal == PathSegmentComponent.EBoolean.Yes;
			public string ClipName
				=> _data.ClipName;
			public PointInfo StartInfo
				=> _startInfo ?? (_startInfo = new PointInfo(Owner, StartPoint, false));
			public PointInfo EndInfo
				=> _endInfo ?? (_endInfo = new PointInfo(Owner, EndPoint, true));

			public BaseSegment(CachedPathSegment owner, PathSegmentComponent.SegmentData data)
			{
				_owner = owner;
				_data = data;
			}

			/// <summary>
			/// If either socket is None, the segments connect only when both are None. Otherwise
			/// they connect on equal sockets or when either side is Universal. Example: End None
			/// and Start Universal gives false, while End A and Start Universal gives true.
			/// </summary>
			private bool _CanConnectTo(BaseSegment other)
			{
				if (_data.EndSocket == PathSegmentComponent.ESocket.None ||
					other._data.StartSocket == PathSegmentComponent.ESocket.None)
				{
					return _data.EndSocket == other._data.StartSocket;
				}
				else
				{
					return
						(_data.EndSocket == other._data.StartSocket)
						||
						(_data.EndSocket == PathSegmentComponent.ESocket.Universal)
						||
						(other._data.StartSocket == PathSegmentComponent.ESocket.Universal)
						;
				}
			}

			public bool IsOccupied()
				=> _owner.IsOccupied(ClipName);
			public bool IsOccupied(TrafficComponent.Vehicle v)
				=> _owner.IsOccupied(ClipName, v);

			/// <summary>
			/// The bool result of the owner's Reserve is dropped, because ISegment.Reserve returns
			/// void.
			/// </summary>
			public void Reserve(TrafficComponent.Vehicle v)
				=> _owner.Reserve(ClipName, v);

			public void Free()
				=> _owner.Free(ClipName);

			public void Enter()
				=> _owner.Enter();

			public void Exit()
				=> _owner.Exit();

			/// <summary>
			/// Proxies are unwrapped down to the BaseSegment, so sockets are compared on the
			/// original data. A reversed view therefore keeps its unswapped sockets, and any other
			/// ISegment type gives false.
			/// </summary>
			public bool CanConnectTo(ISegment other)
			{
				while (other is ProxySegment proxy)
					other = proxy.Original;

				if (other is BaseSegment segment)
					return _CanConnectTo(segment);

				return false;
			}

			public override string ToString()
				=> $"{_owner.Owner.GameObject.Path} - {_data}";
		}

		/// <summary>
		/// Forwards everything to the wrapped segment, so all views of one segment share the same
		/// clip-name reservation and the same cached owner. StartInfo and EndInfo use the proxy's
		/// own, possibly overridden, points.
		/// </summary>
		private abstract class ProxySegment : ISegment
		{
			private ISegment _original;
			private PointInfo _startInfo;
			private PointInfo _endInfo;

			public ISegment Original
				=> _original;
			public PathComponent Owner
				=> _original.Owner;
			public virtual Vector3 StartPoint
				=> _original.StartPoint;
			public virtual Vector3 EndPoint
				=> _original.EndPoint;
			public virtual bool IsInitial
				=> _original.IsInitial;
			public virtual bool IsFinal
				=> _original.IsFinal;
			public string ClipName
				=> _original.ClipName;
			public PointInfo StartInfo
				=> _startInfo ?? (_startInfo = new PointInfo(Owner, StartPoint, false));
			public PointInfo EndInfo
				=> _endInfo ?? (_endInfo = new PointInfo(Owner, EndPoint, true));

			public ProxySegment(ISegment original)
			{
				_original = original;
			}

			public bool IsOccupied()
				=> _original.IsOccupied();
			public bool IsOccupied(TrafficComponent.Vehicle v)
				=> _original.IsOccupied(v);

			public void Reserve(TrafficComponent.Vehicle v)
				=> _original.Reserve(v);

			public void Free()
				=> _original.Free();

			public void Enter()
				=> _original.Enter();

			public void Exit()
				=> _original.Exit();

			public bool CanConnectTo(ISegment other)
				=> _original.CanConnectTo(other);

			public override string ToString()
				=> _original.ToString();
		}

		/// <summary>
		/// Swaps only the points; the initial/final flags, sockets and clip name stay those of the
		/// original.
		/// </summary>
		private class ReversedSegment : ProxySegment
		{
			public override Vector3 StartPoint
				=> Original.EndPoint;
			public override Vector3 EndPoint
				=> Original.StartPoint;

			public ReversedSegment(ISegment original) : base(original)
			{
			}

			public override string ToString()
				=> $"{base.ToString()} (reversed)";
		}

		/// <summary>
		/// Replaces the initial/final flags with fixed values and forwards all other members.
		/// </summary>
		private class FlexibleSegment : ProxySegment
		{
			private bool _initial;
			private bool _final;

			public override bool IsInitial
				=> _initial;
			public override bool IsFinal
				=> _final;

			public FlexibleSegment(ISegment original, bool initial, bool final) : base(original)
			{
				_initial = initial;
				_final = final;
			}

			public override string ToString()
				=> $"{base.ToString()} (I={_initial}, F={_final})";
		}

		public bool IsPathActive => Owner != null && Enabled && Data != null && Stage.Operational;

		/// <summary>
		/// Static and shared by every PathComponent. The key is the area plus the sorted unique ids
		/// of the path buildings in it.
		/// </summary>
		private static Dictionary<string, IList<IList<ISegment>>> s_cachedSegments = new Dictionary<string, IList<IList<ISegment>>>();
		/// <summary>
		/// A null Data leaves the id part empty; the position, rotation and variant are still
		/// included.
		/// </summary>
		private static string _GetUniqueID(PathComponent cmp)
			=> string.Format("{0}, {1}, {2}, {3}", cmp.Data?.Id, cmp.Position, cmp.IsRotated, cmp.VariantIdx);
		/// <summary>
		/// One partial route in the search. A child copies its parent's pool and removes the
		/// segment it added, so a segment appears at most once per route but may appear in several
		/// routes.
		/// </summary>
		private class QueuedPathSearch
		{
			public ISet<ISegment> pool;
			public IList<ISegment> path;

			public QueuedPathSearch(ISet<ISegment> otherSegments, ISegment initialSegment)
			{
				pool = otherSegments;
				path = new List<ISegment>() { initialSegment };
			}

			public QueuedPathSearch(QueuedPathSearch refSearch, ISegment newSegment)
			{
				pool = new HashSet<ISegment>(refSearch.pool);
				path = new List<ISegment>(refSearch.path) { newSegment };
				pool.Remove(newSegment);
			}
		}
		/// <summary>
		/// Depth-first: the list is used as a stack, and the last entry is taken first. Startable
		/// segments seed the search, and initial segments are kept out of the pool.
		/// </summary>
		private static IList<IList<ISegment>> _FindAllPathsV1(IEnumerable<ISegment> allSegments, CancellationToken ct)
		{
			List<IList<ISegment>> allPaths = new List<IList<ISegment>>();
			IEnumerable<ISegment> initialSegments = allSegments.Where(s => s.CanStart());
			HashSet<ISegment> otherSegments = allSegments.Where(s => !s.IsInitial).ToHashSet();
			List<QueuedPathSearch> searchStack = initialSegments.Select(s => new QueuedPathSearch(otherSegments, s)).ToList();

			while (searchStack.Count > 0)
			{
				QueuedPathSearch search = searchStack.Last();
				ISegment lastSegment = search.path.Last();
				searchStack.RemoveLast();

				// Cancelling returns the routes found so far, and the caller does not cache that
				// partial result.
				if (ct.IsCancellationRequested)
				{
					break;
				}

				if (lastSegment.CanEnd())
				{
					allPaths.Add(search.path);
				}
				else if (!lastSegment.IsFinal)
				{
					// A next segment must belong to a different building and start within 0.001
					// units of the last end point, which is a squared distance under 1e-06.
					IEnumerable<ISegment> adjacentSegments = search.pool
						.Where(s => lastSegment.Owner != s.Owner && s.StartPoint.DistanceSq(lastSegment.EndPoint) < 1e-06f)
						;
					foreach (ISegment nextSegment in adjacentSegments)
					{
						searchStack.Add(new QueuedPathSearch(search, nextSegment));
					}
				}
			}

			return allPaths;
		}
		/// <summary>
		/// Breadth-first variant. alreadyConnected holds every cell that any segment endpoint lies
		/// in. A route may start only where the cell beyond its start edge holds no endpoint, and
		/// is kept only where the cell beyond its end edge holds none, so routes run from one open
		/// edge of the network to another.
		/// </summary>
		private static IList<IList<ISegment>> _FindAllPathsV2(IEnumerable<ISegment> allSegments, CancellationToken ct)
		{
			List<IList<ISegment>> allPaths = new List<IList<ISegment>>();
			List<ISegment> initialSegments = new List<ISegment>();
			HashSet<ISegment> otherSegments = new HashSet<ISegment>();
			HashSet<(int, int, int)> alreadyConnected = new HashSet<(int, int, int)>();
			Queue<QueuedPathSearch> searchQueue = new Queue<QueuedPathSearch>();

			foreach (ISegment s in allSegments)
			{
				alreadyConnected.Add(s.StartInfo.selfPos.ToTuple());
				alreadyConnected.Add(s.EndInfo.selfPos.ToTuple());

				if (s.CanStart())
					initialSegments.Add(s);
				else if (!s.IsInitial)
					otherSegments.Add(s);
			}

			// Example: a start point in cell (3,0,4) with neighbour (2,0,4) is queued only if no
			// segment has an endpoint in (2,0,4).
			for (int i = 0, c = initialSegments.Count; i < c; i++)
			{
				ISegment s = initialSegments[i];
				if (!alreadyConnected.Contains(s.StartInfo.neighbourPos.ToTuple()))
					searchQueue.Enqueue(new QueuedPathSearch(otherSegments, s));
			}

			while (searchQueue.Count > 0)
			{
				QueuedPathSearch search = searchQueue.Dequeue();
				ISegment lastSegment = search.path.Last();

				if (ct.IsCancellationRequested)
				{
					break;
				}

				// A route ending at an endable segment is never extended further, even when its
				// outside cell is taken and the route is dropped. A final segment that cannot end
				// also drops the route.
				if (lastSegment.CanEnd())
				{
					if (!alreadyConnected.Contains(lastSegment.EndInfo.neighbourPos.ToTuple()))
						allPaths.Add(search.path);
				}
				else if (!lastSegment.IsFinal)
				{
					IEnumerable<ISegment> adjacentSegments = search.pool
						.Where(s => lastSegment.Owner != s.Owner && s.StartPoint.DistanceSq(lastSegment.EndPoint) < 1e-06f)
						;
					foreach (ISegment nextSegment in adjacentSegments)
					{
						searchQueue.Enqueue(new QueuedPathSearch(search, nextSegment));
					}
				}
			}

			return allPaths;
		}

		/// <summary>
		/// segments is lazy, and _FindAllPathsV2 enumerates it once in its first loop.
		/// </summary>
		private static IList<IList<ISegment>> _CalcPaths(IEnumerable<PathComponent> pathComponents, CancellationToken ct)
		{
			var segments = pathComponents.SelectMany(p => p._GetSegments());
			var st = Stopwatch.StartNew();
			var result = _FindAllPathsV2(segments, ct);
			st.Stop();
			return result;
		}

		/// <summary>
		/// Removes every cache key that contains this building's id, meaning every cached area that
		/// included it.
		/// </summary>
		private static void _ClearCacheFor(PathComponent cmp)
		{
			string uniqueId = _GetUniqueID(cmp);
			s_cachedSegments.RemoveIf(kv => kv.Key.Contains(uniqueId));
		}

		public static void ClearCache()
		{
			s_cachedSegments.Clear();
		}

		/// <summary>
		/// Before the calculation, cancellation returns null, the default out value on a cache
		/// miss. A result computed while cancellation arrived is returned but not cached.
		/// </summary>
		public static IList<IList<ISegment>> GetSegmentsForArea(MapComponent map, MapComponent.Area area, CancellationToken ct)
		{
			IEnumerable<PathComponent> paths =
				map.GetBuildings(true).OfType<PathComponent>()
					.Where(p => p.IsPathActive && area.Contains(p.Area))
					;

			// Sorting makes the key independent of building order. paths stays lazy and is
			// filtered again when _CalcPaths enumerates it.
			var strList = paths.Select(p => _GetUniqueID(p)).OrderBy(p => p);

			string id = $"{area}:" + string.Join(" | ", strList);

			if (!s_cachedSegments.TryGetValue(id, out IList<IList<ISegment>> result))
			{
				if (!ct.IsCancellationRequested)
				{
					result = _CalcPaths(paths, ct);
					if (ct.IsCancellationRequested)
					{
						return result;
					}
					s_cachedSegments[id] = result;

					// Example: the eleventh entry triggers removal of all others, leaving just
					// this one.
					if (s_cachedSegments.Count > 10)
					{
						// Cleanup - only keep the "latest"
						s_cachedSegments.RemoveIf(kv => kv.Key != id);
					}
				}
			}

			return result;
		}

		#region Unity MonoB

		public PathComponent() : this(EType.Path)
		{
		}

		protected PathComponent(EType type) : base(type)
		{
		}

		/// <summary>
		/// The non-short-circuit | evaluates both operands; forced bypasses the IsPathActive check.
		/// </summary>
		private void _Refresh(bool forced = false)
		{
			if (IsPathActive | forced)
			{
				World.GetTraffic()?.RecalcPathsFor(this);
			}
		}

		/// <summary>
		/// Without the hook, an empty sequence is returned.
		/// </summary>
		private IEnumerable<PathSegmentComponent> _GetPathSegments()
		{
			GameObject hookSegments = GetHook(SEGMENTS_OBJECT_PATH);
			return hookSegments?.FindComponents<PathSegmentComponent>(GameExt.FindDirection.Leaf) ?? Enumerable.Empty<PathSegmentComponent>();
		}

		private IEnumerable<CachedPathSegment> _GetCachedPathSegments()
			=> _GetPathSegments()
				.Where(p => p.IsValid)
				.Select(p => new CachedPathSegment(p));

		/// <summary>
		/// Each call creates new CachedPathSegment objects with empty reservation tables, so
		/// segments from separate calls share no reservations.
		/// </summary>
		private IEnumerable<ISegment> _GetSegments()
			=> _GetCachedPathSegments()
				.Where(c => c.IsValid)
				.SelectMany(c => c.Segments);

		protected override void AddedToMap()
		{
			base.AddedToMap();
			_Refresh();
		}

		/// <summary>
		/// The refresh is forced only when the play mode is Stopped. Cache entries containing this
		/// building's id are then removed.
		/// </summary>
		protected override void RemovedFromMap()
		{
			base.RemovedFromMap();
			_Refresh(World.PlayMode == PlayMode.Stopped);
			_ClearCacheFor(this);
		}

		protected override void Moved()
		{
			base.Moved();
		}

		protected override void Rotated()
		{
			base.Rotated();
			_Refresh();
		}

		/// <summary>
		/// VariantIdx is part of the unique id, so a new variant produces new cache keys.
		/// </summary>
		protected override void Varied()
		{
			base.Varied();
			GetHook(SEGMENTS_OBJECT_PATH, false, true);
			_Refresh();
		}

		protected override void StageChanged()
		{
			base.StageChanged();
			_Refresh();
		}

		/// <summary>
		/// Lists the count of components and segments, then each segment's clip name and occupied
		/// state.
		/// </summary>
		public string DEBUG_Text
		{
			get
			{
				var components = _GetPathSegments().ToList();
				var segments = _GetSegments().ToList();
				var sb = new StringBuilder();

				sb.AppendLine($"Components : {components.Count}, Segments : {segments.Count}");
				for (int i = 0, c = segments.Count; i < c; i++)
				{
					sb.AppendLine($"[{i}] - {segments[i].ClipName} - {segments[i].IsOccupied()}");
				}

				return sb.ToString();
			}
		}

		#endregion
	}
}
