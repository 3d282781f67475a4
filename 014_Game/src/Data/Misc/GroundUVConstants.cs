/*
 * Index constants for ground tile UVs in three groups: layer 0 masks take negative values from -1
 * to -8, layer 1 road tiles take 0 to 15, and the water layer reuses values from that same range.
 */
namespace Game.Data.Misc
{
    public static class GroundUVConstants
    {
        public const int LAYER_0_NO_MASKS = -1;
        public const int LAYER_0_CORNER_MASK = -2;
        public const int LAYER_0_WATER_CORNER_MASK = -5;
        public const int LAYER_0_INV_CORNER_MASK = -6;
        /// <summary>
        /// Layer 0 values do not run in declaration order: corner is -2, the wide edges -3 and -4,
        /// then water corner -5 and inverted corner -6.
        /// </summary>
        public const int LAYER_0_HORIZ_WIDE_EDGE_MASK = -3;
        public const int LAYER_0_VERT_WIDE_EDGE_MASK = -4;
        public const int LAYER_0_HORIZ_EDGE_MASK = -7;
        public const int LAYER_0_VERT_EDGE_MASK = -8;

        public const int LAYER_1_STRAIGHT_TILE = 0;
        public const int LAYER_1_STRAIGHT_TILE_90 = 1;

        /// <summary>
        /// Rotated variants are not sequential: curve 90 is 5 while 270 is 3, and likewise for T
        /// and dead-end tiles, so use the names rather than adding an offset.
        /// </summary>
        public const int LAYER_1_CURVE_TILE = 2;
        public const int LAYER_1_CURVE_TILE_90 = 5;
        public const int LAYER_1_CURVE_TILE_180 = 4;
        public const int LAYER_1_CURVE_TILE_270 = 3;

        public const int LAYER_1_T_TILE = 6;
        public const int LAYER_1_T_TILE_90 = 9;
        public const int LAYER_1_T_TILE_180 = 8;
        public const int LAYER_1_T_TILE_270 = 7;

        public const int LAYER_1_CROSSROAD_TILE = 10;

        public const int LAYER_1_DEADEND_TILE = 11;
        public const int LAYER_1_DEADEND_TILE_90 = 14;
        public const int LAYER_1_DEADEND_TILE_180 = 12;
        public const int LAYER_1_DEADEND_TILE_270 = 13;

        public const int LAYER_1_SINGLE_TILE = 15;

        /// <summary>
        /// Water values overlap layer 1 values, such as 0 for both outer corners and the straight
        /// tile, so a value is read only together with its layer.
        /// </summary>
        public const int LAYER_W_OUTER_CORNERS = 0;
        public const int LAYER_W_INNER_CORNERS = 10;
        public const int LAYER_W_VERT_EDGES = 7;
        public const int LAYER_W_HORIZ_EDGES = 13;
        public const int LAYER_W_VOID = 15;
    }
}
