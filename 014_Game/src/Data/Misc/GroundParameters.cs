/*
 * Describes one ground layer's texture atlas as a grid of NumCellsX by NumCellsY tiles and turns
 * tile positions into UV rectangles. Tile indices run row by row, and CalcUV for a Ground first
 * lets the ground pick its tile from the caller's seed mixed with this layer's Seed.
 */
using System;
using System.Linq;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic;
using Game.Data.Generic.Cells;

namespace Game.Data.Misc
{
    public class GroundParameters : BaseData, GenericElement<int> // Id is the layer
    {
        /// <summary>
        /// Read from the first parameter row, or 1 from Empty when the table has no rows.
        /// </summary>
        public static int NumProfiles => Grounds.ParamsTable.FirstOrDefault()?.ProfileCount ?? Empty.ProfileCount;

        public int Layer { get; set; } = -1; 
        public int ProfileCount { get; set; } = 1;
        public int NumCellsX { get; set; } = 1;
        public int NumCellsY { get; set; } = 1;
        public float UEpsilon { get; set; } = 0.01f;
        public float VEpsilon { get; set; } = 0.01f;
        public ColourCell AltTint { get; set; } = new ColourCell(0xFFFFFFFF);

        public int Id => Layer;
        public int Seed { get; set; }
        public bool IsValid => NumCellsX > 0 && NumCellsY > 0;
        public int NumTiles => NumCellsX * NumCellsY;

        public int ToIndex(int tileX, int tileY)
        {
            // Row-major: with NumCellsX 4, tile (1, 2) maps to 2 * 4 + 1 = 9.
            return tileY * NumCellsX + tileX;
        }
        
        public void FromIndex(int index, out int tileX, out int tileY) 
        {
            // Inverse of ToIndex: 9 with NumCellsX 4 gives tileY 2 and tileX 1; NumCellsX must be
            // non-zero or DivRem throws.
            tileY = Math.DivRem(index, NumCellsX, out tileX);
        }

        public GroundUV CalcUV(Ground g, int seed) 
        {
            g = g.SelectTile(seed ^ Seed);
            return CalcUV(g.TileX, g.TileY, g.ApplyEpsilon);
        }

        public GroundUV CalcUV(int index, bool applyEpsilon)
        {
            FromIndex(index, out int tileX, out int tileY);
            return CalcUV(tileX, tileY, applyEpsilon);
        }

        public GroundUV CalcUV(int tileX, int tileY, bool applyEpsilon)
        {
            // Counts below 1 are treated as 1, and positions past the last column or row are
            // clamped to it, so too-large input yields the edge tile.
            int nx = Math.Max(1, NumCellsX);
            int ny = Math.Max(1, NumCellsY);

            int ix = Math.Min(nx - 1, tileX);
            int iy = Math.Min(ny - 1, tileY);

            float dx = 1.0f / nx;
            float dy = 1.0f / ny;

            // Epsilon pulls every edge inward: with 4 columns, tileX 1 and UEpsilon 0.01, u runs
            // from 0.26 to 0.49 instead of 0.25 to 0.5.
            if (applyEpsilon)
            {
                return new GroundUV
                    (
                        ix * dx + UEpsilon, ix * dx + dx - UEpsilon,
                        iy * dy + VEpsilon, iy * dy + dy - VEpsilon
                    );
            }
            else 
            {
                return new GroundUV
                    (
                        ix * dx, ix * dx + dx,
                        iy * dy, iy * dy + dy
                    );
            }
        }

        public static readonly GroundParameters Empty = new GroundParameters();
    }
}
