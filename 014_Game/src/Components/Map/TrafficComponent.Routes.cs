/*
 * Builds a traffic network for one ground canvas from its tiles and gives vehicles step-by-step
 * routes over it. The constructor scans every tile once and stores two things per tile: a 7-bit
 * traffic weight plus a crossroad flag in _connInfo, and an empty two-slot occupancy word in
 * _reservInfo. Predefined path segments are loaded afterwards; they are indexed in _indexToPath by
 * the tile pair that leads into them and reported to the canvas as extra connections. _CalcPath
 * walks tiles through the MOVEMENTS table by weighted random choice and splices in whole
 * predefined paths. Vehicles then call EnterPath and ExitPath for each step, so a plain tile
 * admits at most two compatible vehicles.
 */
using Game.Components.Gameplay.Buildings;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Map
{
    public partial class TrafficComponent : GameComponent
    {
		#region Type Vec	

        public class Routes : IDisposable
        {
			#region Constants

			/// <summary>
			/// Vehicle indexes are stored in 6-bit fields of a reservation word where 0x3F marks an
			/// empty slot, so every index in use has to stay below that value.
			/// </summary>
			public const int			MAX_NUM_VEHICLES		= 62;

			/// <summary>
			/// Minimum number of steps _CalcPath builds; a route can be longer when a predefined
			/// path is spliced in.
			/// </summary>
			private const int			PATH_LENGTH				= 5;

			/// <summary>
			/// Each UInt16 reservation word holds two vehicle slots. Slot 1 keeps an index in bits
			/// 8 to 13 with its reservation flag at bit 14; slot 2 keeps an index in bits 0 to 5
			/// with its flag at bit 6. R_CLEAR puts 0x3F in both index fields and clears both
			/// flags, which means the tile is empty.
			/// </summary>
			private const int			R_INVALID_VEHICLE_INDEX	= 0x3F;
			private const int			R_VEHICLE_RESERVATION	= 0x40;
			private const int			R_MASK					= 0xFFFF;
			private const int			R_CLEAR					= 0x3F3F;

			private const int			R_VEHICLE_1_SHIFT		= 0x08;
			private const int			R_VEHICLE_1_MASK		= 0x3F00;
			private const int			R_VEHICLE_1_RESERV		= 0x4000;
			/// <summary>
			/// The complements are cut to 16 bits with R_MASK so the results fit back into a UInt16
			/// after casting; for example R_VEHICLE_1_NOTMASK is 0xC0FF.
			/// </summary>
			private const int			R_VEHICLE_1_NOTMASK		= R_MASK & ~R_VEHICLE_1_MASK;
			private const int			R_VEHICLE_1_NOTRESERV	= R_MASK & ~R_VEHICLE_1_RESERV;

			private const int			R_VEHICLE_2_SHIFT		= 0x00;
			private const int			R_VEHICLE_2_MASK		= 0x003F;
			private const int			R_VEHICLE_2_RESERV		= 0x0040;
			private const int			R_VEHICLE_2_NOTMASK		= R_MASK & ~R_VEHICLE_2_MASK;
			private const int			R_VEHICLE_2_NOTRESERV	= R_MASK & ~R_VEHICLE_2_RESERV;

			#endregion Constants

			#region Class Lookup

			/// <summary>
			/// Maps (tile the vehicle comes from, first tile of a predefined path) to (index into
			/// PredefinedPaths, heading the path starts with); _ConnectNewPaths fills it and
			/// _IsPredefinedPath queries it.
			/// </summary>
			private class		LookupTable : Dictionary<Tuple<Int32, Int32>, Tuple<Int32, EDirection>>
			{}

			#endregion Class Lookup

			#region Internal Data Structures

			#region Class Path

			/// <summary>
			/// Ordered queue of the steps a vehicle will take: the head is the step being driven
			/// and the next entry is the one reserved ahead. First and Last need a non-empty list
			/// and Second needs at least two entries, otherwise the linked-list node access throws.
			/// </summary>
			public class		Path
			{
				#region Properties

				public Int32			Count
				{
					get { return _list.Count; }
				}
				public PathVec			First
				{
					get { return _list.First.Value; }
				}
				public PathVec			Second
				{
					get { return _list.First.Next.Value; }
				}
				public PathVec			Last
				{
					get { return _list.Last.Value; }
				}
				public IEnumerable<PathVec> Vecs
				{
					get { return _list; }
				}

				#endregion Properties

				#region Methods

				public void				Push(PathVec pv)				{ _list.AddLast(pv); }
				public void				Pop()							{ _list.RemoveFirst(); }

				/// <summary>
				/// Reserve and Free only act on entries that resolve to a predefined segment; plain
				/// tile steps get null from _GetSegment and are skipped.
				/// </summary>
				public void				Reserve(Vehicle v)				{ _list.ForEach(p => p.ReservePPath(v)); }
				public void				Free()							{ _list.ForEach(p => p.FreePPath()); }

				#endregion Methods

				//FIELDS
				private LinkedList<PathVec>		_list		= new LinkedList<PathVec>();
			}

			#endregion Class Path

			#region Class PathInfo

			/// <summary>
			/// Heading and manoeuvre, shared by the table moves and the route steps.
			/// </summary>
			public abstract class	PathInfo
			{
				//FIELDS
				public EDirection	dir;		
				public EManoeuvre	man;
			}

			#endregion Class PathInfo

			#region Class PathMove

			/// <summary>
			/// One row of MOVEMENTS: the grid offset to the next tile, the heading and manoeuvre
			/// the vehicle ends up with, and a base weight for the random choice.
			/// </summary>
			public class			PathMove : PathInfo
			{
				//FIELDS
				public int			x;
				public int			z;
				public int			weight;
			}

			#endregion Class PathMove

			#region Class GoodPathMove

			/// <summary>
			/// Candidate move kept by _FindNext: the table row, the predefined path it enters (or
			/// -1), and its combined weight.
			/// </summary>
			public class			GoodPathMove
			{
				// Fields
				public PathMove		move;
				public Int32		ppIdx;
				public Int32		weight;
			}

			#endregion Class GoodPathMove

			#region Class PathVec

			/// <summary>
			/// One step of a route: the tile, the heading and the manoeuvre used to leave it, and,
			/// for spliced predefined steps, the path and segment the step belongs to.
			/// </summary>
			public class			PathVec : PathInfo
			{
				#region Properties

				public Boolean			IsPredefined
				{
					// Both indexes stay -1 for plain tile steps; only _CalcPath sets them, when it
					// copies the segments of a predefined path.
					get { return pathIdx != -1 && segmentIdx != -1; }
				}

				public Boolean			IsCrossroad
				{
					get { return owner.IsCrossroad(this); }
				}

				#endregion Properties

				#region Methods (Conversion)

				public MapComponent.Position		ToPos()
				{
					return coords.WorldPos;
				}

				public Vector3						ToVec()
				{
					return MapComponent.Pos2Vec(ToPos());
				}

				#endregion Methods (Conversion)

				#region Methods (Predefined)

                /// <summary>
                /// Resolves pathIdx and segmentIdx against the owner's current PredefinedPaths. It
                /// returns null when no list is loaded or either index is out of range, and in that
                /// case every caller below does nothing.
                /// </summary>
                private PathComponent.ISegment  _GetSegment()
                {
                    if (     owner.PredefinedPaths != null
                          && pathIdx >= 0 && pathIdx < owner.PredefinedPaths.Count)
                    {
                        var path        = owner.PredefinedPaths[pathIdx];
                        if (0 <= segmentIdx && segmentIdx < path.Count)
                        {
                            return path[segmentIdx];
                        }
                    }
                    return null;
				}

                /// <summary>
                /// Falls back to the idle clip when the step has no segment, so the vehicle
                /// animation always receives a clip name.
                /// </summary>
                public String GetAltClipName()
                {
                    return _GetSegment()?.ClipName ?? "idle";
                }

                /// <summary>
                /// These forward to the segment only for predefined steps; on plain steps they do
                /// nothing.
                /// </summary>
                public void  ReservePPath(Vehicle v) { _GetSegment()?.Reserve(v); }
                public void  FreePPath() { _GetSegment()?.Free(); }
				//
				// Predefined paths needs to execute enter behavior from segment because of little vehicles which enters in crossroad between tile paths
				//

				public void  EnterPPath() { _GetSegment()?.Enter(); }
				
				public void  ExitPPath() { _GetSegment()?.Exit(); }

				public string DEBUG_GetSegmentInfo() { return _GetSegment()?.ToString(); }

				#endregion Methods (Predefined)

				//FIELDS
				public Routes						owner;
				/// <summary>
				/// coords.Index is the tile index used to read _connInfo and _reservInfo.
				/// </summary>
				public GroundComponent.CanvasCoords	coords;
				public Int32						pathIdx		= -1;
				public Int32						segmentIdx	= -1;
			}

			#endregion Class PathVec

			#region Enum EConnectionFlags

			/// <summary>
			/// One byte per tile: bit 7 flags a crossroad and bits 0 to 6 hold the traffic weight,
			/// which _InitRoutes caps at 127.
			/// </summary>
			[Flags]
			private enum EConnectionInfo : byte
			{
				IsCrossroad = 1 << 7,

				WeightMask  = 0x7F
			}

			#endregion Enum EConnectionFlags

			#endregion Internal Data Structures

			#region Properties

			public TrafficComponent				Owner
			{
				get { return _owner; }
			}

			public GroundComponent.Canvas		Canvas
			{
				get { return _canvas; }
			}

			/// <summary>
			/// Number of tiles that allow vehicles and have a layer-1 connection. TrafficComponent
			/// uses it to size traffic and to choose a canvas in proportion to its road tiles.
			/// </summary>
			public Int32						NumRoutes
			{
				get { return _cardinality; }
			}

			public IList<IList<PathComponent.ISegment>>		PredefinedPaths
			{
				get { return _predefinedPaths; }
			}

			#endregion Properties

			#region Constructors

			/// <summary>
			/// Both arrays get one entry per canvas tile, indexed the same way as CachedTiles and
			/// _canvas.ToIndex. The canvas is given this object only after _InitRoutes has filled
			/// them.
			/// </summary>
			public Routes(TrafficComponent owner, GroundComponent.Canvas canvas)
			{
				_owner						= owner;
				_canvas						= canvas;
				_connInfo					= new EConnectionInfo[_canvas.layerInfo2.Length];
				_reservInfo					= new UInt16[_canvas.layerInfo2.Length];
				_InitRoutes();
				_canvas.SetRoutes(this);
			}

			/// <summary>
			/// Removes the predefined connections without a mesh update and unhooks from the
			/// canvas. TrafficComponent disposes its vehicles before calling this.
			/// </summary>
			public void	Dispose()
			{
				_ClearPredefinedPaths(updateMesh: false);
				_canvas?.SetRoutes(null);
				_canvas		= null;
				_owner		= null;
			}

			#endregion Constructors


			#region Methods (Initialization)

			/// <summary>
			/// Two passes are needed. The first pass fills weights and clears reservations for
			/// every tile. The second pass inspects each tile's neighbours, and a tile counts as a
			/// crossroad when three or four of its sides connect both ways to a drivable neighbour.
			/// </summary>
			private void			_InitRoutes()
			{
				var cachedTiles	= _canvas.CachedTiles;
				_cardinality	= 0;
				for (int i = 0, count = _connInfo.Length; i < count; i++)
				{
					_reservInfo[i]	= R_CLEAR;
					if (cachedTiles[i].TopLayer.AllowVehicles && cachedTiles[i].L1Conn != 0)
					{
						// The weight is capped at 127 so it fits the 7-bit WeightMask and cannot
						// spill into the crossroad bit; a tile weight of 200 is stored as 127.
						var weight		= Math.Min(127, cachedTiles[i].TopLayer.TrafficWeight);
						_connInfo[i]   |= (EConnectionInfo) (byte) weight;

						_cardinality++;
					}
				}
				for (int i = 0, count = _connInfo.Length; i < count; i++)
				{
					if (_IsRoadFast(i))
					{
						int	gridX;
						int gridZ;
						_canvas.ToCoords(i, out gridX, out gridZ);
						bool xp	= _canvas.IsValid(gridX + 1, gridZ);
						bool xn	= _canvas.IsValid(gridX - 1, gridZ);
						bool zp	= _canvas.IsValid(gridX    , gridZ + 1);
						bool zn	= _canvas.IsValid(gridX    , gridZ - 1);

						// -1 marks a neighbour that lies off the canvas. The && chains below
						// short-circuit on the false flag, so -1 is never passed to _IsRoadFast or
						// used on CachedTiles.
						var xpIdx	= xp ? _canvas.ToIndex(gridX + 1, gridZ    ) : -1;
						var xnIdx	= xn ? _canvas.ToIndex(gridX - 1, gridZ    ) : -1;
						var zpIdx	= zp ? _canvas.ToIndex(gridX    , gridZ + 1) : -1;
						var znIdx	= zn ? _canvas.ToIndex(gridX    , gridZ - 1) : -1;
						
						// A side counts only if this tile opens toward the neighbour, the
						// neighbour is drivable, and the neighbour opens back; for example, X+
						// needs L1ConnXPos here and L1ConnXNeg on the neighbour.
						xp	= xp && cachedTiles[i   ].L1ConnXPos && _IsRoadFast(xpIdx) && cachedTiles[xpIdx].L1ConnXNeg;
						xn	= xn && cachedTiles[i   ].L1ConnXNeg && _IsRoadFast(xnIdx) && cachedTiles[xnIdx].L1ConnXPos;
						zp	= zp && cachedTiles[i   ].L1ConnZPos && _IsRoadFast(zpIdx) && cachedTiles[zpIdx].L1ConnZNeg;
						zn	= zn && cachedTiles[i   ].L1ConnZNeg && _IsRoadFast(znIdx) && cachedTiles[znIdx].L1ConnZPos;

						var	cnt	= 0;
						cnt += xn ? 1 : 0;
						cnt += xp ? 1 : 0;
						cnt += zn ? 1 : 0;
						cnt += zp ? 1 : 0;
						// A straight road or a bend has two connected sides and stays unflagged,
						// while a T junction (3 sides) or a full cross (4 sides) is flagged.
						if (cnt >= 3)
						{
							_connInfo[i]	|= EConnectionInfo.IsCrossroad;
						}
					}
				}
			}

			#endregion Methods (Initialization)

			#region Methods (IsXXX)

			/// <summary>
			/// A tile is drivable when its top layer allows vehicles and either the tile is powered
			/// or the traffic parameters do not require power.
			/// </summary>
			private Boolean			_IsRoadFast(GroundComponent.TileInfo tile)
			{
				if(tile.TopLayer.AllowVehicles == false)
				{
					return false;
				}
				return tile.IsPowered || Data.Misc.Traffics.Params.NeedPower == false;
			}
			/// <summary>
			/// Index overload. Callers must pass a valid canvas index, because _IsRoadSafe is the
			/// only variant that checks bounds.
			/// </summary>
			private Boolean			_IsRoadFast(Int32 idx)
			{
				return _IsRoadFast(_canvas.LoadTile(idx));
			}
			private Boolean			_IsRoadFast(Int32 x, Int32 z)
			{
				return _IsRoadFast(_canvas.LoadTile(x, z));
			}
			/// <summary>
			/// Checks bounds before loading the tile, for coordinates that may fall off the canvas.
			/// </summary>
			private Boolean			_IsRoadSafe(Int32 x, Int32 z)
			{
				return _canvas.IsValid(x, z) && _IsRoadFast(x, z);
			}
			private Boolean			_IsCrossroad(EConnectionInfo info)
			{
				return (info & EConnectionInfo.IsCrossroad) != 0;
			}
			private Boolean			_IsCrossroadFast(Int32 idx)
			{
				return _IsCrossroad(_connInfo[idx]);
			}
			private Boolean			_IsCrossroadFast(Int32 x, Int32 z)
			{
				return _IsCrossroadFast(_canvas.ToIndex(x, z));
			}
			/// <summary>
			/// Reads the crossroad flag cached at construction, not the current tile state.
			/// </summary>
			internal Boolean		IsCrossroad(PathVec pv)
			{
				int idx = pv.coords.Index;

				return _IsCrossroadFast(idx);
			}
			private Int32			_GetRoadWeight(EConnectionInfo info)
			{
				return (byte)info & (byte)EConnectionInfo.WeightMask;
			}
			private Int32			_GetRoadWeightFast(Int32 idx)
			{
				return _GetRoadWeight(_connInfo[idx]);
			}
			private Int32			_GetRoadWeightFast(Int32 x, Int32 z)
			{
				return _GetRoadWeightFast(_canvas.ToIndex(x, z));
			}

			/// <summary>
			/// True only when both tiles are drivable and each opens toward the other along the
			/// axis where they differ. Identical coordinates fall through every test and return
			/// false.
			/// </summary>
			private Boolean			_AreConnected(Int32 x1, Int32 z1, Int32 x2, Int32 z2)
			{
				if (_IsRoadSafe(x1, z1) && _IsRoadSafe(x2, z2))
				{
					var c1	= _canvas.LoadTile(x1, z1).L1Conn;
					var c2	= _canvas.LoadTile(x2, z2).L1Conn;
					if (x1 < x2) return c1.IsXPos() && c2.IsXNeg();
					if (x1 > x2) return c1.IsXNeg() && c2.IsXPos();
					if (z1 < z2) return c1.IsZPos() && c2.IsZNeg();
					if (z1 > z2) return c1.IsZNeg() && c2.IsZPos();
				}
				return false;
			}

			#endregion Methods (IsXXX)

			#region Methods (Reservation)

			/// <summary>
			/// Extract the slot indexes; 0x3F in either result means that slot is empty.
			/// </summary>
			private Int32			_GetVehicle_1(ushort flags)
			{
				return (int)(flags & R_VEHICLE_1_MASK) >> 8;
			}
			private Int32			_GetVehicle_2(ushort flags)
			{
				return (int)(flags & R_VEHICLE_2_MASK);
			}
			private void			_GetVehicles(ushort flags, out int vehicleIdx1, out int vehicleIdx2)
			{
				vehicleIdx1	= (int)(flags & R_VEHICLE_1_MASK) >> 8;
				vehicleIdx2	= (int)(flags & R_VEHICLE_2_MASK) >> 0;
			}
			/// <summary>
			/// Writes an index into slot 1 and clears its reservation flag, leaving slot 2
			/// untouched. From R_CLEAR with index 5: 0x3F3F &amp; 0xC0FF gives 0x003F, then |
			/// 0x0500 gives 0x053F, so slot 1 holds 5 and slot 2 is still empty.
			/// </summary>
			private void			_SetVehicle_1(ref ushort flags, Int32 vehicleIdx)
			{
				flags = (ushort) (flags & R_VEHICLE_1_NOTMASK);
				flags = (ushort) (flags & R_VEHICLE_1_NOTRESERV);

				flags = (ushort) (flags | ((vehicleIdx << 8) & R_VEHICLE_1_MASK));
			}
			private void			_SetVehicle_2(ref ushort flags, Int32 vehicleIdx)
			{
				flags = (ushort) (flags & R_VEHICLE_2_NOTMASK);
				flags = (ushort) (flags & R_VEHICLE_2_NOTRESERV);

				flags = (ushort) (flags | (vehicleIdx & R_VEHICLE_2_MASK));
			}
			/// <summary>
			/// Emptying a slot sets its index bits to all ones (0x3F) rather than zero, because
			/// zero is a valid vehicle index.
			/// </summary>
			private void			_ClearVehicle_1(ref ushort flags)
			{
				flags = (ushort) (flags | R_VEHICLE_1_MASK);
				flags = (ushort) (flags & R_VEHICLE_1_NOTRESERV);
			}
			private void			_ClearVehicle_2(ref ushort flags)
			{
				flags = (ushort) (flags | R_VEHICLE_2_MASK);
				flags = (ushort) (flags & R_VEHICLE_2_NOTRESERV);
			}
			/// <summary>
			/// A set reservation flag means the slot's vehicle has only reserved the tile ahead; a
			/// clear flag means it is driving on the tile. _AreVehiclesCompatible uses this to pick
			/// which step of each vehicle to compare.
			/// </summary>
			private Boolean			_IsReservation_1(ushort flags)
			{
				return (flags & R_VEHICLE_1_RESERV) != 0;
			}
			private Boolean			_IsReservation_2(ushort flags)
			{
				return (flags & R_VEHICLE_2_RESERV) != 0;
			}
			private void			_SetReservation_1(ref ushort flags)
			{
				flags = (ushort)(flags | R_VEHICLE_1_RESERV);
			}
			private void			_SetReservation_2(ref ushort flags)
			{
				flags = (ushort)(flags | R_VEHICLE_2_RESERV);
			}
			private void			_SetReservation_1(ref ushort flags, Boolean e)
			{
				if (e)
				{
					_SetReservation_1(ref flags);
				}
				else
				{
					_ClearReservation_1(ref flags);
				}
			}
			private void			_SetReservation_2(ref ushort flags, Boolean e)
			{
				if (e)
				{
					_SetReservation_2(ref flags);
				}
				else
				{
					_ClearReservation_2(ref flags);
				}
			}
			private void			_ClearReservation_1(ref ushort flags)
			{
				flags = (ushort) (flags & R_VEHICLE_1_NOTRESERV);
			}
			private void			_ClearReservation_2(ref ushort flags)
			{
				flags = (ushort) (flags & R_VEHICLE_2_NOTRESERV);
			}

			/// <summary>
			/// pv2 is on the left of pv1 when its heading is the next one in the cycle NorthEast,
			/// SouthEast, SouthWest, NorthWest. _IsOnTheRight is the same test with the arguments
			/// swapped.
			/// </summary>
			private Boolean			_IsOnTheLeft(PathVec pv1, PathVec pv2)
			{
				switch (pv1.dir)
				{
					case EDirection.NorthEast:	return pv2.dir == EDirection.SouthEast;
					case EDirection.SouthEast:	return pv2.dir == EDirection.SouthWest;
					case EDirection.SouthWest:	return pv2.dir == EDirection.NorthWest;
					case EDirection.NorthWest:	return pv2.dir == EDirection.NorthEast;
				}
				return false;
			}
			private Boolean			_IsOnTheRight(PathVec pv1, PathVec pv2)
			{
				return _IsOnTheLeft(pv2, pv1);
			}
			/// <summary>
			/// Opposite headings are two places apart in that cycle, for example NorthEast against
			/// SouthWest.
			/// </summary>
			private Boolean			_AreOpposite(PathVec pv1, PathVec pv2)
			{
				switch (pv1.dir)
				{
					case EDirection.NorthEast:	return pv2.dir == EDirection.SouthWest;
					case EDirection.SouthEast:	return pv2.dir == EDirection.NorthWest;
					case EDirection.SouthWest:	return pv2.dir == EDirection.NorthEast;
					case EDirection.NorthWest:	return pv2.dir == EDirection.SouthEast;
				}
				return false;
			}

			private Single			_GetVehicleSpeed(Int32 vehicleIdx)
			{
				return _GetVehicleSpeed(_owner.GetVehicle(vehicleIdx));
			}
			private Single			_GetVehicleSpeed(Vehicle v)
			{
				return v.CurrentSpeed;
			}
			/// <summary>
			/// Decides whether v1 may share a tile with v2. Each vehicle is judged by its step on
			/// this tile: the reserved step (Second) when it only holds a reservation, otherwise
			/// the step it is driving (First).
			/// </summary>
			private Boolean			_AreVehiclesCompatible(EConnectionInfo connInfo, UInt16 reservInfo, Vehicle v1, Boolean reservation1, Vehicle v2, Boolean reservation2, ref Single speedLimit)
			{
				var pv1	= reservation1 ? v1.Path.Second : v1.Path.First;
				var pv2	= reservation2 ? v2.Path.Second : v2.Path.First;
				// On a plain road, two vehicles may share the tile only when their headings
				// differ, for example two lanes running in opposite directions.
				if (_IsCrossroad(connInfo) == false)
				{
					// On road, the only case where it is safe is when 2 vehicles trying to go in the same direction. This should not happen !
					return pv1.dir != pv2.dir;
				}
				// On crossroad, we need to analyse the potential accidents
				// 1) same direction
				// 2) opposite U-Turn   (due to imprecision)
				// 3) strait -> to the left of an IN vehicle => wait
				// 4) strait -> to the right of an IN vehicle => go
				if (pv1.dir == pv2.dir)
				{
					// #1
					return false;
				}
				else
				{
					// A U-turn facing the other vehicle head-on is refused. Example for the side
					// cases: v1 heading NorthEast and v2 heading SouthEast puts v2 on the left of
					// v1, so the pair is allowed only when v2 turns right.
					if (pv1.man == EManoeuvre.UTurn && _AreOpposite(pv1, pv2) == true)
					{
						// #2
						return false;
					}
					else if (_IsOnTheLeft(pv1, pv2) == true)
					{
						// #3
						return pv2.man == EManoeuvre.RightTurn;
					}
					else if (_IsOnTheRight(pv1, pv2) == true)
					{
						// #4
						return pv1.man == EManoeuvre.RightTurn;
					}
					else
					{
						// The only case left is opposite headings: both may pass unless either
						// vehicle turns left across the other's lane.
						return pv1.man != EManoeuvre.LeftTurn && pv2.man != EManoeuvre.LeftTurn;
					}
				}
			}

			// NOT SAFE
			private Boolean	__TrySetVehicle(EConnectionInfo connInfo, ref UInt16 reservInfo, Vehicle v, Boolean isReservation, ref Single speedLimit)
			{
				// Places v in the reservation word. An empty tile takes it in slot 1. A vehicle
				// already present only updates its flag, which turns a reservation made one step
				// earlier into occupation. With one slot free, the occupant is looked up and the
				// pair must pass _AreVehiclesCompatible. With both slots held by other vehicles,
				// the request fails.
				Int32	vehicleIdx1;
				Int32	vehicleIdx2;
				_GetVehicles(reservInfo, out vehicleIdx1, out vehicleIdx2);
				if (vehicleIdx1 == R_INVALID_VEHICLE_INDEX && vehicleIdx2 == R_INVALID_VEHICLE_INDEX)
				{
					_SetVehicle_1(ref reservInfo, v.Index);
					_SetReservation_1(ref reservInfo, isReservation);
					return true;
				}
				else
				{
					if (vehicleIdx1 == v.Index)
					{
						_SetReservation_1(ref reservInfo, isReservation);
						return true;
					}
					else if (vehicleIdx2 == v.Index)
					{
						_SetReservation_2(ref reservInfo, isReservation);
						return true;
					}
					else if (vehicleIdx1 == R_INVALID_VEHICLE_INDEX)
					{
						var	otherInIdx			= vehicleIdx2;
						var otherIsReservation	= _IsReservation_2(reservInfo);
						var otherV				= this.Owner.GetVehicle(otherInIdx);
						if (_AreVehiclesCompatible(connInfo, reservInfo, v, isReservation, otherV, otherIsReservation, ref speedLimit))
						{
							_SetVehicle_1(ref reservInfo, v.Index);
							_SetReservation_1(ref reservInfo, isReservation);
							return true;
						}
						else
						{
							return false;
						}
					}
					else if (vehicleIdx2 == R_INVALID_VEHICLE_INDEX)
					{
						var	otherInIdx			= vehicleIdx1;
						var otherIsReservation	= _IsReservation_1(reservInfo);
						var otherV				= this.Owner.GetVehicle(otherInIdx);
						if (_AreVehiclesCompatible(connInfo, reservInfo, v, isReservation, otherV, otherIsReservation, ref speedLimit))
						{
							_SetVehicle_2(ref reservInfo, v.Index);
							_SetReservation_2(ref reservInfo, isReservation);
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				return false;
			}
			/// <summary>
			/// Works on a copy of the tile's word and stores it back only when the vehicle was
			/// accepted.
			/// </summary>
			private Boolean			_TrySetVehicle(Int32 tileIdx, Vehicle v, Boolean isReservation, ref Single speedLimit)
			{
				var connInfo	= _connInfo[tileIdx];
				var reservInfo	= _reservInfo[tileIdx];
				if (__TrySetVehicle(connInfo, ref reservInfo, v, isReservation, ref speedLimit))
				{
					_reservInfo[tileIdx]	= reservInfo;
					_DEBUG_UpdateTileText(tileIdx);
					return true;
				}
				return false;
			}
			/// <summary>
			/// Frees whichever slot holds v. Returns false when v is in neither slot, leaving the
			/// word unchanged.
			/// </summary>
			private Boolean			_TryClearVehicle(Int32 tileIdx, Vehicle v)
			{
				Int32	vehicleIdx1;
				Int32	vehicleIdx2;
				_GetVehicles(_reservInfo[tileIdx], out vehicleIdx1, out vehicleIdx2);
				if (vehicleIdx1 == v.Index)
				{
					_ClearVehicle_1(ref _reservInfo[tileIdx]);
					_DEBUG_UpdateTileText(tileIdx);
					return true;
				}
				else if (vehicleIdx2 == v.Index)
				{
					_ClearVehicle_2(ref _reservInfo[tileIdx]);
					_DEBUG_UpdateTileText(tileIdx);
					return true;
				}
				return false;
			}
			/// <summary>
			/// Packs two tile indexes into one key with index1 in the high 32 bits: (3, 7) gives
			/// 0x0000000300000007. Order matters, so (7, 3) is a different key.
			/// </summary>
			private UInt64	_CombineIndexes(Int32 index1, Int32 index2)
			{
				UInt64	idx = (UInt32)index1;
				idx <<= 32;
				idx |= (UInt32)index2;
				return idx;
			}
			/// <summary>
			/// Inverse of _CombineIndexes.
			/// </summary>
			private void	_SplitIndexes(UInt64 indexes, out Int32 index1, out Int32 index2)
			{
				index2 =  (Int32) (indexes & 0xFFFFFFFF);
				indexes >>= 32;
				index1 =  (Int32) (indexes & 0xFFFFFFFF);
			}

			#endregion Methods (Reservation)

			#region Methods (Paths)

			/// <summary>
			/// Does nothing when no paths are loaded, so a second call has no effect.
			/// </summary>
			private void		_ClearPredefinedPaths(Boolean updateMesh)
			{
				if (_predefinedPaths != null)
				{
					DetachPredefinedPaths(updateMesh);
					_indexToPath.Clear();
					_connections.Clear();
					_predefinedPaths	= null;
				}
			}
			/// <summary>
			/// Converts a world position to a tile index on this canvas; a tile outside the canvas
			/// gives -1 and false.
			/// </summary>
			private Boolean		_CalcPathGridIndex(MapComponent.Position p, out int gridIdx)
			{
				int gridX;
				int	gridZ;
				_canvas.ToCoords(p, out gridX, out gridZ);
				if (_canvas.IsValid(gridX, gridZ))
				{
					gridIdx		= _canvas.ToIndex(gridX, gridZ);
					return true;
				}
				else
				{
					gridIdx		= -1;
					return false;
				}					
			}
			/// <summary>
			/// Registers each non-empty predefined path whose start tile, entry neighbour and exit
			/// neighbour lie on this canvas and whose two neighbours are drivable. firstIdx offsets
			/// the stored path index so that, when paths are appended, lookup entries point at
			/// their position in the combined _predefinedPaths list.
			/// </summary>
			private void		_ConnectNewPaths(IList<IList<PathComponent.ISegment>> predefinedPaths, Int32 firstIdx = 0)
            {
				var count		= predefinedPaths == null ? 0 : predefinedPaths.Count;
				for (int i = 0; i < count; i++)
				{
					var list	= predefinedPaths[i];
					if (list.Count > 0)
					{
						PathComponent.ISegment	first	= list[0];
						PathComponent.ISegment	last	= list[list.Count - 1];
						var	firstInfo	= first.StartInfo;
						var lastInfo	= last.EndInfo;
						Int32	selfIdxFirst;
						Int32	neighIdxFirst;
						Int32	neighIdxLast;
						if (    _CalcPathGridIndex(firstInfo.selfPos     , out selfIdxFirst)
							 && _CalcPathGridIndex(firstInfo.neighbourPos, out neighIdxFirst)
							 && _CalcPathGridIndex(lastInfo.neighbourPos, out neighIdxLast))
						{
							if (_IsRoadFast(neighIdxFirst) == true && _IsRoadFast(neighIdxLast) == true)
							{
								// The key is (entry neighbour, first tile), so a vehicle standing
								// on the neighbour can ask _IsPredefinedPath whether moving into
								// the first tile enters this path. A later path with the same pair
								// replaces the earlier entry.
								_indexToPath[new Tuple<int, int>(neighIdxFirst, selfIdxFirst)]	= new Tuple<int, EDirection>(firstIdx + i, firstInfo.dir);
								Int32	selfIdxLast;
								_CalcPathGridIndex(lastInfo.selfPos, out selfIdxLast);
								// Both end pairs are stored as (neighbour, self) keys and reported
								// to the canvas; DetachPredefinedPaths and ClearPredefinedPathsFor
								// report them as removed again.
								_connections.Add(_CombineIndexes(neighIdxLast, selfIdxLast));
								_connections.Add(_CombineIndexes(neighIdxFirst, selfIdxFirst));
								_canvas.RoutesConnectionAdded(neighIdxLast, selfIdxLast);
								_canvas.RoutesConnectionAdded(neighIdxFirst, selfIdxFirst);								

							}
						}
					}
				}
            }

            /// <summary>
            /// reset list of path segments, disconnect old paths and connect the new one.
            /// </summary>
            internal void  LoadPredefinedPaths(IList<IList<PathComponent.ISegment>> predefinedPaths)
			{
				// Clearing first removes the old canvas connections, with a mesh update, before
				// the new list is taken over.
				_ClearPredefinedPaths(updateMesh: true);
				_predefinedPaths	= predefinedPaths;
                _ConnectNewPaths(predefinedPaths);


            }

			/// <summary>
			/// add path segments to the already cached segments
			/// </summary>
			internal void AddPredefinedPaths(IList<IList<PathComponent.ISegment>> predefinedPaths)
			{
				// Requires an earlier LoadPredefinedPaths with a list that accepts Add. The new
				// paths are appended to that same list instance, and firstIdx is their starting
				// position in it.
				var firstIdx	= _predefinedPaths.Count;
				predefinedPaths.ForEach(l => _predefinedPaths.Add(l));
				_ConnectNewPaths(predefinedPaths, firstIdx);
			}

            internal void DetachPredefinedPaths(Boolean updateMesh = true)
			{
				if (_canvas != null)
				{
					// Takes a copy and empties the set before notifying the canvas, so each stored
					// pair is reported once as removed. _indexToPath is not touched here.
					var connections = _connections.ToList();
					_connections.Clear();
					for (int i = 0, count = connections.Count; i < count; i++)
					{
						int idx1;
						int idx2;
						_SplitIndexes(connections[i], out idx1, out idx2);
						_canvas.RoutesConnectionRemoved(idx1, idx2, updateMesh);
					}
				}
			}
			/// <summary>
			/// Removes every path that has a segment owned by the given component. Walking from the
			/// end means RemoveAt only shifts entries already visited, and _RemoveLookupIndex
			/// renumbers the lookup entries to match. The tiles where each removed path starts and
			/// ends are collected, and any connection whose second half (the self side of the pair)
			/// is one of them is dropped.
			/// </summary>
			internal void ClearPredefinedPathsFor(PathComponent path, Boolean updateMesh = true)
			{
				var refresh = false;
				var ids		= new HashSet<int>();
				for (int i = _predefinedPaths.Count - 1; i >= 0; i--)
					{
						var list = _predefinedPaths[i];
						if (list.Any(s => s.Owner == path))
						{
							refresh = true;
							_predefinedPaths.RemoveAt(i);
							_RemoveLookupIndex(i);
							int id1;
							if (_CalcPathGridIndex(list.First().StartInfo.selfPos, out id1))
							{
								ids.Add(id1);
							}
							int id2;
							if (_CalcPathGridIndex(list.Last().EndInfo.selfPos, out id2))
							{
								ids.Add(id2);
							}
						}
					}
				if (refresh)
				{					
					var connections = _connections.ToList();
					for (int i = 0, count = connections.Count; i < count; i++)
					{
						int idx1;
						int idx2;
						_SplitIndexes(connections[i], out idx1, out idx2);
						if (ids.Contains(idx2))
						{
							_connections.Remove(connections[i]);
							_canvas.RoutesConnectionRemoved(idx1, idx2, updateMesh);
						}
					}
				}
			}
			/// <summary>
			/// Keeps _indexToPath aligned with _predefinedPaths after a RemoveAt: removing path 2
			/// drops the entries for 2, renumbers 3 to 2 and 5 to 4. The keys are copied first
			/// because the dictionary is modified inside the loop.
			/// </summary>
			private void			_RemoveLookupIndex(Int32 pathIdx)
			{
				foreach (var key in _indexToPath.Keys.ToList())
				{
					var entry	= _indexToPath[key];
					if (entry.Item1 == pathIdx)
					{
						_indexToPath.Remove(key);
					}
					else if (entry.Item1 > pathIdx)
					{
						_indexToPath[key]	= new Tuple<int, EDirection>(entry.Item1 - 1, entry.Item2);
					}
				}
			}
			/// <summary>
			/// Order-sensitive: the pair is (neighbour tile, path end tile), as _ConnectNewPaths
			/// stores it.
			/// </summary>
			public Boolean			AreConnected(Int32 index1, Int32 index2)
			{
				return _connections.Contains(_CombineIndexes(index1, index2));
			}
			/// <summary>
			/// A predefined path is offered only if the target tile is on the canvas, the pair
			/// leads into a known path, and none of that path's segments is occupied; otherwise
			/// ppIdx is -1.
			/// </summary>
			private Boolean			_IsPredefinedPath(GroundComponent.CanvasCoords from, Int32 toGridX, Int32 toGridZ, out Int32 ppIdx)
			{
				if (_canvas.IsValid(toGridX, toGridZ))
				{
					var ids	= new Tuple<int, int>(from.Index, _canvas.ToIndex(toGridX, toGridZ));
					Tuple<Int32, EDirection>				tuple;
					IList<PathComponent.ISegment>		path;
					if (_indexToPath.TryGetValue(ids, out tuple)
						&& _predefinedPaths.TryGet(tuple.Item1, out path)
						&& path.None(s => s.IsOccupied()))
					{
						ppIdx	= tuple.Item1;
						return true;
					}
				}
				ppIdx		= -1;
				return false;
			}

			/// <summary>
			/// Chooses the next tile from coords for a vehicle heading d. The four MOVEMENTS rows
			/// for d start at d * EManoeuvre.COUNT in the order straight, right, left, U-turn, so
			/// the manoeuvre comes from the row, not from its position. With no reachable
			/// neighbour, coords, d and m come back unchanged and ppIdx stays -1.
			/// </summary>
			private GroundComponent.CanvasCoords	_FindNext(GroundComponent.CanvasCoords coords, ref EDirection d, ref EManoeuvre m, out Int32 ppIdx)
			{
				var				startIdx	= (Int32)d * (int)EManoeuvre.COUNT;
				var				weights		= new List<GoodPathMove>((int)EManoeuvre.COUNT);
				var				sumWeights	= 0;
				ppIdx						= -1;
				for (int i = startIdx, count = i + (int)EManoeuvre.COUNT; i < count; i++)
				{
					var	move		= MOVEMENTS[i];

					Int32 ppIdxTest	= -1;
					if(_AreConnected(coords.X, coords.Z, coords.X + move.x, coords.Z + move.z)
						|| _IsPredefinedPath(coords, coords.X + move.x, coords.Z + move.z, out ppIdxTest))
					{
						var moveWeight	= move.weight;
						// Entering a predefined path uses a road weight of 100 instead of the
						// tile's own weight.
						var roadWeight	= ppIdxTest != -1 ? 100 : _GetRoadWeightFast(coords.X + move.x, coords.Z + move.z);
						// Any zero weight zeroes the whole move, and U-turn rows have weight 0. On
						// a tile of weight 10, going straight scores 60 and a right turn scores
						// 35.
						var finalWeight	= moveWeight <= 0 || roadWeight <= 0 ? 0 : moveWeight + roadWeight;
						sumWeights	   += finalWeight;
						weights.Add(new GoodPathMove()
						{
							move	= move,
							ppIdx	= ppIdxTest,
							weight	= finalWeight,
						});
					}
				}
				if (weights.Count > 0)
				{
					GoodPathMove	selected	= null;
					// With one candidate, or with only zero weights, the first candidate is taken;
					// a dead end therefore ends in a U-turn, because that is the only move left.
					if(weights.Count == 1 || sumWeights == 0)
					{
						selected	= weights[0];
					}
					else
					{
						// Weighted draw: with weights 60 and 35 the sum is 95. A roll of 70 is not
						// below 60, becomes 10 after subtraction, and picks the right turn. A
						// zero-weight entry can never be picked here, because the roll is never
						// below 0.
						var	idx		= new FastRandom().Next(sumWeights);
						for (int i = 0, count = weights.Count; i < count; i++)
						{
							if(idx < weights[i].weight)
							{
								selected	= weights[i];
								break;
							}
							idx		-= weights[i].weight;
						}
					}

					coords	= new GroundComponent.CanvasCoords(_canvas, coords.X + selected.move.x, coords.Z + selected.move.z, true);
					d		= selected.move.dir;
					m		= selected.move.man;
					ppIdx	= selected.ppIdx;
				}

				return coords;
			}

			/// <summary>
			/// Builds a route from p. Each iteration appends the current step, asks _FindNext for
			/// the next one, and writes the chosen manoeuvre back onto the step just added, so a
			/// step's man says how it is left. When the move enters a predefined path, all of its
			/// segments are appended as SPECIAL steps and the walk resumes straight ahead from the
			/// path's exit neighbour. again forces one more regular step after a splice, so the
			/// route ends on a regular step, not on a segment.
			/// </summary>
			private Path			_CalcPath(MapComponent.Position p, EDirection d, EManoeuvre m)
			{
				var						path	= new Path();
				
				var						coords	= new GroundComponent.CanvasCoords(_canvas, p);
				Boolean					again	= false;
				while ( path.Count < PATH_LENGTH || again == true)
				{
					var	pv	= new PathVec()
					{
						owner	= this,
						coords	= coords,
						dir		= d,
						man		= m,
					};
					var		ppIdx	= -1;
					path.Push(pv);

					coords	= _FindNext(coords, ref d, ref m, out ppIdx);
					pv.man	= m;
					again	= false;
					if (ppIdx != -1)
					{
						var pathVec		= _predefinedPaths[ppIdx];
						for (int i = 0, count = pathVec.Count; i < count; i++)
						{
							var segment		= pathVec[i];
							var coordsTest	= new GroundComponent.CanvasCoords(_canvas, segment.StartInfo.selfPos);
							var pvTest	= new PathVec()
							{
								owner		= this,
								coords		= coordsTest,
								dir			= segment.StartInfo.dir,
								man			= EManoeuvre.SPECIAL,
								pathIdx		= ppIdx,
								segmentIdx	= i,
							};
							path.Push(pvTest);
						}
						// The last pushed entry is the path's final segment, so its segmentIdx
						// points at the segment whose exit is used next.
						var lastVec		= path.Last;
						var lastSeg		= pathVec[lastVec.segmentIdx];
						coords			= new GroundComponent.CanvasCoords(_canvas, lastSeg.EndInfo.neighbourPos);
						d				= lastSeg.EndInfo.dir;
						m				= EManoeuvre.Straight;
						again			= true;
					}
				}


				return path;
			}

			internal Path			CalcPath(MapComponent.Position p)
			{
				// Starts with a fixed NorthEast heading, then copies the second step's heading
				// onto the first, so the vehicle faces the way it will actually drive.
				var path	= _CalcPath(p, EDirection.NorthEast, EManoeuvre.Straight);
				path.First.dir	= path.Second.dir;
				return path;
			}

			internal Path			CalcPath(PathVec pathVec)
			{
				// Continues from an existing step, keeping its heading and manoeuvre as the
				// starting state.
				return _CalcPath(pathVec.ToPos(), pathVec.dir, pathVec.man);
			}

			internal Path			CalcPath(Path path)
			{
				// Rebuilds from the route's current head.
				return CalcPath(path.First);
			}

			/// <summary>
			/// Picks a random drivable tile that has at least one two-way connection to a drivable
			/// neighbour and returns its position, or null when the canvas has none. A new Random
			/// is created when none is passed.
			/// </summary>
			internal MapComponent.Position FindPosition(Random rng = null)
			{
				var available	= new List<int>();
				for (int i = 0, count = _connInfo.Length; i < count; i++)
				{
					if (_IsRoadFast(i))
					{
						int gridX;
						int gridZ;
						_canvas.ToCoords(i, out gridX, out gridZ);
						bool xp = _IsRoadSafe(gridX + 1, gridZ    );
						bool xn = _IsRoadSafe(gridX - 1, gridZ    );
						bool zp = _IsRoadSafe(gridX    , gridZ + 1);
						bool zn = _IsRoadSafe(gridX    , gridZ - 1);					
						if (xp || xn || zp || zn)
						{
							var tile	= _canvas.LoadTile(gridX, gridZ);

							var routable = (xp && tile.L1ConnXPos && _canvas.LoadTile(gridX + 1, gridZ).L1ConnXNeg)
										|| (xn && tile.L1ConnXNeg && _canvas.LoadTile(gridX - 1, gridZ).L1ConnXPos)
										|| (zp && tile.L1ConnZPos && _canvas.LoadTile(gridX, gridZ + 1).L1ConnZNeg)
										|| (zn && tile.L1ConnZNeg && _canvas.LoadTile(gridX, gridZ - 1).L1ConnZPos);

							if (routable)
							{
								available.Add(i);
							}
						}
					}
				}
				if (available.Count > 0)
				{
					rng				= rng ?? new Random();
					var idx			= available[rng.Next(available.Count)];
					int gridX;
					int gridZ;
					_canvas.ToCoords(idx, out gridX, out gridZ);
					return _canvas.ToPosition(gridX, gridZ);
				}
				return null;
			}

			internal Boolean		EnterPath(Vehicle v, PathVec pv, Boolean isResevation)
			{
				float speedLimit;
				return EnterPath(v, pv, isResevation, out speedLimit);
			}

			/// <summary>
			/// checks if vehicle can enter path
			/// </summary>
			internal Boolean		EnterPath(Vehicle v, PathVec pv, Boolean isReservation, out Single speedLimit)
			{
				// Predefined steps always accept the vehicle, since segment occupancy was already
				// checked by _IsPredefinedPath when the route was built; only a real entry, not a
				// reservation, calls the segment's Enter. Plain tiles go through the two-slot
				// reservation word. speedLimit starts at 1.
				speedLimit	= 1f;
				if (pv.IsPredefined == true)
				{
					if (isReservation == false)
					{
						pv.EnterPPath();
					}
					return true;
				}
				return _TrySetVehicle(pv.coords.Index, v, isReservation, ref speedLimit);
			}
			/// <summary>
			/// Predefined steps exit and free their segment; plain steps release the vehicle's slot
			/// on the tile and return false when it held none.
			/// </summary>
			internal Boolean		ExitPath(Vehicle v, PathVec pv)
			{
				if (pv.IsPredefined == true)
				{
					pv.ExitPPath();
					pv.FreePPath();
					return true;
				}
				return _TryClearVehicle(pv.coords.Index, v);
			}
			#endregion Methods (Paths)

			#region Methods (Data)

            public override String ToString() => $"Routes={_canvas?.areaId}";
			

			#endregion Methods (Data)

			#region Methods (Debug)

			private void			_DEBUG_UpdateTileText(Int32 tileIdx)
		    {
		    }

			#endregion Methods (Debug)

			#region Fields

			private TrafficComponent						_owner;
			private GroundComponent.Canvas					_canvas;
			/// <summary>
			/// One EConnectionInfo per canvas tile, fixed after construction.
			/// </summary>
			private EConnectionInfo[]						_connInfo;
			/// <summary>
			/// One two-slot reservation word per canvas tile, starting at R_CLEAR.
			/// </summary>
			private UInt16[]								_reservInfo;
			private Int32									_cardinality;
			private IList<IList<PathComponent.ISegment>>	_predefinedPaths;
			private LookupTable								_indexToPath	= new LookupTable();
			/// <summary>
			/// Connection pairs packed by _CombineIndexes, kept so they can be reported as removed
			/// to the canvas later.
			/// </summary>
			private HashSet<UInt64>							_connections	= new HashSet<UInt64>();

			#endregion Fields

			#region Fields (Static)

			/// <summary>
			/// Sixteen moves in four blocks of four, one block per EDirection value in the order
			/// NorthWest, NorthEast, SouthWest, SouthEast. Inside each block the rows are straight,
			/// right turn, left turn, U-turn; for NorthWest, straight is x+1 and the U-turn is x-1.
			/// </summary>
			private static readonly PathMove[]	MOVEMENTS					= new PathMove[]
			{
				new PathMove()
				{
					x		= +1,
					z		=  0,
					dir		= EDirection.NorthWest,
					weight	= 50,
					man		= EManoeuvre.Straight,
				},
				new PathMove()
				{
					x		=  0,
					z		= +1,
					dir		= EDirection.NorthEast,
					weight	= 25,
					man		= EManoeuvre.RightTurn,
				},
				new PathMove()
				{
					x		=  0,
					z		= -1,
					dir		= EDirection.SouthWest,
					weight	= 25,
					man		= EManoeuvre.LeftTurn,
				},
				new PathMove()
				{
					x		= -1,
					z		=  0,
					dir		= EDirection.SouthEast,
					weight	= 0, // 0 for not chosing U_TURN
					man		= EManoeuvre.UTurn,
				},
				new PathMove()
				{
					x		=  0,
					z		= +1,
					dir		= EDirection.NorthEast,
					weight	= 50,
					man		= EManoeuvre.Straight,
				},
				new PathMove()
				{
					x		= -1,
					z		=  0,
					dir		= EDirection.SouthEast,
					weight	= 25,
					man		= EManoeuvre.RightTurn,
				},
				new PathMove()
				{
					x		= +1,
					z		=  0,
					dir		= EDirection.NorthWest,
					weight	= 25,
					man		= EManoeuvre.LeftTurn,
				},
				new PathMove()
				{
					x		=  0,
					z		= -1,
					dir		= EDirection.SouthWest,
					weight	= 0, // 0 for not chosing U_TURN
					man		= EManoeuvre.UTurn,
				},
				new PathMove()
				{
					x		=  0,
					z		= -1,
					dir		= EDirection.SouthWest,
					weight	= 50,
					man		= EManoeuvre.Straight,
				},
				new PathMove()
				{
					x		= +1,
					z		=  0,
					dir		= EDirection.NorthWest,
					weight	= 25,
					man		= EManoeuvre.RightTurn,
				},
				new PathMove()
				{
					x		= -1,
					z		=  0,
					dir		= EDirection.SouthEast,
					weight	= 25,
					man		= EManoeuvre.LeftTurn,
				},
				new PathMove()
				{
					x		=  0,
					z		= +1,
					dir		= EDirection.NorthEast,
					weight	= 0, // 0 for not chosing U_TURN
					man		= EManoeuvre.UTurn,
				},
				new PathMove()
				{
					x		= -1,
					z		=  0,
					dir		= EDirection.SouthEast,
					weight	= 50,
					man		= EManoeuvre.Straight,
				},
				new PathMove()
				{
					x		=  0,
					z		= -1,
					dir		= EDirection.SouthWest,
					weight	= 25,
					man		= EManoeuvre.RightTurn,
				},
				new PathMove()
				{
					x		=  0,
					z		= +1,
					dir		= EDirection.NorthEast,
					weight	= 25,
					man		= EManoeuvre.LeftTurn,
				},
				new PathMove()
				{
					x		= +1,
					z		=  0,
					dir		= EDirection.NorthWest,
					weight	= 0, // 0 for not chosing U_TURN
					man		= EManoeuvre.UTurn,
				},
			};

			#endregion Fields (Static)
        }

		#endregion Type Vec
	}
}
