/*
 * Tracks which buildings stand on a grid-based zone map and decides where new ones may be placed,
 * moved or rotated. Position and Area turn world-space Vector3 values into integer grid cells by
 * dividing by SCALING, so one world unit spans two cells, and Region groups several Areas under
 * one bounding box. The active map areas registered through AddActiveArea and RemoveActiveArea set
 * the playable bounds. Each placement check combines those bounds, the ground's own test and
 * overlap with the buildings already listed. Adding and removing buildings and paying for
 * obstructions go through the inventory, whose callbacks commit the change to the building list
 * and then raise the static events that let path-like buildings reconnect to their neighbours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Graphics.VFX;
using Game.Components.PlayerProfile;
using Game.Components.Util;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Components.Map
{
	/// <summary>
	/// The Map component is in charge of holding both the buildings and the state of the current zone.
	/// Zones contain many playable areas. This leads to the complex understanding of where building can
	/// be placed.
	/// </summary>
	[Component("Level/", true)]
	public class MapComponent : GameComponent, IFastAccess
	{
        /// <summary>
        /// Receives this instance in OnPostStart and drops it in OnStop, so the loader only refers
        /// to a map between those two calls.
        /// </summary>
        public static readonly SafeLoader<MapComponent> SafeLoader = new SafeLoader<MapComponent>();
		#region STRUCTS

        /// <summary>
        /// Directions follow the grid as _GetNeighbours probes it: North is the row before the
        /// building's minimum z, South the row past its maximum z, West the column before its
        /// minimum x and East the column past its maximum x.
        /// </summary>
        public enum EConnection
        {
            North,
            South,
            West,
            East
        }

        /// <summary>
        /// Integer grid coordinate. Float inputs are divided by SCALING before rounding, so a world
        /// value of 1.3 becomes 2.6 and then 2 with Floor, 3 with Ceiling and 3 with Standard.
        /// </summary>
        public class Position : IComparable
		{
            public enum RoundingMethod
            {
                Floor,
                Ceiling,
                Standard
            }

            public int x { get; set; }
			public int y { get; set; }
			public int z { get; set; }

            public Position()
            {
                x = y = z = 0;
            }
            
            public Position(int x_, int y_, int z_)
			{
                x = x_;
                y = y_;
                z = z_;
			}

            /// <summary>
            /// Copies the three values, so later changes to other do not reach this instance.
            /// </summary>
            public Position(Position other)
            {
                FromOther(other);
            }

            public Position(float x_, float y_, float z_, RoundingMethod rm)
            {
                SetFromFloats(x_, y_, z_, rm);
            }

            public Position(Vector3 other, RoundingMethod rm)
            {
                FromVector(other, rm);
            }

            public void FromOther(Position other)
            {
                x = other.x;
                y = other.y;
                z = other.z;
            }

            public void SetFromFloats(float x_, float y_, float z_, RoundingMethod rm)
            {
                switch (rm)
                {
                    case RoundingMethod.Floor:
                        x = (int)Math.Floor(x_ / SCALING);
                        y = (int)Math.Floor(y_ / SCALING);
                        z = (int)Math.Floor(z_ / SCALING);
                        break;
                    case RoundingMethod.Ceiling:
                        x = (int)Math.Ceiling(x_ / SCALING);
                        y = (int)Math.Ceiling(y_ / SCALING);
                        z = (int)Math.Ceiling(z_ / SCALING);
                        break;
                    // Math.Round sends halves to the nearest even number, so a world value of 1.25
                    // gives 2.5 and then cell 2, while 1.75 gives 3.5 and then cell 4.
                    case RoundingMethod.Standard:
                        x = (int)Math.Round(x_ / SCALING);
                        y = (int)Math.Round(y_ / SCALING);
                        z = (int)Math.Round(z_ / SCALING);
                        break;
                }
            }

            /// <summary>
            /// Always starts from a fresh Position, so the result shares nothing with the caller.
            /// </summary>
            public static Position GetFromFloats(float x_, float y_, float z_, RoundingMethod rm)
            {
                Position res = new Position();
                res.SetFromFloats(x_, y_, z_, rm);
                return res;
            }

            public void FromVector(Vector3 v, RoundingMethod rm)
            {
                SetFromFloats(v.X, v.Y, v.Z, rm);
            }

            /// <summary>
            /// Compares the three coordinates only. It does not override object.Equals, so
            /// collections still compare Position instances by reference.
            /// </summary>
            public bool Equals(Position b)
            {
                return x == b.x && y == b.y && z == b.z;
            }

            /// <summary>
            /// Works axis by axis and returns a new instance: (1,5,2) with (3,0,4) gives (1,0,2).
            /// Max mirrors it, giving (3,5,4).
            /// </summary>
            public Position Min(Position other)
            {
                return new Position(Math.Min(x, other.x), Math.Min(y, other.y), Math.Min(z, other.z));
            }

            public Position Max(Position other)
            {
                return new Position(Math.Max(x, other.x), Math.Max(y, other.y), Math.Max(z, other.z));
            }

            public (int, int, int) ToTuple() => (x, y, z);
            
            /// <summary>
            /// Orders by z first, then y, then x, so (5,0,1) sorts before (0,0,2). Any argument
            /// that is not a Position, null included, throws ArgumentException.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is Position otherPosition)
                {
                    return z != otherPosition.z ? 
                        z - otherPosition.z : 
                        y != otherPosition.y ? 
                            y - otherPosition.y : 
                            x - otherPosition.x;
                }
                
                throw new ArgumentException();
            }

            public override string ToString()
            {
                return $"<{x}, {y}, {z}>";
            }

            public static readonly Position Zero = new Position();
        }

        /// <summary>
        /// Reuses Position's fields as Width = x, Height = y and Depth = z. Every setter clamps to
        /// at least 1, so new Dimensions(0, 3) yields width 1, depth 3 and height 1.
        /// </summary>
        public class Dimensions : Position
		{
            public int Width { get { return x; } set { x = Math.Max(value, 1); } }
            public int Depth { get { return z; } set { z = Math.Max(value, 1); } }
            public int Height { get { return y; } set { y = Math.Max(value, 1); } }

            public Dimensions(int width, int depth, int height = 1)
			{
                Width = width;
                Depth = depth;
                Height = height;
            }

            /// <summary>
            /// An Area whose minimum and maximum y are equal has height 0, which the Height setter
            /// raises to 1 here.
            /// </summary>
            public Dimensions(Area area) : this(area.Width, area.Depth, area.Height)
            {
            }

            /// <summary>
            /// Swaps footprint width and depth for a quarter turn. Height is left as it is.
            /// </summary>
            public void Rotate()
			{
                int tmp = Width;
                Width = Depth;
                Depth = tmp;
			}

            /// <summary>
            /// Prints in x, y, z order, which is width, height, depth.
            /// </summary>
            public override string ToString() => $"<{Width}, {Height}, {Depth}>";
		}

        /// <summary>
        /// Axis-aligned box of grid cells stored as two corners, with each size taken as max minus
        /// min. An area from (0,0,0) to (2,0,3) is 2 wide, 3 deep and 0 high, and most placement
        /// code builds such flat areas.
        /// </summary>
        public class Area
        {
            public enum EOrigin
			{
                PosXPosZ,
                PosXNegZ,
                NegXNegZ,
                NegXPosZ,
                WorldOrigin = NegXPosZ,
                SpriteOrigin = PosXPosZ
            }

            private int SizeX => _max.x - _min.x;
            private int SizeY => _max.y - _min.y;
            private int SizeZ => _max.z - _min.z;
            public Position MinBounds { get => _min; set => _min = value; }
            public Position MaxBounds { get => _max; set => _max = value; }
            public int Width => SizeX;
            public int Depth => SizeZ;
            public int Height => SizeY;
            public int Volume => Width * Depth * Height;

            /// <summary>
            /// Only the two corners carry the Serialize attribute; LocalOrigin does not.
            /// </summary>
            [Serialize]
            private Position _min = new Position();
            [Serialize]
            private Position _max = new Position();
            /// <summary>
            /// Selects which corner the From* methods treat as the given position. It defaults to
            /// NegXPosZ, the same value as WorldOrigin.
            /// </summary>
            public EOrigin LocalOrigin = EOrigin.NegXPosZ;

            public Area()
			{
			}

            public Area(Area other)
			{
                FromOther(other);
			}

            /// <summary>
            /// Builds the single cell that ends at pos. For example, pos (3,0,5) gives min (2,-1,4)
            /// and max (3,0,5).
            /// </summary>
            public Area(Position pos, EOrigin localOrigin = EOrigin.NegXPosZ) : this(pos.x - 1, pos.y - 1, pos.z - 1, pos.x, pos.y, pos.z, localOrigin)
			{

			}

            public Area(int minX, int minY, int minZ, int maxX, int maxY, int maxZ, EOrigin localOrigin = EOrigin.NegXPosZ)
            {
                LocalOrigin = localOrigin;
                _min.x = minX;
                _min.y = minY;
                _min.z = minZ;
                _max.x = maxX;
                _max.y = maxY;
                _max.z = maxZ;
            }
            
            /// <summary>
            /// The numCellY argument is handed on as the number of cells along z.
            /// </summary>
            public Area(Vector3 pos, int numCellX, int numCellY, EOrigin localOrigin = EOrigin.NegXPosZ)
            {
                LocalOrigin = localOrigin;
                FromGridMesh(pos, numCellX, numCellY);
            }
            
            public Area(Vector3 pos, Dimensions dim, EOrigin localOrigin = EOrigin.NegXPosZ)
            {
                LocalOrigin = localOrigin;
                FromPositionAndDimensions(pos, dim);
            }

            public Area(AxisBox3 box, EOrigin localOrigin = EOrigin.NegXPosZ)
            {
                LocalOrigin = localOrigin;
                FromBox(box);
            }

            /// <summary>
            /// Copies values into the existing corner objects, so anyone holding those corners sees
            /// the new bounds.
            /// </summary>
            public void FromOther(Area other)
			{
                LocalOrigin = other.LocalOrigin;

                _min.FromOther(other._min);
                _max.FromOther(other._max);
            }

            /// <summary>
            /// When pos lies within 0.1 world units of a grid point (squared distance at most
            /// 0.01), the rounded cell becomes the anchor corner. Otherwise floor or ceiling,
            /// chosen by origin, picks the cell the point falls into. The sizeY value is never
            /// used, and corner y is 0 except where a computed corner is stored unchanged.
            /// </summary>
            public void FromPositionAndDimensions(Vector3 pos, Dimensions dim)
            {
                var centered = Position.GetFromFloats(pos.X, pos.Y, pos.Z, Position.RoundingMethod.Standard);
                var ceil = Position.GetFromFloats(pos.X, pos.Y, pos.Z, Position.RoundingMethod.Ceiling);
                var ceilUp = Position.GetFromFloats(pos.X, pos.Y, pos.Z - SCALING, Position.RoundingMethod.Ceiling);
                var floorDown = Position.GetFromFloats(pos.X, pos.Y, pos.Z + SCALING, Position.RoundingMethod.Floor);
                var floor = Position.GetFromFloats(pos.X, pos.Y, pos.Z, Position.RoundingMethod.Floor);

                int sizeX = dim.x;
                int sizeY = dim.y;
                int sizeZ = dim.z;
                // Worked example for PosXPosZ with a 2x3 footprint. Pos (1.0, 0, 2.0) sits exactly
                // on cell (2,0,4), so max is (2,0,4) and min is (0,0,1). Pos (1.2, 0, 2.2) scales
                // to (2.4, 0, 4.4), which rounds back to (1,0,2), 0.08 away squared. Ceiling
                // therefore gives max (3,0,5) and min (1,0,2).
                if ((Pos2Vec(centered) - new Vector3(pos.X, pos.Y, pos.Z)).LengthSq <= 0.01f)
				{
                    switch (LocalOrigin)
                    {
                        case EOrigin.PosXPosZ:
                            _max = centered;
                            _min = new Position(centered.x - sizeX, 0, centered.z - sizeZ);
                            break;
                        case EOrigin.NegXPosZ:
                            _max = new Position(centered.x + sizeX, 0, centered.z);
                            _min = new Position(centered.x, 0, centered.z - sizeZ);
                            break;
                        case EOrigin.NegXNegZ:
                            _max = new Position(centered.x + sizeX, 0, centered.z + sizeZ);
                            _min = centered;
                            break;
                        case EOrigin.PosXNegZ:
                            _max = new Position(centered.x, 0, centered.z + sizeZ);
                            _min = new Position(centered.x - sizeX, 0, centered.z);
                            break;
                    }
                }
				else
				{
                    switch (LocalOrigin)
                    {
                        case EOrigin.PosXPosZ:
                            _max = ceil;
                            _min = new Position(ceil.x - sizeX, 0, ceil.z - sizeZ);
                            break;
                        case EOrigin.NegXPosZ:
                            _max = new Position(floorDown.x + sizeX, 0, floorDown.z);
                            _min = new Position(floorDown.x, 0, floorDown.z - sizeZ);
                            break;
                        case EOrigin.NegXNegZ:
                            _max = floor;
                            _min = new Position(floor.x + sizeX, 0, floor.z + sizeZ);
                            break;
                        case EOrigin.PosXNegZ:
                            _max = new Position(ceilUp.x, 0, ceilUp.z + sizeZ);
                            _min = new Position(ceilUp.x - sizeX, 0, ceilUp.z);
                            break;
                    }
                }
            }

            /// <summary>
            /// Floors the minimum edge and ceils the maximum, so the cells always cover the whole
            /// box. For example, x from 0.3 to 0.9 becomes cells 0 to 2.
            /// </summary>
            public void FromBox(AxisBox3 box)
            {
                _min.SetFromFloats(box.MinEdge.X, box.MinEdge.Y, box.MinEdge.Z, Position.RoundingMethod.Floor);
                _max.SetFromFloats(box.MaxEdge.X, box.MaxEdge.Y, box.MaxEdge.Z, Position.RoundingMethod.Ceiling);
            }

            /// <summary>
            /// Anchors on the ceiling cell of pos every time, without the near-grid-point test that
            /// FromPositionAndDimensions makes. The y of both corners is 0.
            /// </summary>
            public void FromGridMesh(Vector3 pos, int numCellX, int numCellZ)
            {
                var eval_x = (int)Math.Ceiling(pos.X / SCALING);
                var eval_z = (int)Math.Ceiling(pos.Z / SCALING);

                switch (LocalOrigin)
                {
                    case EOrigin.PosXPosZ:
                        _max = new Position(eval_x, 0, eval_z);
                        _min = new Position(eval_x - numCellX, 0, eval_z - numCellZ);
                        break;
                    case EOrigin.NegXPosZ:
                        _max = new Position(eval_x + numCellX, 0, eval_z);
                        _min = new Position(eval_x, 0, eval_z - numCellZ);
                        break;
                    case EOrigin.NegXNegZ:
                        _max = new Position(eval_x, 0, eval_z);
                        _min = new Position(eval_x + numCellX, 0, eval_z + numCellZ);
                        break;
                    case EOrigin.PosXNegZ:
                        _max = new Position(eval_x, 0, eval_z + numCellZ);
                        _min = new Position(eval_x - numCellX, 0, eval_z);
                        break;
                }
            }

            /// <summary>
            /// Shifts both corners by the same amount, so the size is preserved. The corner objects
            /// are edited in place.
            /// </summary>
            public void MoveBy(int x, int y, int z)
			{
                _min.x += x;
                _min.y += y;
                _min.z += z;
                _max.x += x;
                _max.y += y;
                _max.z += z;
			}

            /// <summary>
            /// Re-anchors at v, keeping the current width and depth. Dimensions clamps each to at
            /// least 1, so a zero-width area comes out one cell wide.
            /// </summary>
            public void MoveTo(Vector3 v, EOrigin desiredCorner = EOrigin.NegXPosZ)
            {
                LocalOrigin = desiredCorner;
                FromPositionAndDimensions(v, new Dimensions(this));
            }

            /// <summary>
            /// Converts the chosen grid corner to world units with Pos2Vec. For example, corner
            /// (3,0,5) becomes (1.5, 0, 2.5).
            /// </summary>
            public Vector3 GetPositionVec(EOrigin desiredCorner = EOrigin.NegXPosZ)
			{
                var pos = GetPosition(desiredCorner);
                return Pos2Vec(pos);
			}

            /// <summary>
            /// Midpoint of the two corners in world units. Min (0,0,0) and max (2,0,4) give (0.5,
            /// 0, 1.0).
            /// </summary>
            public Vector3 GetCenteredPositionVec()
			{
                var vmin = Pos2Vec(_min);
                var vmax = Pos2Vec(_max);
                return (vmax - vmin) * 0.5f + vmin;
			}

            /// <summary>
            /// PosXPosZ and NegXNegZ return the stored corner objects themselves, so changing the
            /// result changes the area. The other two corners are built fresh with y 0, and any
            /// other value gives the origin.
            /// </summary>
            public Position GetPosition(EOrigin desiredCorner = EOrigin.NegXPosZ)
			{
                switch (desiredCorner)
				{
                    case EOrigin.PosXPosZ:
                        return _max;
                    case EOrigin.NegXPosZ:
                        return new Position(_min.x, 0, _max.z);
                    case EOrigin.NegXNegZ:
                        return _min;
                    case EOrigin.PosXNegZ:
                        return new Position(_max.x, 0, _min.z);
                }
                return new Position(0, 0, 0);
			}

            public Dimensions GetDimensions()
			{
                return new Dimensions(Width, Depth, Height);
			}

            /// <summary>
            /// Lazily yields one 1x1x1 cell for each x,z column, all at the minimum y. A 2x3 area
            /// gives 6 cells, and an area with zero width or depth yields none.
            /// </summary>
            public IEnumerable<Area> GetSubAreas()
			{
                int yval = _min.y;
                for (int x = 0; x < SizeX; x++)
				{
                    int xval = _min.x + x;
                    for (int z = 0; z < SizeZ; z++)
					{
                        int zval = MinBounds.z + z;
                        yield return new Area(
                            xval,
                            yval,
                            zval,
                            xval + 1,
                            yval + 1,
                            zval + 1,
                            EOrigin.NegXPosZ
                        );
                    }
                }
            }

            /// <summary>
            /// Grows to the bounding box of both areas by assigning new corner objects rather than
            /// editing the old ones.
            /// </summary>
            public void Expand(Area other)
			{
                _min = _min.Min(other._min);
                _max = _max.Max(other._max);
			}

            /// <summary>
            /// Returns a copy grown by extensionSize on every side in x and z only. A 2x2 area
            /// extended by 1 becomes 4x4, and a negative value shrinks it.
            /// </summary>
            public Area ToExtended(int extensionSize)
			{
                Area result = new Area(this);
                result._min.x -= extensionSize;
                result._min.z -= extensionSize;
                result._max.x += extensionSize;
                result._max.z += extensionSize;

                return result;
            }

            /// <summary>
            /// On each of x and z where this area lies wholly past other, it moves so that it
            /// reaches one cell into other. With this min.x 10 and other max.x 5, sx is -6, leaving
            /// min.x at 4. Axes that already overlap are left alone, and y never changes.
            /// </summary>
            public void SnapTo(Area other)
			{
                int sx = 0;
                int sy = 0;
                int sz = 0;

                if (_min.x >= other._max.x)
                {
                    sx = other._max.x - _min.x - 1;
                }
                else if (_max.x <= other._min.x)
                {
                    sx = other._min.x - _max.x + 1;
                }
                if (_min.z >= other._max.z)
                {
                    sz = other._max.z - _min.z - 1;
                }
                else if (_max.z <= other._min.z)
                {
                    sz = other._min.z - _max.z + 1;
                }

                MoveBy(sx, sy, sz);
            }
            
            /// <summary>
            /// Requires all six corner values to be equal. LocalOrigin is not compared.
            /// </summary>
            public bool Matches(Area other)
			{
                return _min.x == other._min.x
                    && _min.y == other._min.y
                    && _min.z == other._min.z

                    && _max.x == other._max.x
                    && _max.y == other._max.y
                    && _max.z == other._max.z;
			}

            /// <summary>
            /// Half-open in x and z, and y is ignored. With min.x 0 and max.x 2, x values 0 and 1
            /// are inside and 2 is not.
            /// </summary>
            public bool Contains(Position position)
            {
                return (_min.x <= position.x && _min.z <= position.z && _max.x > position.x && _max.z > position.z);
            }
            
            /// <summary>
            /// Uses inclusive corners in x and z and ignores y, so an area contains itself and any
            /// area sharing its edges from inside.
            /// </summary>
            public bool Contains(Area other)
            {
                return (
                    _min.x <= other._min.x &&
                    _min.z <= other._min.z &&
                    _max.x >= other._max.x &&
                    _max.z >= other._max.z
                );
            }

            /// <summary>
            /// On each axis the ranges must overlap strictly, but when either area has zero size on
            /// that axis, touching edges also count. Two flat areas spanning y 0 to 0 therefore
            /// pass the y test, while two areas one cell wide that meet at x 2 do not overlap.
            /// </summary>
            public bool Overlaps(Area other)
            {
                return (
                    (
                        (_min.x < other._max.x || (_min.x <= other._max.x && (SizeX == 0 || other.SizeX == 0))) &&
                        (_min.y < other._max.y || (_min.y <= other._max.y && (SizeY == 0 || other.SizeY == 0))) &&
                        (_min.z < other._max.z || (_min.z <= other._max.z && (SizeZ == 0 || other.SizeZ == 0))) &&
                        (_max.x > other._min.x || (_max.x >= other._min.x && (SizeX == 0 || other.SizeX == 0))) &&
                        (_max.y > other._min.y || (_max.y >= other._min.y && (SizeY == 0 || other.SizeY == 0))) &&
                        (_max.z > other._min.z || (_max.z >= other._min.z && (SizeZ == 0 || other.SizeZ == 0)))
                    )
                );
            }

            /// <summary>
            /// Hashes the bounds text from ToString, so areas with equal corners get equal ids
            /// whatever their LocalOrigin.
            /// </summary>
            public int GetUniqueID() => ToString().ToHash32();
			
			public override string ToString() => $"<{_min.x}, {_min.y}, {_min.z}> - <{_max.x}, {_max.y}, {_max.z}>";
        }
        
        /// <summary>
        /// Union of areas kept as a list, together with one bounding area that Contains and
        /// Overlaps test first as a cheap rejection.
        /// </summary>
        public class Region
        {
            private List<Area> _areas = new List<Area>();
            private Area _globalArea = new Area();

            public Area GlobalArea => _globalArea;

            public Region()
			{
			}

            public Region(Region other)
            {
                FromOther(other);
            }

            public Region(IEnumerable<Area> areas)
			{
                FromList(areas);
			}

            /// <summary>
            /// Copies each area one by one, so later changes to other do not reach this region.
            /// </summary>
            public void FromOther(Region other)
            {
                _globalArea.FromOther(other._globalArea);
                _areas.Clear();
                _areas.Capacity = other._areas.Count;
                for (int i = 0, sz = other._areas.Count; i < sz; i++)
                {
                    _areas.Add(new Area(other._areas[i]));
                }
            }

            /// <summary>
            /// Stores the given Area objects themselves rather than copies. The global area starts
            /// as a copy of the first one and is widened by Expand for each further one. An empty
            /// sequence clears the list and resets the global area to the zero area.
            /// </summary>
            public void FromList(IEnumerable<Area> areas)
            {
                List<Area> areasList = areas.ToList();

                if (areasList.Count > 0)
                {
                    _areas.Capacity = areasList.Capacity;
                    _areas.Add(areasList[0]);
                    _globalArea.FromOther(areasList[0]);
                    for (int i = 1, sz = areasList.Count; i < sz; i++)
                    {
                        _areas.Add(areasList[i]);
                        _globalArea.Expand(areasList[i]);
                    }
                }
                else
                {
                    _areas.Clear();
                    _globalArea = new Area();
                }
            }
            
            /// <summary>
            /// The first area's bounds are copied into the global area, because expanding the
            /// default zero area would also pull in the origin.
            /// </summary>
            public void Add(Area area)
            {
                _areas.Add(area);
                if (_areas.Count > 1) 
                {
                    _globalArea.Expand(area);
                }
                else
                {
                    _globalArea.FromOther(area);
                }
            }

            /// <summary>
            /// Collects the unit cells of every stored area into one set, turning each area's lazy
            /// sequence into a list first.
            /// </summary>
            public IEnumerable<Area> GetSubAreas()
            {
                HashSet<Area> result = new HashSet<Area>();
                for (int i = 0, sz = _areas.Count; i < sz; i++)
                {
                    var area = _areas[i];
                    var subareas = area.GetSubAreas().ToList();
                    foreach (var subarea in subareas)
                    {
                        result.Add(subarea);
                    }
                }
                return result;
            }

            /// <summary>
            /// True only when a single stored area contains other entirely. An area that straddles
            /// two adjoining members fails, even though the region as a whole covers it.
            /// </summary>
            public bool Contains(Area other)
            {
                if (_globalArea.Contains(other))
                {
                    for (int i = 0, sz = _areas.Count; i < sz; i++)
                    {
                        if (_areas[i].Contains(other))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            
            /// <summary>
            /// True as soon as any stored area overlaps other, once the global box has passed the
            /// same test.
            /// </summary>
            public bool Overlaps(Area other)
            {
                if (_globalArea.Overlaps(other))
                {
                    for (int i = 0, sz = _areas.Count; i < sz; i++)
                    {
                        if (_areas[i].Overlaps(other))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The result of GetAreaState. Refusal by the ground is also reported as Occupied.
        /// </summary>
        public enum EAreaState
		{
            OutOfBound,
            Occupied,
            Unoccupied,
        }

        #endregion

        public delegate void OnBuildingModifiedHandler(MapComponent map, BuildingComponent building);
        /// <summary>
        /// The dictionary holds at most one building per direction, and when it comes from
        /// _GetNeighbours with onlySimilarPath, only buildings with the same data.
        /// </summary>
        public delegate void OnPathConnectedHandler(MapComponent map, BuildingComponent building, IDictionary<EConnection, BuildingComponent> neighbouringBuildings);

        /// <summary>
        /// Default number of rings that _GetPreviewArea searches around the requested spot.
        /// </summary>
        public const int BEST_LOCATION_RADIUS = 3;
		/// <summary>
		/// World units per grid cell. Positions are divided by it on the way in and multiplied by
		/// it on the way out.
		/// </summary>
		public const float SCALING = 0.5f;

        /// <summary>
        /// Map areas registered through AddActiveArea. Their Area and State decide what counts as
        /// in bound.
        /// </summary>
        private List<MapAreaComponent> _activeMapAreas = new List<MapAreaComponent>();
        /// <summary>
        /// Bounding box of every active area, rebuilt after each removal. It is the zero area when
        /// none are active.
        /// </summary>
        private Area _totalPlayableArea = new Area();
        /// <summary>
        /// Top-level buildings only. Sub-buildings are reached only through _GetAllBuildings, and
        /// every overlap check reads this list alone.
        /// </summary>
        private List<BuildingComponent> _buildings = new List<BuildingComponent>();

        /// <summary>
        /// True only while CreatePreview instantiates a template. AddBuilding turns away every call
        /// made in that window.
        /// </summary>
        private bool _creatingPreview = false;

        public bool HasPlayableAreas => _activeMapAreas.Count > 0;
        public Area PlayableArea => _totalPlayableArea;
        public IEnumerable<MapAreaComponent> ActiveAreas => _activeMapAreas;

        /// <summary>
        /// These events are static, so handlers hear from every map instance and must use the map
        /// argument to tell them apart.
        /// </summary>
        public static event OnPathConnectedHandler OnPathConnected;
        public static event OnBuildingModifiedHandler OnBuildingMoved;
        public static event OnBuildingModifiedHandler OnBuildingClaimed;
        public static event OnBuildingModifiedHandler OnBuildingRotated;

        #region PRIVATE_FUNCTIONS

        #region CELL_AREA_UTILS

        /// <summary>
        /// With no active areas there is no restriction and any area passes. Otherwise the area
        /// must lie in the total bounds, overlap no Blocked cell and fit wholly inside one
        /// Available cell. Blocked wins over Available, cells in other states are ignored, and
        /// spanning two adjoining Available cells is not enough.
        /// </summary>
        private bool _IsWithinPlayableArea(Area area)
        {
            if (HasPlayableAreas)
            {
                if (_totalPlayableArea.Contains(area))
                {
                    bool yesAvailable = false;
                    bool yesBlocked = false;
                    foreach (MapAreaComponent cell in _activeMapAreas)
                    {
                        switch(cell.State)
                        {
                            case MapAreaComponent.EState.Available:
                                yesAvailable |= cell.Area.Contains(area);
                                break;
                            case MapAreaComponent.EState.Blocked:
                                yesBlocked |= cell.Area.Overlaps(area);
                                break;
                        }
                    }
                    if (yesBlocked)
                    {
                        return false;
                    }
                    if (yesAvailable)
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Defers to the ground component when one exists; with no ground, every area is suitable.
        /// GetAreaState passes null building data here.
        /// </summary>
        private bool _IsAreaSuitableFor(Building buildingData, Area area)
		{
            return GameExt.GetGround(World)?.CanBuildAt(buildingData, area) ?? true;
        }

        /// <summary>
        /// Any overlapping top-level building counts, including the one being moved. The move and
        /// rotate checks filter the building itself out separately.
        /// </summary>
        private bool _IsAreaOccupied(Area area)
        {
            return _GetBuildingsInArea(area).Any();
        }

        #endregion
        
        /// <summary>
        /// The first area's bounds are copied rather than expanded into, since the default zero
        /// area would otherwise add the origin.
        /// </summary>
        internal void AddActiveArea(MapAreaComponent mapArea)
        {
            _activeMapAreas.Add(mapArea);
            if (_activeMapAreas.Count > 1)
            {
                _totalPlayableArea.Expand(mapArea.Area);
            }
            else
            {
                _totalPlayableArea.FromOther(mapArea.Area);
            }
        }

        /// <summary>
        /// A bounding box cannot shrink by one member, so the box is rebuilt from the remaining
        /// areas. Expanding again over the first one changes nothing. Removing the last area lifts
        /// every restriction, because HasPlayableAreas turns false.
        /// </summary>
        internal void RemoveActiveArea(MapAreaComponent mapArea)
        {
            _activeMapAreas.Remove(mapArea);
            if (_activeMapAreas.Count > 0)
            {
                _totalPlayableArea.FromOther(_activeMapAreas[0].Area);
                foreach (MapAreaComponent area in _activeMapAreas)
                {
                    _totalPlayableArea.Expand(area.Area);
                }
            }
            else
            {
                _totalPlayableArea = new Area();
            }
        }

        /// <summary>
        /// Checks bounds first, then ground, then buildings. Ground refusal and overlap both map to
        /// Occupied, so callers cannot tell them apart.
        /// </summary>
        public EAreaState GetAreaState(Area area)
        {
            if (!_IsWithinPlayableArea(area))
            {
                return EAreaState.OutOfBound;
            }
            if (!_IsAreaSuitableFor(null, area))
            {
                return EAreaState.Occupied;
            }
            if (_IsAreaOccupied(area))
            {
                return EAreaState.Occupied;
            }
            return EAreaState.Unoccupied;
        }

        /// <summary>
        /// Also true whenever no playable area is registered.
        /// </summary>
        public bool IsAreaInBound(Area area)
        {
            return _IsWithinPlayableArea(area);
        }

        /// <summary>
        /// Makes the same three checks that AddBuilding runs when checkPlayableArea is set, in the
        /// same order.
        /// </summary>
        private bool _IsValidForPreview(Building buildingData, Area area)
        {
            if (!_IsWithinPlayableArea(area))
            {
                return false;
            }
            if (!_IsAreaSuitableFor(buildingData, area))
            {
                return false;
            }
            if (_IsAreaOccupied(area))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the footprint at pos first and, failing that, walks square rings of growing radius
        /// around it. Null data gives null, and a negative maxRadius extends the search over the
        /// larger of the playable width and depth.
        /// </summary>
        private Area _GetPreviewArea(Building buildingData, Vector3 pos, int maxRadius = BEST_LOCATION_RADIUS)
        {
            if (buildingData == null)
            {
                return null;
            }
            if (maxRadius < 0)
            {
                maxRadius = Math.Max(_totalPlayableArea.Width, _totalPlayableArea.Depth);
            }
            Area area = new Area(pos, GetDimensions(buildingData), Area.EOrigin.PosXPosZ);
            if (_IsValidForPreview(buildingData, area))
            {
                return area;
            }
            Area tmpArea = new Area();
            // For radius r the walk starts at offset (-r,-r) and takes s = 2r+1 steps each along
            // +x, +z, -x and -z, testing before every step. For r = 1 it tries the border of
            // offsets -1 to 2 on both axes. The same tmpArea instance is moved and returned, and
            // null follows the last ring.
            for (int radius = 1; radius <= maxRadius; radius++)
            {
                int s = radius * 2 + 1;
                tmpArea.FromOther(area);
                tmpArea.MoveBy(-radius, 0, -radius);
            
                for (int i = 0; i < s; i++)
                {
                    if (_IsValidForPreview(buildingData, tmpArea))
                    {
                        return tmpArea;
                    }
                    tmpArea.MoveBy(1, 0, 0);
                }
                for (int i = 0; i < s; i++)
                {
                    if (_IsValidForPreview(buildingData, tmpArea))
                    {
                        return tmpArea;
                    }
                    tmpArea.MoveBy(0, 0, 1);
                }
                for (int i = 0; i < s; i++)
                {
                    if (_IsValidForPreview(buildingData, tmpArea))
                    {
                        return tmpArea;
                    }
                    tmpArea.MoveBy(-1, 0, 0);
                }
                for (int i = 0; i < s; i++)
                {
                    if (_IsValidForPreview(buildingData, tmpArea))
                    {
                        return tmpArea;
                    }
                    tmpArea.MoveBy(0, 0, -1);
                }
            }
            return null;
        }

        #region CONVERSION

        /// <summary>
        /// Floor is the default, so a world point maps to the cell that contains it: x 1.3 becomes
        /// 2.6 and then cell 2.
        /// </summary>
        public static Position Vec2Pos(Vector3 vec, Position.RoundingMethod rm = Position.RoundingMethod.Floor)
		{
            return new Position(vec, rm);
		}

        /// <summary>
        /// Multiplies each cell index by SCALING, so cell 3 becomes world 1.5.
        /// </summary>
        public static Vector3 Pos2Vec(Position pos)
		{
            return new Vector3(pos.x * SCALING, pos.y * SCALING, pos.z * SCALING);
        }

		#endregion

        /// <summary>
        /// Snaps to the maximum corner of a 1x1 cell. Point (1.05, 0, 1.05) lies within 0.1 of grid
        /// point (1, 0, 1) and stays there, while (1.2, 0, 1.2) is farther off and moves up to
        /// (1.5, 0, 1.5).
        /// </summary>
        public static Vector3 Snap(Vector3 vec)
		{
            var area = SnapToArea(vec);
            return area.GetPositionVec(Area.EOrigin.PosXPosZ);
        }

        public static Area SnapToArea(Vector3 vec)
		{
            return new Area(vec, new Dimensions(1, 1, 1), Area.EOrigin.PosXPosZ);
        }

        /// <summary>
        /// World size of a square footprint gridWidth cells across and one cell high. For example,
        /// 4 cells give (2, 0.5, 2).
        /// </summary>
        public static Vector3 GetDimensions(int gridWidth)
		{
            float half_width = gridWidth * SCALING;
            return new Vector3(half_width, SCALING, half_width);
		}

        public static Dimensions GetDimensions(int gridWidth, int gridDepth)
        {
            return new Dimensions(gridWidth, gridDepth);
        }

		/// <summary>
		/// Uses the data's grid size, whereas the BuildingComponent overload reads the instance's
		/// Width and Depth.
		/// </summary>
		public static Dimensions GetDimensions(Building buildingData)
		{
            return GetDimensions(buildingData.GridWidth, buildingData.GridDepth);
        }

		public static Dimensions GetDimensions(BuildingComponent building)
        {
            return GetDimensions(building.Width, building.Depth);
        }

        /// <summary>
        /// Uses a zero-size area at pos, so both bounds come out equal to that cell's world
        /// position.
        /// </summary>
        public static void GetBounds(Position pos, ref Vector3 minBound, ref Vector3 maxBound)
        {
            GetBounds(new Area(pos.x, pos.y, pos.z, pos.x, pos.y, pos.z, Area.EOrigin.NegXPosZ), ref minBound, ref maxBound);
        }

        public static void GetBounds(Area area, ref Vector3 minBound, ref Vector3 maxBound)
        {
            minBound = Pos2Vec(area.MinBounds);
            maxBound = Pos2Vec(area.MaxBounds);
        }

        /// <summary>
        /// Counts top-level obstructions per BuildingID with its last character removed, so ids
        /// that differ only in that final character are counted together.
        /// </summary>
        internal Dictionary<string, int> GetObstructionsCount()
        {
            return _buildings
                .Where(x => x is ObstructionComponent)
                .Select(x => x as ObstructionComponent)
                .ToLookup(x => x.BuildingID.Substring(0, x.BuildingID.Length - 1))
                .ToDictionary(x => x.Key, y => y.Count());
        }

        /// <summary>
        /// Breadth-first and lazy: every top-level building is yielded before the sub-buildings
        /// queued behind it, and deeper sub-buildings follow in turn.
        /// </summary>
        private IEnumerable<BuildingComponent> _GetAllBuildings()
		{
            if (_buildings != null && _buildings.Count > 0)
			{
                Queue<BuildingComponent> q = new Queue<BuildingComponent>(_buildings);
                while (q.Count > 0)
				{
                    BuildingComponent building = q.Dequeue();
                    q.EnqueueRange(building.SubBuildings);
                    yield return building;
                }
            }
        }

        /// <summary>
        /// Lazy scan of top-level buildings. The count is read once when enumeration starts, so the
        /// list should not shrink while a caller is still enumerating.
        /// </summary>
        private IEnumerable<BuildingComponent> _GetBuildingsInArea(Area area)
        {
            for (int i = 0, sz = _buildings.Count; i < sz; i++)
			{
                BuildingComponent building = _buildings[i];

                if (building.Area.Overlaps(area))
                {
                    yield return building;
                }
            }
        }

        /// <summary>
        /// Returns the first overlapping building in list order, or null when none overlaps.
        /// </summary>
        private BuildingComponent _GetBuildingInArea(Area area)
        {
            return _GetBuildingsInArea(area).FirstOrDefault();
        }
        
        /// <summary>
        /// Looks one tile outside each edge of the building. With onlySimilarPath only buildings of
        /// the same data count, and a building that does not connect has no neighbours. Each
        /// direction keeps one entry; a later building found on the same side replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<EConnection, BuildingComponent> _GetNeighbours(BuildingComponent building, bool onlySimilarPath)
        {
            Dictionary<EConnection, BuildingComponent> neighbours = new Dictionary<EConnection, BuildingComponent>();
            if (onlySimilarPath && !building.Data.IsConnecting)
            {
                return neighbours;
            }

            // Each probe is a zero-size strip one cell outside the edge, made for every column
            // from min.x to max.x inclusive. Because the probe has zero size, Overlaps also
            // accepts buildings that only touch it.
            for (int i = building.Area.MinBounds.x; i <= building.Area.MaxBounds.x; ++i)
            {
                Area north = new Area(i, building.Area.MinBounds.y, building.Area.MinBounds.z - 1, i, building.Area.MaxBounds.y, building.Area.MinBounds.z - 1, Area.EOrigin.NegXPosZ);
                Area south = new Area(i, building.Area.MinBounds.y, building.Area.MaxBounds.z + 1, i, building.Area.MaxBounds.y, building.Area.MaxBounds.z + 1, Area.EOrigin.NegXPosZ);

                BuildingComponent buildingAtNorth = _GetBuildingInArea(north);
                BuildingComponent buildingAtSouth = _GetBuildingInArea(south);

                if (buildingAtNorth != null && buildingAtNorth != building)
                {
                    if (!onlySimilarPath || building.Data == buildingAtNorth.Data)
                    {
                        neighbours[EConnection.North] = buildingAtNorth;
                    }
                }

                if (buildingAtSouth != null && buildingAtSouth != building)
                {
                    if (!onlySimilarPath || building.Data == buildingAtSouth.Data)
                    {
                        neighbours[EConnection.South] = buildingAtSouth;
                    }
                }
            }
            // Repeats the same probing along z for the west and east sides.
            for (int i = building.Area.MinBounds.z; i <= building.Area.MaxBounds.z; ++i)
            {
                Area west = new Area(building.Area.MinBounds.x - 1, building.Area.MinBounds.y, i, building.Area.MinBounds.x - 1, building.Area.MaxBounds.y, i, Area.EOrigin.NegXPosZ);
                Area east = new Area(building.Area.MaxBounds.x + 1, building.Area.MinBounds.y, i, building.Area.MaxBounds.x + 1, building.Area.MaxBounds.y, i, Area.EOrigin.NegXPosZ);

                BuildingComponent buildingAtWest = _GetBuildingInArea(west);
                BuildingComponent buildingAtEast = _GetBuildingInArea(east);

                if (buildingAtWest != null && buildingAtWest != building)
                {
                    if (!onlySimilarPath || building.Data == buildingAtWest.Data)
                    {
                        neighbours[EConnection.West] = buildingAtWest;
                    }
                }

                if (buildingAtEast != null && buildingAtEast != building)
                {
                    if (!onlySimilarPath || building.Data == buildingAtEast.Data)
                    {
                        neighbours[EConnection.East] = buildingAtEast;
                    }
                }
            }

            return neighbours;
        }

        /// <summary>
        /// Notifies the building itself first, then each building that was a neighbour before or
        /// after the change. The set ensures each one is notified only once.
        /// </summary>
        private void _UpdateNeighbours(BuildingComponent building, Dictionary<EConnection, BuildingComponent> oldNeighbours, Dictionary<EConnection, BuildingComponent> newNeighbours)
        {
            HashSet<BuildingComponent> neighbours = new HashSet<BuildingComponent>();
            foreach (var neighbour in oldNeighbours.Values)
            {
                neighbours.Add(neighbour);
            }

            foreach (var neighbour in newNeighbours.Values)
            {
                neighbours.Add(neighbour);
            }

            _UpdateNeighbouringPath(new List<BuildingComponent>() { building });
            _UpdateNeighbouringPath(neighbours);
        }

        /// <summary>
        /// Skips buildings that do not connect. Each connecting one gets a fresh lookup of
        /// same-data neighbours and its own OnPathConnected event.
        /// </summary>
        private void _UpdateNeighbouringPath(IEnumerable<BuildingComponent> buildings)
        {
            foreach (var building in buildings)
            {
                if (building.Data.IsConnecting)
                {
                    Dictionary<EConnection, BuildingComponent> newNeighbours = _GetNeighbours(building, true);
                    OnPathConnected?.Invoke(this, building, newNeighbours);
                }
            }
        }

		#endregion

		#region CONSTRUCTORS/DESTRUCTORS

        /// <summary>
        /// Publishes through SafeLoader only after the base start has run.
        /// </summary>
        public override void OnPostStart()
        {
            base.OnPostStart();
            SafeLoader.RaiseLoad(this);
        }

        /// <summary>
        /// Clears the loader entry and the active areas before the base stop. The building list and
        /// the playable bounds are kept.
        /// </summary>
        public override void OnStop()
		{
            SafeLoader.ClearInstance(this);
			_activeMapAreas.Clear();

			base.OnStop();
		}

        #endregion

		#region PUBLIC_FUNCTIONS

        /// <summary>
        /// With recurse, returns a lazy breadth-first walk that includes sub-buildings; without it,
        /// returns the live top-level list itself.
        /// </summary>
        public IEnumerable<BuildingComponent> GetBuildings(bool recurse = true)
		{
            return recurse ? _GetAllBuildings() : _buildings;
        }

        public IEnumerable<BuildingComponent> GetBuildingsInArea(Area area) => _GetBuildingsInArea(area);
        
        /// <summary>
        /// Returns false for immediate refusals. True means the placement was either done for free
        /// or handed to the inventory, whose callback decides the real outcome and reports it
        /// through InvokeClaimed and OnBuildingClaimed. Passing false for checkPlayableArea skips
        /// the bounds, ground and overlap tests.
        /// </summary>
        public bool AddBuilding(BuildingComponent building, Vector3 pos, bool freeOperation = false, bool checkPlayableArea = true)
        {
            if (building == null || building.Data == null)
			{
                return false;
            }
            // During CreatePreview this turns saving off for the player profile and this object,
            // and tells the building its claim failed. RemovePreview or a later successful
            // placement turns saving back on.
            if (_creatingPreview)
            {
                PlayerProfileComponent playerProfile = World.GetPlayerProfile();
				playerProfile?.DisableSave();

                GameObject.CanSave = false;
                building.InvokeClaimed(false);
                return false;
            }
            // The footprint is anchored with pos as its maximum corner.
            Area area = new Area(pos, GetDimensions(building), Area.EOrigin.PosXPosZ);
            if (checkPlayableArea)
            {
                if (!_IsWithinPlayableArea(area) || !_IsAreaSuitableFor(building.Data, area) || _IsAreaOccupied(area))
                {
                    building.InvokeClaimed(false);
                    return false;
                }
            }

            // Runs either at once or when the withdrawal finishes. On success the building is
            // listed and given its area, saving is re-enabled, and a connecting building sends
            // path events for itself and then its same-data neighbours. The claim event and
            // InvokeClaimed fire on failure too.
            InventoryComponent.SimpleOperationResultCallback cb = (bool success) =>
            {
                if (success)
                {
                    _buildings.Add(building);
                    building.SetMapOwner(this, area);

                    GameObject.CanSave = true;
                    PlayerProfileComponent playerProfile = World.GetPlayerProfile();
                    playerProfile?.EnableSave();

                    if (building.Data.IsConnecting)
                    {
                        Dictionary<EConnection, BuildingComponent> newNeighbours = _GetNeighbours(building, true);
                        OnPathConnected?.Invoke(this, building, newNeighbours);
                        
                        _UpdateNeighbouringPath(newNeighbours.Values);
                    }
                }
                OnBuildingClaimed?.Invoke(this, building);
                building.InvokeClaimed(success);
            };

            // Free placement never touches the inventory.
            if (freeOperation)
			{
                cb(true);
                return true;
            }
            // Without an inventory the callback still runs with false, so the building hears that
            // its claim failed.
            if (Inventory == null)
            {
                cb(false);
                return false;
            }

            // Withdraw calls cb once the cost has been taken or refused. This method reports true
            // before that happens.
            ITokenTable tokenTable = building.Data.GetPlaceOnMapCost(World, Inventory, buildingPreviewExists: true);
            InventoryComponent.OperationContext opCtx = new InventoryComponent.OperationContext(tokenTable, reason: InventoryComponent.OperationContext.EReason.Building, callback: cb, origin: building.GameObject, otherReason: building.Data, trackName: building is DecorationComponent ? InventoryComponent.OperationContext.TRACK_DECORATION_PURCHASE : InventoryComponent.OperationContext.TRACK_BUILDING_PURCHASE);
            Inventory.Withdraw(opCtx);
            return true;
        }

        /// <summary>
        /// Without destroyGameObject the building is taken off the map at once, with no inventory
        /// involved. With it, one unit of the building's token is deposited, and the building is
        /// removed and destroyed only when the deposit succeeds. A missing inventory or token
        /// returns false and changes nothing.
        /// </summary>
        public bool RemoveBuilding(BuildingComponent building, bool destroyGameObject = false)
        {
            if (building?.Data == null)
                return false;

            InventoryComponent.SimpleOperationResultCallback cb = (bool success) =>
            {
                if (success)
                {
                    // Neighbours are looked up while the building still holds its area, before
                    // SetMapOwner receives a null area. Once the building is off the list, they
                    // re-evaluate without it.
                    Dictionary<EConnection, BuildingComponent> neighbours = _GetNeighbours(building, true);

                    _buildings.Remove(building);

                    _UpdateNeighbouringPath(neighbours.Values);

                    building.SetMapOwner(null, null);

                    if (destroyGameObject)
                    {
                        building.GameObject.Destroy();
                    }
                }
            };

            if (!destroyGameObject)
            {
                cb(true);
                return true;
            }
            if (Inventory == null)
            {
                cb(false);
                return false;
            }

            Token token = building.Data.Token;
            if (token == null)
            {
                cb(false);
                return false;
            }
            BaseTokenTable tokenTable = new BaseTokenTable(token, 1);
            InventoryComponent.OperationContext opCtx = new InventoryComponent.OperationContext(tokenTable, reason: InventoryComponent.OperationContext.EReason.Building, callback: cb, origin: building.GameObject);
            Inventory.Deposit(opCtx);
            return true;
        }

        /// <summary>
        /// Makes no validity checks, and returns false without doing anything when the area would
        /// not change. The building's Area is edited in place, both old and new neighbours are
        /// notified, and OnBuildingMoved fires last.
        /// </summary>
        private bool _MoveBuildingTo(BuildingComponent building, Vector3 newPosition)
        {
            Dimensions dim = GetDimensions(building);
            Area area = new Area(newPosition, dim, Area.EOrigin.PosXPosZ);
            if (!area.Matches(building.Area))
            {
                Dictionary<EConnection, BuildingComponent> neighsBefore = _GetNeighbours(building, true);

                building.Area.FromOther(area);
                building.GameObject.WorldPosition = newPosition;

                _UpdateNeighbours(building, neighsBefore, _GetNeighbours(building, true));

                OnBuildingMoved?.Invoke(this, building);

                return true;
            }
            return false;
        }

        /// <summary>
        /// The building's own footprint is skipped, so it can shift by less than its size. A
        /// subSection replaces its dimensions in the test.
        /// </summary>
        internal bool CanMoveBuildingTo(BuildingComponent building, Vector3 newPosition, Dimensions subSection = null)
		{
            Area area = new Area(newPosition, subSection ?? GetDimensions(building), Area.EOrigin.PosXPosZ);
            foreach (var otherBuilding in _GetBuildingsInArea(area))
            {
                if (otherBuilding != building)
                {
                    return false;
                }
            }
            return _IsWithinPlayableArea(area) && _IsAreaSuitableFor(building.Data, area);
        }

        /// <summary>
        /// Fails with nothing changed when VisitedPlayer is set, when building is null or when the
        /// target is invalid. Success is returned even if the area ends up unchanged.
        /// </summary>
        internal OpResult MoveBuildingTo(BuildingComponent building, Vector3 newPosition)
        {
            if (VisitedPlayer)
            {
                return ReturnFailure(new GameError());
            }
            if (building == null)
            {
                return ReturnFailure(new GameError());
            }
            if (!CanMoveBuildingTo(building, newPosition))
            {
                return ReturnFailure(new SimpleGameError("menu.invalid_position"));
            }

            _MoveBuildingTo(building, newPosition);

            return ReturnSuccess();
        }

        /// <summary>
        /// Acts only when rotated differs from IsRotated. A non-square footprint is rebuilt with
        /// width and depth swapped, anchored at building.Position, and re-registered. A square one
        /// keeps its area. OnRotate and OnBuildingRotated fire in both cases, and no placement
        /// check is made here.
        /// </summary>
        private bool _RotateBuilding(BuildingComponent building, bool rotated)
        {
            if (building.IsRotated != rotated)
            {
                if (building.Data.GridWidth != building.Data.GridDepth)
				{
                    Dictionary<EConnection, BuildingComponent> neighsBefore = _GetNeighbours(building, true);
                    Dimensions dim = GetDimensions(building);
                    dim.Rotate();
                    Area area = new Area(building.Position, dim, Area.EOrigin.PosXPosZ);

                    // Removing and re-adding puts the building at the end of _buildings, which
                    // changes which building _GetBuildingInArea finds first.
                    _buildings.Remove(building);
                    building.SetMapOwner(null, null);
                    building.SetMapOwner(this, area);
                    _buildings.Add(building);

                    _UpdateNeighbours(building, neighsBefore, _GetNeighbours(building, true));
                }

                building.OnRotate();

                OnBuildingRotated?.Invoke(this, building);

                return true;
            }
            return false;
        }

        /// <summary>
        /// A square footprint is unchanged by rotation and always passes. Otherwise the rotated
        /// footprint must be in bound, suitable and free of other buildings.
        /// </summary>
        internal bool CanRotateBuilding(BuildingComponent building)
        {
            if (building.Data.GridWidth == building.Data.GridDepth) // not required
            {
                return true;
            }

            Dimensions dim = GetDimensions(building);
            dim.Rotate();
            Area area = new Area(building.Position, dim, Area.EOrigin.PosXPosZ);

            if (!_IsWithinPlayableArea(area) || !_IsAreaSuitableFor(building.Data, area))
            {
                return false;
            }

            foreach(var otherBuilding in _GetBuildingsInArea(area))
            {
                if (otherBuilding != building)
                {
                    return false;
                }
            }

            return true;
        }

        internal bool RotateBuilding(BuildingComponent building)
        {
            if (CanRotateBuilding(building))
            {
                return _RotateBuilding(building, !building.IsRotated);
            }
            return false;
        }

        /// <summary>
        /// Applies the position with no validity checks, unlike MoveBuildingTo.
        /// </summary>
        internal bool SetBuildingLayoutPosition(BuildingComponent building, Vector3 position)
        {
            return _MoveBuildingTo(building, position);
        }

        /// <summary>
        /// Applies the rotation with no validity checks, unlike RotateBuilding.
        /// </summary>
        internal bool SetBuildingLayoutRotation(BuildingComponent building, bool rotated)
        {
            return _RotateBuilding(building, rotated);
        }

        /// <summary>
        /// With no parent given, the preview goes under the root's "Buildings" object, or the root
        /// itself. Its position then becomes the maximum corner of the nearest valid area, searched
        /// over the whole playable extent. With a parent, desiredPosition is used as given.
        /// </summary>
        public GameObject CreatePreview(Building buildingData, Vector3 desiredPosition, GameObject parent = null)
        {
            if (buildingData == null)
            {
                return null;
            }
            if (parent == null)
            {
                parent = World.Root.FindObject("Buildings") ?? World.Root;
                desiredPosition = _GetPreviewArea(buildingData, desiredPosition, -1)?.GetPositionVec(Area.EOrigin.PosXPosZ) ?? desiredPosition;
            }

            // The parent's SpawnedTemplateRenamer, when present, may swap in another template
            // path.
            string buildingPath = buildingData.GetDefaultTemplatePath();

            if (parent != null)
            {
                SpawnedTemplateRenamer spawnedTemplateRenamer = parent.GetComponent<SpawnedTemplateRenamer>();
                if (spawnedTemplateRenamer != null) buildingPath = spawnedTemplateRenamer.GetNewName(buildingPath);
            }

            // The flag stays set across loading and adding the object, so any AddBuilding call in
            // between is refused.
            _creatingPreview = true;
            TObject instanceObject = TObject.FromFile(buildingPath);
            string name = System.IO.Path.GetFileNameWithoutExtension(instanceObject.SourceName);
            // Any child that already carries the chosen name is destroyed before the new object is
            // added.
            name = parent.GetUniqueName(name);
            GameObject collided = parent.GetChildByName(name);
            if (collided != null)
            {
                collided.Destroy();
            }
            GameObject gameObject = parent.AddGameObject(instanceObject, null, desiredPosition);
            BuildingComponent building = gameObject?.GetComponent<BuildingComponent>();
            _creatingPreview = false;

            // A spawned object without a BuildingComponent is destroyed and null is returned.
            if (building != null)
            {
                building.BuildingID = buildingData.Id;
                building.PreviewStage();
                return gameObject;
			}

            gameObject?.Destroy();
            return null;
        }

        /// <summary>
        /// Starts the building's stage, then places it at the object's world position with cost and
        /// checks applied. The outcome arrives through the claim callbacks.
        /// </summary>
        public void AddPreview(GameObject buildingObj)
        {
            BuildingComponent building = buildingObj?.GetComponent<BuildingComponent>();
            if (building != null)
			{
                building.StartStage();
                AddBuilding(building, buildingObj.WorldPosition, false, true);
            }
        }

        /// <summary>
        /// Turns back on the saving that preview creation switched off.
        /// </summary>
        public void RemovePreview()
        {
            GameObject.CanSave = true;

            PlayerProfileComponent playerProfile = World.GetPlayerProfile();
            playerProfile?.EnableSave();
        }

        /// <summary>
        /// The cost is awaited first, and nothing else happens if it fails. Then come the advance
        /// reward, the despawn effect, hiding the object, recording its id and floored grid cell,
        /// and the random reward. After that the object is marked for removal and destroyed, and
        /// progression and tracking run with the recorded values.
        /// </summary>
        internal async Task<OpResult> PayAndRemoveObstruction(ObstructionComponent obstruction) 
        {
            if(!obstruction.IsOperational)
                return ReturnFailure(new NonOperationalGameError(obstruction));

            if (Inventory == null)
                return ReturnFailure(new GameError());

            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(obstruction.Data.GetCostTable(World), InventoryComponent.OperationContext.EReason.Building, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, false, null, true, "", GameObject, null, null, true, null, "tycoon_map");
            InventoryComponent.OperationResult opResult = await Inventory.WithdrawAsync(opContext);

            if (!opResult.IsSuccess)
                return ReturnFailure();

            InventoryComponent.OperationContext depositCtx = new InventoryComponent.OperationContext(tokenTable: obstruction.Stage.AdvanceReward, contextValue: obstruction.CreateContextualValue(), origin: obstruction.GameObject);
            Inventory.Deposit(depositCtx);

            VFXManager vfxMgr = World.GetVfxMgr();
            if (vfxMgr!= null && !string.IsNullOrEmpty(obstruction.Data.DespawnVFXPath))
            {
                vfxMgr.SpawnVFXAtPosition(obstruction.GameObject.WorldPosition, obstruction.Data.DespawnVFXPath);
            }

            //store values for destroy
            obstruction.GameObject.Enabled = false;
            // Read before the object is destroyed, because the tracking call below still needs
            // them.
            string obstructionDataId = obstruction.Data.Id;
            Position obstructionPos = Vec2Pos(obstruction.GameObject.WorldPosition);
            Inventory.RandomDeposit(obstruction.Data.RandomRewardID, GameObject);

            //Destroy part
            obstruction.IsBeingRemoved = true;
            obstruction.GameObject.Destroy();

            PlayerProgression.UpdateObstructionList();
            ObstructionComponent.TRACK_Removed(Player, opContext, depositCtx, obstructionDataId, obstructionPos);
            return ReturnSuccess();
        }

		#endregion
		#region ⚓ IFastAccess IMPLEMENTATION

		/// <summary>
		/// Maps member keys to tokens 1 to 7. It is built on first use.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks on the type, so only one thread at a time can
		/// build or read the map here.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int>(7)
				{
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"_activeMapAreas")] = 1,
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"_totalPlayableArea")] = 2,
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"_buildings")] = 3,
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"_creatingPreview")] = 4,
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"HasPlayableAreas")] = 5,
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"PlayableArea")] = 6,
					[new FastTokenKey(@"[Game.dll]Game.Components.Map.MapComponent", @"ActiveAreas")] = 7
				};

			// Known keys get the level packed above bit 24, so _buildings at level 2 gives 3 | (2
			// << 24). Unknown keys pass to the base class with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out int result))
				result = GameComponent.GetFastAccessToken(fastTokenKey, level + 1);
			else
				result |= level << 24;
			return result;
		}
		/// <summary>
		/// Level 0 targets this class, and higher levels go to the base with one level less. Tokens
		/// 5 to 7 name read-only properties and are ignored. A value of the wrong type throws
		/// InvalidCastException, and an unknown token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);

			else switch (token)
			{
				default: throw new FastAccessException(token);
				case 1/*_activeMapAreas*/: _activeMapAreas = (List<MapAreaComponent>)value; break;
				case 2/*_totalPlayableArea*/: _totalPlayableArea = (Area)value; break;
				case 3/*_buildings*/: _buildings = (List<BuildingComponent>)value; break;
				case 4/*_creatingPreview*/: _creatingPreview = (bool)value; break;
				case 5/*HasPlayableAreas*/: break;
				case 6/*PlayableArea*/: break;
				case 7/*ActiveAreas*/: break;
			}
		}
		/// <summary>
		/// Mirrors SetFastValue. Tokens 5 to 7 read the computed properties rather than fields.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object result;
			if (level != 0)
				result = base.GetFastValueAtLevel(token, level - 1);

			else switch (token)
			{
				default: throw new FastAccessException(token);
				case 1/*_activeMapAreas*/: result = _activeMapAreas; break;
				case 2/*_totalPlayableArea*/: result = _totalPlayableArea; break;
				case 3/*_buildings*/: result = _buildings; break;
				case 4/*_creatingPreview*/: result = _creatingPreview; break;
				case 5/*HasPlayableAreas*/: result = HasPlayableAreas; break;
				case 6/*PlayableArea*/: result = PlayableArea; break;
				case 7/*ActiveAreas*/: result = ActiveAreas; break;
			}
			return result;
		}
		#endregion
	}
}
