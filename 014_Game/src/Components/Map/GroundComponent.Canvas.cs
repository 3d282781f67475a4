using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Data.Misc;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Components.Map
{
    public partial class GroundComponent
    {
        /// <summary>
        /// One tile as read from a canvas.
        /// </summary>
        public class TileInfo
        {
            [Flags]
            public enum ELayer1Connections
            {
                None = 0,
                ConnXPos = 1,
                ConnXNeg = 2,
                ConnZPos = 4,
                ConnZNeg = 8,
            }

            internal TileInfo(Ground layer0, Ground layer1, ELayer1Connections connections)
            {
                Layer0 = layer0;
                Layer1 = layer1;
                L1Conn = layer1 != null ? connections : ELayer1Connections.None;
            }

            public Ground Layer0 { get; }
            public Ground Layer1 { get; }
            public Ground TopLayer => Layer1 ?? Layer0;
            public ELayer1Connections L1Conn { get; }
            public bool L1ConnXPos => L1Conn.IsXPos();
            public bool L1ConnXNeg => L1Conn.IsXNeg();
            public bool L1ConnZPos => L1Conn.IsZPos();
            public bool L1ConnZNeg => L1Conn.IsZNeg();
            public bool IsPowered { get; internal set; }

            public override string ToString() => $"{Layer0?.ID} / {Layer1?.ID} {L1Conn}{(IsPowered ? " powered" : string.Empty)}";
        }

        /// <summary>
        /// The tiles of one profile, one canvas per painted map area.
        /// </summary>
        public class Profile
        {
            public List<Canvas> Canvasses { get; set; } = new List<Canvas>();

            public Canvas GetCanvasForPosition(MapComponent.Position pos) => Canvasses.FirstOrDefault(c => c.IsValid(pos));
        }

        /// <summary>
        /// The tiles over one map area, a ushort each: bits 0-5 the terrain tile id, bits 6-11 the
        /// road tile id (0 for none) and bits 12-15 the road's links (+X, -X, +Z, -Z). Tile (x, z)
        /// covers the map cell whose upper corner is the area's lower corner plus (x + 1, z + 1).
        /// </summary>
        public class Canvas
        {
            const int LAYER1_SHIFT = 6;
            const int ID_MASK = 0x3F;
            const int CONN_SHIFT = 12;

            public int areaId;

            public ushort[] layerInfo2;

            private TileInfo[] _cachedTiles;
            private readonly HashSet<Tuple<int, int>> _routeLinks = new HashSet<Tuple<int, int>>();

            [TemplateIgnore(true)]
            public GroundComponent Owner { get; private set; }

            [TemplateIgnore(true)]
            public MapComponent.Area Area { get; private set; }

            [TemplateIgnore(true)]
            public int EffectiveWidth => Area?.Width ?? 0;

            [TemplateIgnore(true)]
            public int EffectiveDepth => Area?.Depth ?? 0;

            [TemplateIgnore(true)]
            public TrafficComponent.Routes Routes { get; private set; }

            [TemplateIgnore(true)]
            public GroundMeshComponent Mesh { get; private set; }

            /// <summary>
            /// Every tile read once; rebuilt after any change.
            /// </summary>
            [TemplateIgnore(true)]
            public TileInfo[] CachedTiles => _cachedTiles ?? (_cachedTiles = _BuildTiles());

            internal void Bind(GroundComponent owner, MapComponent.Area area)
            {
                Owner = owner;
                Area = area;
                _cachedTiles = null;
                _UpdateMesh();
            }

            #region Coordinates

            public bool IsValid(int x, int z) => Area != null && layerInfo2 != null && x >= 0 && z >= 0 && x < EffectiveWidth && z < EffectiveDepth;

            public bool IsValid(MapComponent.Position pos)
            {
                if (pos == null)
                    return false;
                ToCoords(pos, out int x, out int z);
                return IsValid(x, z);
            }

            public int ToIndex(int x, int z) => z * EffectiveWidth + x;

            public void ToCoords(int index, out int x, out int z)
            {
                z = Math.DivRem(index, Math.Max(1, EffectiveWidth), out x);
            }

            public void ToCoords(MapComponent.Position pos, out int x, out int z)
            {
                x = pos.x - 1 - (Area?.MinBounds.x ?? 0);
                z = pos.z - 1 - (Area?.MinBounds.z ?? 0);
            }

            public MapComponent.Position ToPosition(int x, int z)
                => new MapComponent.Position(Area.MinBounds.x + x + 1, Area.MinBounds.y, Area.MinBounds.z + z + 1);

            #endregion

            #region Tiles

            public TileInfo LoadTile(int index) => CachedTiles[index];

            public TileInfo LoadTile(int x, int z) => CachedTiles[ToIndex(x, z)];

            public TileInfo LoadTile(MapComponent.Position pos)
            {
                ToCoords(pos, out int x, out int z);
                return LoadTile(x, z);
            }

            /// <summary>
            /// A terrain ground replaces the terrain and keeps the road; a road ground replaces the
            /// road and keeps its links.
            /// </summary>
            public void SetGround(int x, int z, Ground ground)
            {
                var index = ToIndex(x, z);
                int value = layerInfo2[index];
                if (ground.Layer >= 1)
                    value = (value & ~(ID_MASK << LAYER1_SHIFT)) | ((ground.TileID & ID_MASK) << LAYER1_SHIFT);
                else
                    value = (value & ~ID_MASK) | (ground.TileID & ID_MASK);
                layerInfo2[index] = (ushort)value;
                Invalidate();
            }

            /// <summary>
            /// Links two neighbouring road tiles both ways, or unlinks them.
            /// </summary>
            internal void Link(int x1, int z1, int x2, int z2, bool linked)
            {
                _SetConnection(x1, z1, _Direction(x2 - x1, z2 - z1), linked);
                _SetConnection(x2, z2, _Direction(x1 - x2, z1 - z2), linked);
                Invalidate();
            }

            /// <summary>
            /// Takes the road off the tile, with its links and the links of its neighbours to it.
            /// </summary>
            internal void ClearLayer1(int x, int z)
            {
                foreach (var (dx, dz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                {
                    if (IsValid(x + dx, z + dz))
                        _SetConnection(x + dx, z + dz, _Direction(-dx, -dz), false);
                }
                var index = ToIndex(x, z);
                layerInfo2[index] = (ushort)(layerInfo2[index] & ID_MASK);
                Invalidate();
            }

            private static TileInfo.ELayer1Connections _Direction(int dx, int dz)
            {
                if (dx > 0) return TileInfo.ELayer1Connections.ConnXPos;
                if (dx < 0) return TileInfo.ELayer1Connections.ConnXNeg;
                if (dz > 0) return TileInfo.ELayer1Connections.ConnZPos;
                return TileInfo.ELayer1Connections.ConnZNeg;
            }

            private void _SetConnection(int x, int z, TileInfo.ELayer1Connections connection, bool set)
            {
                var index = ToIndex(x, z);
                int bit = (int)connection << CONN_SHIFT;
                layerInfo2[index] = (ushort)(set ? layerInfo2[index] | bit : layerInfo2[index] & ~bit);
            }

            /// <summary>
            /// Reads every tile again and redraws the canvas.
            /// </summary>
            public void ApplyAll() => Invalidate();

            /// <summary>
            /// Drops the read tiles, so they are read again with their power, and redraws.
            /// </summary>
            internal void Invalidate()
            {
                _cachedTiles = null;
                _UpdateMesh();
            }

            private TileInfo[] _BuildTiles()
            {
                int count = EffectiveWidth * EffectiveDepth;
                var tiles = new TileInfo[count];
                var layer0 = Grounds.Table.Where(g => g.IsBaseTile && g.Layer == 0).ToList();
                var layer1 = Grounds.Table.Where(g => g.IsBaseTile && g.Layer >= 1).ToList();
                for (int i = 0; i < count; i++)
                {
                    int value = layerInfo2 != null && i < layerInfo2.Length ? layerInfo2[i] : 0;
                    int id0 = value & ID_MASK, id1 = (value >> LAYER1_SHIFT) & ID_MASK;
                    var ground0 = layer0.FirstOrDefault(g => g.TileID == id0) ?? Ground.VoidTile;
                    var ground1 = id1 == 0 ? null : layer1.FirstOrDefault(g => g.TileID == id1);
                    tiles[i] = new TileInfo(ground0, ground1, (TileInfo.ELayer1Connections)(value >> CONN_SHIFT));
                }
                _SetPower(tiles);
                return tiles;
            }

            /// <summary>
            /// Power comes in with the road network at the canvas edge: a road tile on the edge is
            /// powered, and so is every road tile linked to a powered one (links count when both
            /// tiles point at each other).
            /// </summary>
            private void _SetPower(TileInfo[] tiles)
            {
                int w = EffectiveWidth, d = EffectiveDepth;
                var queue = new Queue<int>();
                for (int i = 0; i < tiles.Length; i++)
                {
                    ToCoords(i, out int x, out int z);
                    if (tiles[i].Layer1 != null && (x == 0 || z == 0 || x == w - 1 || z == d - 1))
                    {
                        tiles[i].IsPowered = true;
                        queue.Enqueue(i);
                    }
                }
                while (queue.Count > 0)
                {
                    int i = queue.Dequeue();
                    ToCoords(i, out int x, out int z);
                    var tile = tiles[i];
                    foreach (var (dx, dz, conn, back) in new[]
                    {
                        (1, 0, tile.L1ConnXPos, TileInfo.ELayer1Connections.ConnXNeg),
                        (-1, 0, tile.L1ConnXNeg, TileInfo.ELayer1Connections.ConnXPos),
                        (0, 1, tile.L1ConnZPos, TileInfo.ELayer1Connections.ConnZNeg),
                        (0, -1, tile.L1ConnZNeg, TileInfo.ELayer1Connections.ConnZPos),
                    })
                    {
                        if (!conn || !IsValid(x + dx, z + dz))
                            continue;
                        var n = ToIndex(x + dx, z + dz);
                        if (!tiles[n].IsPowered && tiles[n].Layer1 != null && tiles[n].L1Conn.IsAny(back))
                        {
                            tiles[n].IsPowered = true;
                            queue.Enqueue(n);
                        }
                    }
                }
            }

            #endregion

            #region Data

            public void CopyTileDataTo(ref ushort[] data) => CopyTileDataTo(layerInfo2, ref data);

            /// <summary>
            /// Copies into data, making it anew when it is missing or of another length.
            /// </summary>
            public static void CopyTileDataTo(ushort[] source, ref ushort[] data)
            {
                if (source == null)
                    return;
                if (data == null || data.Length != source.Length)
                    data = new ushort[source.Length];
                Array.Copy(source, data, source.Length);
            }

            /// <summary>
            /// Takes the tiles when their count matches the canvas; other data is ignored.
            /// </summary>
            public void CopyTileDataFrom(ushort[] data)
            {
                if (data == null || data.Length != EffectiveWidth * EffectiveDepth)
                    return;
                CopyTileDataTo(data, ref layerInfo2);
                Invalidate();
            }

            /// <summary>
            /// Writes the tiles in the form of a default layout's signature.
            /// </summary>
            public void DEV_Save(TextWriter writer)
            {
                var tiles = layerInfo2 ?? new ushort[0];
                writer.WriteLine($"{tiles.Length}:{areaId}:{string.Join(",", tiles)}");
            }

            #endregion

            #region Traffic

            public void SetRoutes(TrafficComponent.Routes routes) => Routes = routes;

            /// <summary>
            /// A predefined path joined to the road at these two tiles; the ground shows the link.
            /// </summary>
            public void RoutesConnectionAdded(int index1, int index2)
            {
                if (_routeLinks.Add(Tuple.Create(index1, index2)))
                    _UpdateMesh();
            }

            public void RoutesConnectionRemoved(int index1, int index2, bool updateMesh)
            {
                if (_routeLinks.Remove(Tuple.Create(index1, index2)) && updateMesh)
                    _UpdateMesh();
            }

            [TemplateIgnore(true)]
            public IEnumerable<Tuple<int, int>> RouteLinks => _routeLinks;

            #endregion

            #region Mesh

            private void _UpdateMesh()
            {
                // A headless world (the game server) draws nothing.
                if (Owner?.GameObject == null || Owner.World == null || Owner.World.Headless || Area == null || layerInfo2 == null)
                    return;
                if (Mesh == null)
                {
                    // Drawn anew from the tiles, which the layout keeps: the drawing is not saved.
                    var node = Owner.GameObject.AddGameObject(null, $"Canvas_{areaId:X8}");
                    node.CanSave = false;
                    Mesh = node.AddComponent<GroundMeshComponent>();
                }
                Mesh.Build(this);
            }

            internal void DestroyMesh()
            {
                Mesh?.GameObject?.Destroy();
                Mesh = null;
            }

            #endregion

            public override string ToString() => $"Canvas {areaId:X8} {EffectiveWidth}x{EffectiveDepth}";
        }

        /// <summary>
        /// The position of a tile in a canvas.
        /// </summary>
        public struct CanvasCoords
        {
            private readonly Canvas _canvas;

            public CanvasCoords(Canvas canvas, int x, int z, bool clamp)
            {
                _canvas = canvas;
                X = clamp ? Math.Max(0, Math.Min(x, canvas.EffectiveWidth - 1)) : x;
                Z = clamp ? Math.Max(0, Math.Min(z, canvas.EffectiveDepth - 1)) : z;
            }

            public CanvasCoords(Canvas canvas, MapComponent.Position pos)
            {
                _canvas = canvas;
                canvas.ToCoords(pos, out int x, out int z);
                X = x;
                Z = z;
            }

            public int X { get; }
            public int Z { get; }
            public int Index => _canvas.ToIndex(X, Z);
            public MapComponent.Position WorldPos => _canvas.ToPosition(X, Z);
            public TileInfo TileInfo => _canvas.IsValid(X, Z) ? _canvas.LoadTile(X, Z) : null;

            public override string ToString() => $"({X}, {Z})";
        }

        /// <summary>
        /// One painting stroke: the ground painted and the last tile it went on.
        /// </summary>
        public class History : IDisposable
        {
            internal History(GroundComponent owner, Ground ground)
            {
                Owner = owner;
                Ground = ground;
            }

            public GroundComponent Owner { get; private set; }
            public Ground Ground { get; private set; }
            internal Canvas Canvas { get; private set; }
            internal int X { get; private set; } = -1;
            internal int Z { get; private set; } = -1;

            /// <summary>
            /// Changing the ground starts a new stroke: the next tile is not linked to the last.
            /// </summary>
            public void SetGround(Ground ground)
            {
                Ground = ground;
                Canvas = null;
            }

            internal void Record(Canvas canvas, int x, int z)
            {
                Canvas = canvas;
                X = x;
                Z = z;
            }

            public void Dispose()
            {
                Owner = null;
                Canvas = null;
            }
        }
    }
}
