/*
 * Tile bounds as minimum and maximum X and Y on two axes.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public interface AabbTile
    {
        float MinX { get; }
        float MinY { get; }
        float MaxX { get; }
        float MaxY { get; }
    }
}
