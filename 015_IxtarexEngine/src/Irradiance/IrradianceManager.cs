/*
 * Samples irradiance at a world position from a loaded IrradianceModule. GetInterpolatedPoint
 * finds the four cells whose centres surround the position in X and Z. It reduces each cell's
 * vertical stack of points to a single point by the height of the query. It then blends the four
 * points bilinearly, or falls back to a one-axis blend or to the module's global point when cells
 * are empty. Results go into preallocated points owned by the manager, so each call overwrites
 * what the previous one returned. SetMaterialParameters packs a point into a material's
 * irradianceArray parameter.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.Irradiance
{
    public class IrradianceManager
    {
        private const int order = 3;
        private const int channels = 3;

        /// <summary>
        /// Scratch points that GetCellPoint writes into when it blends two heights. There is one
        /// for each corner, so the four corner results do not overwrite each other.
        /// </summary>
        private IrradiancePoint cachedPointi00;
        private IrradiancePoint cachedPointi10;
        private IrradiancePoint cachedPointi01;
        private IrradiancePoint cachedPointi11;
        /// <summary>
        /// Every call to GetInterpolatedPoint returns this same object. A caller that keeps a
        /// result across calls must copy it.
        /// </summary>
        private IrradiancePoint cachedPointFinal;

        /// <summary>
        /// One 27-float buffer (3 × 3 × 3), shared by every manager and overwritten on each
        /// SetMaterialParameters call.
        /// </summary>
        static float[] paramArray = new float[order * order * channels];

        private IrradianceModule module;

        public IrradianceManager()
        {
            cachedPointi00 = IrradiancePoint.CreateDefault();
            cachedPointi10 = IrradiancePoint.CreateDefault();
            cachedPointi01 = IrradiancePoint.CreateDefault();
            cachedPointi11 = IrradiancePoint.CreateDefault();
            cachedPointFinal = IrradiancePoint.CreateDefault();
        }

        public void UnloadModule()
        {
            module = null;
        }

        /// <summary>
        /// Leaves the current module in place if the name is empty, the file does not exist, or
        /// loading throws. A failed load therefore does not clear a module that was loaded earlier.
        /// </summary>
        public void LoadModule(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && TalrolinStream.Exists(fileName))
            {
                try
                {
                    module = IrradianceModule.Load(fileName);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Worked example with cellSize 2 and X = 4: fx = 2, i_i = floor(1.5) = 1, and mx = 0.5.
        /// The neighbouring centres are at 3 and 5, so the query lies halfway between them. With X
        /// = 3, mx is 0 and only the lower centre contributes.
        /// </summary>
        public IrradiancePoint GetInterpolatedPoint(Vector3 position)
        {
            if (module == null)
            {
                IrradiancePoint.Default.CopyDataTo(cachedPointFinal);
                return cachedPointFinal;
            }

            float cellSize = module.CellSize;

            float fx = position.X / cellSize;
            float fz = position.Z / cellSize;
            // Subtracting 0.5 measures the position from cell centres rather than cell edges. i_i
            // and i_j are the lower-left of the four surrounding cells.
            int i_i = GameMath.FloorInt(fx - 0.5f);
            int i_j = GameMath.FloorInt(fz - 0.5f);
            float mx = fx - 0.5f - i_i;
            float mz = fz - 0.5f - i_j;

            // Each sample sits at a cell centre. The module keys a cell by floor(coordinate /
            // cellSize), so (i_i + 0.5) * cellSize falls in cell i_i.
            Vector3 p00 = new Vector3((i_i + 0.5f) * cellSize, position.Y, (i_j + 0.5f) * cellSize);
            Vector3 p10 = new Vector3((i_i + 1.5f) * cellSize, position.Y, (i_j + 0.5f) * cellSize);
            Vector3 p01 = new Vector3((i_i + 0.5f) * cellSize, position.Y, (i_j + 1.5f) * cellSize);
            Vector3 p11 = new Vector3((i_i + 1.5f) * cellSize, position.Y, (i_j + 1.5f) * cellSize);

            var points00 = module.GetCellPoints(p00);
            var points10 = module.GetCellPoints(p10);
            var points01 = module.GetCellPoints(p01);
            var points11 = module.GetCellPoints(p11);

            // GetCellPoint returns null for an empty cell. Otherwise it returns either a point
            // stored in the module or the given scratch point.
            IrradiancePoint point00 = GetCellPoint(cachedPointi00, points00, position);
            IrradiancePoint point10 = GetCellPoint(cachedPointi10, points10, position);
            IrradiancePoint point01 = GetCellPoint(cachedPointi01, points01, position);
            IrradiancePoint point11 = GetCellPoint(cachedPointi11, points11, position);

            // When one cell of a row is empty, it borrows its neighbour's point. The row blend
            // then becomes constant along X instead of mixing in a missing value.
            if (point00 == null && point10 != null)
                point00 = point10;
            else if (point00 != null && point10 == null)
                point10 = point00;

            if (point01 == null && point11 != null)
                point01 = point11;
            else if (point01 != null && point11 == null)
                point11 = point01;

            IrradiancePoint finalPoint = cachedPointFinal;

            // After the fill above, point00 and point10 are either both null or both set, and the
            // same holds for the other row. Only four cases remain.
            if (point00 != null && point01 != null)
            {
                cachedPointFinal.InPlaceSquareLerp(point00, point10, point01, point11, mx, mz);
            }
            else if (point00 == null && point01 != null)
            {
                cachedPointFinal.InPlaceLerp(point01, point11, mx);
            }
            else if (point00 != null && point01 == null)
            {
                cachedPointFinal.InPlaceLerp(point00, point10, mx);
            }
            else
            {
                module.GlobalPoint.CopyDataTo(finalPoint);
            }

            return finalPoint;
        }

        /// <summary>
        /// Requires a material that exposes irradianceArray. Folded parameters are written only
        /// when that parameter is valid.
        /// </summary>
        public static void SetMaterialParameters(Material material, IrradiancePoint irradiancePoint)
        {
            IMaterialParameter paramIrradiance = material.GetParameter("irradianceArray");
            
            if(paramIrradiance.IsValid)
            {
                irradiancePoint.GetFoldedParameters(irradiancePoint.Order, paramArray);
                paramIrradiance.SetValue(paramArray);
            }
        }

        public static bool SupportsIrradiance(Material material)
        {
            return material.GetParameter("irradianceArray").IsValid;
        }

        /// <summary>
        /// Picks the closest point at or below the query height and the closest point above it.
        /// Because the comparisons use "&lt;=", a later point in the list wins a tie.
        /// </summary>
        private IrradiancePoint GetCellPoint(IrradiancePoint inPlacePoint, List<IrradiancePoint> cell, Vector3 position)
        {
            if (cell == null || cell.Count == 0)
                return null;

            // A single point is returned as is, whatever its height. This is the module's own
            // object and not a copy.
            if (cell.Count == 1)
                return cell[0];

            IrradiancePoint p0 = null;
            float d0 = float.PositiveInfinity;

            IrradiancePoint p1 = null;
            float d1 = float.PositiveInfinity;

            foreach (var p in cell)
            {
                var delta = p.Position.Y - position.Y;
                if (delta <= 0.0f && -delta <= d0)
                {
                    d0 = -delta;
                    p0 = p;
                }
                else if (delta > 0.0f && delta <= d1)
                {
                    d1 = delta;
                    p1 = p;
                }
            }

            // When only one side has a point, that point is used unblended.
            if (p0 == null)
                return p1;
            else if(p1 == null)
                return p0;
            else
            {
                // Prevents a division by zero in the blend weight below.
                if ((d0 + d1) == 0.0f)
                    return p0;

                // The weight d0 / (d0 + d1) moves toward p1 as the query rises away from p0. For
                // example, with p0 at Y 0, p1 at Y 4 and the query at 1, f = 0.25, so the result
                // is 75% p0.
                inPlacePoint.InPlaceLerp(p0, p1, d0 / (d0 + d1));
                return inPlacePoint;
            }
        }

        /// <summary>
        /// Reads the module directly, so a module must be loaded.
        /// </summary>
        public IEnumerable<IrradiancePoint> AllPoints
        {
            get { return module.AllPoints; }
        }

        public IrradiancePoint GlobalPoint
        {
            get { return module.GlobalPoint; }
        }
    }
}
