/*
 * Holds irradiance sample points bucketed into square columns on the X/Z plane. Each point is
 * stored in the list of the cell given by floor(X / CellSize) and floor(Z / CellSize). Changing
 * CellSize re-buckets every stored point. Save and Load use a binary layout: a four-character file
 * code, a version, the global point, then a Cel0 block with the key bounds, cell size, harmonics
 * order, channel count, point count and the points. With the version constant at 3, dominant
 * direction and colour are never written or read; Load recomputes them.
 */
using Ixtarex.Util;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine.Irradiance
{
    public class IrradianceModule
    {
        /// <summary>
        /// Four-character tags checked on load to confirm the file and block type.
        /// </summary>
        static int fileCode = FileUtils.FourCC("Irr2");
        static int cell0Code = FileUtils.FourCC("Cel0");
        /// <summary>
        /// Written by Save. Load also accepts this value, along with 2 and 3.
        /// </summary>
        static int version = 3;

        float cellSize;
        IrradiancePoint globalPoint;
        /// <summary>
        /// Each list holds every point whose X and Z fall in one cell, at any height.
        /// </summary>
        Dictionary<Key, List<IrradiancePoint>> cells;

        const int Order = 3;
        const int Channels = 3;

        /// <summary>
        /// Cell coordinates use floor, so negative positions map to negative keys. For example,
        /// with cellSize 2, X = -0.5 gives floor(-0.25) = -1.
        /// </summary>
        struct Key : IEquatable<Key>
        {
            public int X;
            public int Z;

            public Key(Vector3 position, float cellSize)
            {
                X = GameMath.FloorInt(position.X / cellSize);
                Z = GameMath.FloorInt(position.Z / cellSize);
            }

            public bool Equals(Key other)
            {
                return this.X == other.X && this.Z == other.Z;
            }

            public override int GetHashCode()
            {
                // Combines both coordinates, so keys that differ only in Z still hash differently.
                return 391 + 23 * X + Z;
            }
        }

        public IrradianceModule()
        {
            cellSize = 1.0f;
            cells = new Dictionary<Key, List<IrradiancePoint>>();
        }

        public float CellSize
        {
            get { return cellSize; }
            // Setting the same value is a no-op. Any other value rebuilds the whole dictionary
            // through Recell.
            set
            {
                if (cellSize != value)
                {
                    cellSize = value;
                    Recell();
                }
            }
        }

        /// <summary>
        /// Buckets by the current CellSize. Duplicate points are added again rather than merged.
        /// </summary>
        public void AddCellPoint(IrradiancePoint point)
        {
            Key key = new Key(point.Position, CellSize);

            if (cells.ContainsKey(key))
                cells[key].Add(point);
            else
                cells.Add(key, new List<IrradiancePoint> { point });
        }


        /// <summary>
        /// Falls back to the shared IrradiancePoint.Default instance when no global point is set.
        /// </summary>
        public IrradiancePoint GlobalPoint
        {
            get 
            {
                if (globalPoint != null)
                    return globalPoint;
                else
                    return IrradiancePoint.Default;
            }
            set { globalPoint = value; }
        }

        /// <summary>
        /// Returns null when the cell has no entry. Otherwise it returns the module's live list.
        /// </summary>
        public List<IrradiancePoint> GetCellPoints(Vector3 position)
        {
            Key key = new Key(position, CellSize);
            List<IrradiancePoint> result;
            cells.TryGetValue(key, out result);
            return result;
        }

        public bool HasCell(Vector3 position)
        {
            Key key = new Key(position, CellSize);
            return cells.ContainsKey(key);
        }

        /// <summary>
        /// Stream layout: file code, version, global point, then the Cel0 block.
        /// </summary>
        public void Save(string fileName)
        {
            using (Stream stream = File.OpenWrite(fileName))
            using(BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(fileCode);
                writer.Write(version);
                WritePoint(writer, GlobalPoint, version >= 4);
                SaveCell0(writer, version >= 4);
            }
        }

        /// <summary>
        /// Each point takes 3 position floats and then Order × Order × Channels coefficients. Six
        /// dominant floats follow only when saveDominant is true.
        /// </summary>
        private void WritePoint(BinaryWriter writer, IrradiancePoint point, bool saveDominant)
        {
            writer.Write(point.Position.X);
            writer.Write(point.Position.Y);
            writer.Write(point.Position.Z);
            for (int i = 0; i < point.Order * point.Order * point.Channels; ++i)
            {
                writer.Write(point[i]);
            }

            if (saveDominant)
            {
                writer.Write(point.DominantDirection.X); writer.Write(point.DominantDirection.Y); writer.Write(point.DominantDirection.Z);
                writer.Write(point.DominantColor.R); writer.Write(point.DominantColor.G); writer.Write(point.DominantColor.B);
            }
        }

        private void SaveCell0(BinaryWriter writer, bool saveDominant)
        {
            writer.Write(cell0Code);
            // The block-version slot is written as 0; LoadCell0 reads it and ignores it.
            writer.Write(0);

            int minX = int.MaxValue;
            int minZ = int.MaxValue;
            int maxX = int.MinValue;
            int maxZ = int.MinValue;

            // With no cells, the bounds stay at int.MaxValue and int.MinValue and are written as
            // such.
            if (cells.Any())
            {
                minX = cells.Keys.Min(k => k.X);
                minZ = cells.Keys.Min(k => k.Z);
                maxX = cells.Keys.Max(k => k.X);
                maxZ = cells.Keys.Max(k => k.Z);
            }

            writer.Write(minX);
            writer.Write(minZ);
            writer.Write(maxX);
            writer.Write(maxZ);

            writer.Write(CellSize);

            writer.Write(Order);
            writer.Write(Channels);

            int pointCount = 0;

            // The count is written before the points, because LoadCell0 reads exactly this many.
            cells.Values.ForEach(x => pointCount += x.Count);

            writer.Write(pointCount);

            // Points go out in dictionary order. The loader re-buckets them, so only the order of
            // points within a cell carries over.
            foreach (var cell in cells)
            {
                var cellPoints = cell.Value;
                foreach (var point in cellPoints)
                {
                    WritePoint(writer, point, saveDominant);
                }
            }
        }

        private static IrradiancePoint LoadPoint(BinaryReader reader, bool loadDominant)
        {
            Vector3 position = new Vector3() { X = reader.ReadSingle(), Y = reader.ReadSingle(), Z = reader.ReadSingle() };

            // The point is created with empty dominant values. They are filled from the stream or
            // later by ComputeDominant.
            IrradiancePoint point = new IrradiancePoint(position, Order, Channels, new Color(), new Vector3());

            for (int i = 0; i < Order * Order * Channels; ++i)
            {
                point[i] = reader.ReadSingle();
            }

            if (loadDominant)
            {
                float domDirX = reader.ReadSingle();
                float domDirY = reader.ReadSingle();
                float domDirZ = reader.ReadSingle();
                point.DominantDirection = new Vector3(domDirX,domDirY,domDirZ);

                float domR = reader.ReadSingle();
                float domG = reader.ReadSingle();
                float domB = reader.ReadSingle();
                point.DominantColor = new Color(domR,domG,domB,1.0f);
            }

            return point;
        }

        /// <summary>
        /// Throws InvalidOperationException for a wrong file code or an unsupported version, and
        /// NotSupportedException from LoadCell0 for a wrong order or channel count.
        /// </summary>
        public static IrradianceModule Load(string fileName)
        {
            using (Stream stream = AssetStream.OpenRead(fileName, false))
            using (Stream bufferedStream = MoreReflection.BufferStream(stream, 1024))
            using (BinaryReader reader = new BinaryReader(bufferedStream))
            {
                if (reader.ReadInt32() != fileCode)
                    throw new InvalidOperationException("Invalid file format.");

                int version = reader.ReadInt32();

                if (version != 2 && version != 3 && version != IrradianceModule.version)
                    throw new InvalidOperationException("Invalid file version. A new bake is required.");

                bool loadDominant = version >= 4;

                IrradianceModule module = new IrradianceModule();

                // The global point must be read first, because it precedes the Cel0 block in the
                // stream.
                module.GlobalPoint = LoadPoint(reader, loadDominant);

                LoadCell0(reader, module, loadDominant);

                // Version-2 data is stored without the normalisation constants. They are applied
                // here, before ComputeDominant reads the coefficients.
                if(version == 2)
                {
                    module.GlobalPoint.PremultiplyConstants();
                    module.AllPoints.ForEach(x => x.PremultiplyConstants());
                }

                // Dominant values are derived from the coefficients when the file does not carry
                // them.
                if(version < 4)
                {
                    module.GlobalPoint.ComputeDominant();
                    module.AllPoints.ForEach(x => x.ComputeDominant());
                }

                return module;
            }
        }

        private static void LoadCell0(BinaryReader reader, IrradianceModule module, bool loadDominant)
        {
            if (reader.ReadInt32() != cell0Code)
                throw new InvalidOperationException("Invalid file format.");

            // None of these header values is used; they are read only to advance the stream.
            reader.ReadInt32(); // Version (currently none)
            reader.ReadInt32(); // Min X
            reader.ReadInt32(); // min Z
            reader.ReadInt32(); // max X
            reader.ReadInt32(); // Max Z

            // Set before any point is added, so AddCellPoint buckets points with the file's cell
            // size. On this fresh module, Recell has nothing to move.
            module.CellSize = reader.ReadSingle();

            int harmonicsOrder = reader.ReadInt32();
            if (harmonicsOrder != Order)
                throw new NotSupportedException("Invalid harmonics order.");

            int channelCount = reader.ReadInt32();
            if (channelCount != Channels)
                throw new NotSupportedException("Invalid harmonics channel count.");

            int pointCount = reader.ReadInt32();
            for (int i = 0; i < pointCount; ++i)
            {
                module.AddCellPoint(LoadPoint(reader, loadDominant));
            }
        }

        /// <summary>
        /// Swaps in an empty dictionary first, so AddCellPoint fills the new one while the old
        /// lists are enumerated.
        /// </summary>
        private void Recell()
        {
            var oldCells = cells;
            cells = new Dictionary<Key, List<IrradiancePoint>>();
            var points = oldCells.Values.SelectMany(l => l);
            foreach (var point in points)
            {
                AddCellPoint(point);
            }
        }

        /// <summary>
        /// A lazy view over the live dictionary; adding points during enumeration invalidates it.
        /// </summary>
        public IEnumerable<IrradiancePoint> AllPoints
        {
            get
            {
                return cells.Values.SelectMany(x => x);
            }
        }
    }
}
