using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The visibility volumes of a PVS database on a square grid over X and Z, so a query only
    /// tests the volumes of the cells it touches. A volume is listed in every cell it covers.
    /// </summary>
    public class CullingGrid
    {
        /// <summary>
        /// A cell: the coordinates divided by the cell size, rounded down.
        /// </summary>
        public struct Key : IEquatable<Key>
        {
            public int X;
            public int Y;

            public Key(Vector2 position, float cellSize)
            {
                X = (int)Math.Floor(position.X / cellSize);
                Y = (int)Math.Floor(position.Y / cellSize);
            }

            /// <summary>
            /// The lowest and highest cells the rectangle covers, both included.
            /// </summary>
            public static void GetRangeEdgeKeys(AxisBox2 rectangle, float cellSize, out Key key0, out Key key1)
            {
                key0 = new Key(rectangle.MinEdge, cellSize);
                key1 = new Key(rectangle.MaxEdge, cellSize);
            }

            public bool Equals(Key other) => X == other.X && Y == other.Y;

            public override bool Equals(object obj) => obj is Key key && Equals(key);

            public override int GetHashCode() => HashCode.Combine(X, Y);
        }

        readonly Dictionary<Key, List<PvsManager.ObjectInfo>> cells = new Dictionary<Key, List<PvsManager.ObjectInfo>>();

        public CullingGrid(float cellSize)
        {
            CellSize = cellSize;
        }

        public float CellSize { get; }

        public void Add(PvsManager.ObjectInfo info)
        {
            var box = info.Box;
            var rectangle = AxisBox2.FromOrderedPoints(new Vector2(box.MinEdge.X, box.MinEdge.Z), new Vector2(box.MaxEdge.X, box.MaxEdge.Z));
            Key key0, key1;
            Key.GetRangeEdgeKeys(rectangle, CellSize, out key0, out key1);
            Key key;
            for (key.X = key0.X; key.X <= key1.X; key.X++)
            {
                for (key.Y = key0.Y; key.Y <= key1.Y; key.Y++)
                {
                    List<PvsManager.ObjectInfo> list;
                    if (!cells.TryGetValue(key, out list))
                        cells.Add(key, list = new List<PvsManager.ObjectInfo>());
                    list.Add(info);
                }
            }
        }

        /// <summary>
        /// The volumes listed in the cell, or null when it holds none.
        /// </summary>
        public IReadOnlyList<PvsManager.ObjectInfo> GetValues(Key key)
        {
            List<PvsManager.ObjectInfo> list;
            return cells.TryGetValue(key, out list) ? list : null;
        }
    }
}
