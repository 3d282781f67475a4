/*
 * Chooses three UV rectangles (main ground, mask and the ground or foam seen through the mask) for
 * a main tile where it meets its left, opposite and right neighbours. The four grounds are reduced
 * to a pattern code by numbering distinct ids in order of first appearance, and each generator
 * switches on that code with ground priorities, water flags and the favoured side to pick a mask
 * type. Masks come from the last tiles of the layer-0 atlas and foam from the water atlas.
 */
using System;
using System.Collections.Generic;
using Game.Data.Misc.Extensions;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Misc
{
    public class GroundUV3 
    {
        /// <summary>
        /// Main ground UV, mask brush UV, and the UV of the second texture blended through the
        /// mask; for water this third slot holds foam.
        /// </summary>
        public GroundUV uvMain;
        public GroundUV uvMask;
        public GroundUV uvOther;

        public GroundUV3(GroundUV main, GroundUV mask, GroundUV other)
        {
            uvMain = main;
            uvMask = mask;
            uvOther = other;
        }

        #region Rotations
        /// <summary>
        /// Rotates each rectangle through its own RotateCW and returns this instance, not a copy.
        /// </summary>
        public GroundUV3 RotateCW()
        {
            uvMain.RotateCW();
            uvMask.RotateCW();
            uvOther.RotateCW();
            return this;
        }

        public GroundUV3 RotateCCW()
        {
            uvMain.RotateCCW();
            uvMask.RotateCCW();
            uvOther.RotateCCW();
            return this;
        }
        #endregion

        public override string ToString() => string.Format("Main={0}", uvMain);

        // Important definitions:
        // 1. Pattern is determined by 4 tiles:
        //
        // | 1 | 2 |
        // | 0 | 3 |
        //
        // with 0 - main, 1 - left, 2 - opposite, 3 - right.

        #region Definition 2 - Patterns

        enum EPattern 
        {
            // Each pair of bits holds the kind index of left, opposite and right, in that order.
            // Main is always kind 0, every new kind gets the next index.

            // a0 -> same kind |uvLand0 * 4|
            P00 = 0b00_00_00_00,

            // a1 -> |uvLand0 * 3 + uvLand1|
            P01 = 0b00_00_00_01,
            P02 = 0b00_01_00_00,
            P03 = 0b00_00_01_00,

            // a2 -> two neighbours of the same other kind
            P04 = 0b00_00_01_01,
            P05 = 0b00_01_01_00,

            P06 = 0b00_00_01_10,
            P07 = 0b00_01_10_00,
            /// <summary>
            /// P08: left and right share one other kind while opposite matches main, e.g. ids main
            /// 5, left 7, opposite 5, right 7 number as 0, 1, 0, 1.
            /// </summary>
            P08 = 0b00_01_00_01,

            /// <summary>
            /// P09 to P14 bring a third kind or have all neighbours differ from main; with P00 to
            /// P08 they cover all 15 ways four ids can group, P14 being four distinct ids.
            /// </summary>
            P09 = 0b00_01_00_10,
            P10 = 0b00_01_01_01,
            P11 = 0b00_01_01_10,
            P12 = 0b00_01_10_10,
            P13 = 0b00_01_10_01,
            P14 = 0b00_01_10_11,
        }

        #endregion

        #region Definition 3 - Masks

        // Each mask type selects a 2x2 brush that is used by the pattern.
        // None is trivial case, all others blend |main|other| along a side.
        private enum EMaskType 
        {
            /// <summary>
            /// Corner, Edge and WideEdge each have their own special atlas tiles; Edge and WideEdge
            /// also have horizontal and vertical variants chosen by side.
            /// </summary>
            None, Corner, Edge, WideEdge
        }

        #endregion

        #region Definition 1 - [[ IDs ]]

        /// <summary>
        /// An id already in seen keeps its index and a new one gets the next, appended as two new
        /// low bits; a fourth distinct id gets 3, the largest value two bits hold.
        /// </summary>
        static int _CalcPattern(int pattern, IList<int> seen, Ground ground)
        {
            int position = seen.IndexOf(ground.Id);
            if (position == -1)
            {
                position = seen.Count;
                seen.Add(ground.Id);
            }        
            return (pattern << 2) | position;
        }

        // Calculates pattern 
        static EPattern _CalcPattern(Ground g0, Ground g1, Ground g2, Ground g3)
        {
            List<int> seen = new List<int>();
            
            int result = 0;
            result = _CalcPattern(result, seen, g0);
            result = _CalcPattern(result, seen, g1);
            result = _CalcPattern(result, seen, g2);
            result = _CalcPattern(result, seen, g3);
            return (EPattern)result;
        }

        static bool _AreAllDifferent(Ground g0, Ground g1, Ground g2)
        {
            return g0 != g1 && g1 != g2 && g2 != g0;
        }

        #endregion

        #region Definition 4 - [[ Parameters of special tiles ]]

        /// <summary>
        /// Mask tiles sit at the end of the layer-0 atlas, counted back from the last tile; in a 4
        /// by 4 atlas the corner mask is index 14, tile (2, 3). The atlas needs at least 8 tiles
        /// for every offset here to stay non-negative.
        /// </summary>
        static GroundUV _GetMaskCornerUV(GroundParameters p) => p.CalcUV(p.NumTiles - 2, true);
        static GroundUV _GetMaskHEdgeUV(GroundParameters p) => p.CalcUV(p.NumTiles - 7, true);
        static GroundUV _GetMaskVEdgeUV(GroundParameters p) => p.CalcUV(p.NumTiles - 8, true);
        static GroundUV _GetMaskHWideEdgeUV(GroundParameters p) => p.CalcUV(p.NumTiles - 3, true);
        static GroundUV _GetMaskVWideEdgeUV(GroundParameters p) => p.CalcUV(p.NumTiles - 4, true);
        static GroundUV _GetNoMasksUV(GroundParameters p) => p.CalcUV(p.NumTiles - 1, true);
        static GroundUV _GetMaskWaterCornerUV(GroundParameters p) => p.CalcUV(p.NumTiles - 5, true);
        static GroundUV _GetInvMaskCornerUV(GroundParameters p) => p.CalcUV(p.NumTiles - 6, true);

        #endregion

        #region Layer 0 generation

        static GroundUV3 _GenerateForLayer0(GroundParameters p, int seed, ESide side, EMaskType maskType, Ground main, Ground other = null)
        {
            // The main UV depends only on main and seed, so changing the mask type never changes
            // which main tile is drawn.
            GroundUV mainUV = p.CalcUV(main, seed);
            
            switch(maskType)
            {
                case EMaskType.Corner:
                {
                    return new GroundUV3(mainUV, _GetMaskCornerUV(p), p.CalcUV(other, seed));
                }

                case EMaskType.WideEdge:
                {
                    if (side.IsHorizontal()) return new GroundUV3(mainUV, _GetMaskHWideEdgeUV(p), p.CalcUV(other, seed));
                    else return new GroundUV3(mainUV, _GetMaskVWideEdgeUV(p), p.CalcUV(other, seed));
                }

                case EMaskType.Edge:
                {
                    if (side.IsHorizontal()) return new GroundUV3(mainUV, _GetMaskHEdgeUV(p), p.CalcUV(other, seed));
                    else return new GroundUV3(mainUV, _GetMaskVEdgeUV(p), p.CalcUV(other, seed));
                }

                case EMaskType.None:
                {
                }
                break;
            }

            // With no mask the main UV is repeated as other, so only the main ground shows.
            return new GroundUV3(mainUV, _GetNoMasksUV(p), mainUV);
        }

        public enum EPriority 
        {
            Left, Right
        }

        public enum ESide 
        {
            Top, Right, Bottom, Left
        }

        public static GroundUV3 GenerateForLayer0(int seed, Ground main, Ground left, Ground opposite, Ground right, EPriority priority, ESide side)
        {
            GroundParameters p = Grounds.ParamsLayer0;
            EPattern pattern = _CalcPattern(main, left, opposite, right);

            switch(pattern)
            {
                // [ 0.0 ] All grounds are the same -> no masks
                case EPattern.P00:
                {
                    return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                }

                // [ 0.1 ] A single different neighbour -> no masks
                case EPattern.P01:
                case EPattern.P03:
                case EPattern.P02:
                {
                    return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                }

                // Opposite and right share a kind other than main. Main keeps its own texture only
                // when it outranks opposite; otherwise a wide edge blends opposite in, with side
                // rotated when left is favoured.
                case EPattern.P04:
                {
                    if (main.Priority > opposite.Priority) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);

                    if (priority == EPriority.Left) side = side.RotateRight();
                    return _GenerateForLayer0(p, seed, side, EMaskType.WideEdge, main, opposite);
                }

                // Mirror of P04 with left and opposite sharing the kind; here side is rotated when
                // right is favoured.
                case EPattern.P05:
                {
                    if (main.Priority > opposite.Priority) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);

                    if (priority == EPriority.Right) side = side.RotateLeft();
                    return _GenerateForLayer0(p, seed, side, EMaskType.WideEdge, main, opposite);
                }

                // Opposite and right each have their own kind; the edge toward right is drawn only
                // when right is favoured and main does not outrank it.
                case EPattern.P06:
                {
                    if (priority == EPriority.Left || main.Priority > right.Priority) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                    return _GenerateForLayer0(p, seed, side, EMaskType.Edge, main, right);
                }
 
                case EPattern.P07:
                {
                    // Mirror of P06: the edge toward left needs left favoured and main not
                    // outranking it.
                    if (priority == EPriority.Right || main.Priority > left.Priority) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                    return _GenerateForLayer0(p, seed, side, EMaskType.Edge, main, left);
                }

                case EPattern.P08:
                {
                    // Left and right share a kind while opposite matches main: a corner blends
                    // left in unless main outranks it or it is water.
                    if (main.Priority > left.Priority || left.IsWater) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                    return _GenerateForLayer0(p, seed, side, EMaskType.Corner, main, left);
                }
                
                case EPattern.P09:
                {
                    // Left and right differ from each other and from main. With neither neighbour
                    // water and main water, main is replaced by the higher-priority neighbour's
                    // shore, right on a tie; e.g. left 3, right 2 and EPriority.Right give left's
                    // shore blended with right.
                    if (left.IsWater || right.IsWater) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);

                    if (main.IsWater) 
                    {
                        Ground shore = (left.Priority > right.Priority) ? left.ShoreTile : right.ShoreTile;
                        Ground other = (priority == EPriority.Left) ? left : right;
                        return _GenerateForLayer0(p, seed, side, EMaskType.Edge, shore, other);
                    }
                    
                    return _GenerateForLayer0(p, seed, side, EMaskType.None, main, left);
                }

                case EPattern.P11:
                case EPattern.P12:
                case EPattern.P14:
                {
                    // Water main is first swapped for the stronger side neighbour's shore; an edge
                    // is then drawn toward the favoured neighbour only if it outranks the new
                    // main, e.g. EPriority.Left, main 2, left 5.
                    if (main.IsWater)
                    {
                        main = (left.Priority > right.Priority) ? left.ShoreTile : right.ShoreTile;
                    }

                    if (priority == EPriority.Left && main.Priority < left.Priority) return _GenerateForLayer0(p, seed, side, EMaskType.Edge, main, left);
                    if (priority == EPriority.Right && main.Priority < right.Priority) return _GenerateForLayer0(p, seed, side, EMaskType.Edge, main, right);
                    
                    return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                }

                case EPattern.P10: 
                {
                    // All three neighbours share one kind, so a corner always blends opposite in,
                    // whatever the priorities or water flags.
                    return _GenerateForLayer0(p, seed, side, EMaskType.Corner, main, opposite);
                }

                case EPattern.P13:
                {
                    // Left and right share one kind and opposite has a third; the corner uses left
                    // unless it is water.
                    if (left.IsWater) return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                    return _GenerateForLayer0(p, seed, side, EMaskType.Corner, main, left);
                }

                default:
                {
                    return _GenerateForLayer0(p, seed, side, EMaskType.None, main);
                }
            }
        }

        #endregion

        #region Layer W generation

        /// <summary>
        /// Foam tiles are fixed indices in the water atlas with no epsilon; in a 4 by 4 grid index
        /// 13 is tile (1, 3). Outer corner foam is the 0 to 0.5 rectangle in u and v.
        /// </summary>
        static GroundUV _GetHEdgeFoamUV(GroundParameters p) => p.CalcUV(13, false);
        static GroundUV _GetVEdgeFoamUV(GroundParameters p) => p.CalcUV(7, false);
        static GroundUV _GetInnerCornerFoamUV(GroundParameters p) => p.CalcUV(10, false);
        static GroundUV _GetOuterCornerFoamUV(GroundParameters p) => new GroundUV(0, 0.5f, 0, 0.5f); 

        static GroundUV _GetNoFoamUV(GroundParameters p)
        {
            GroundUV uv = p.CalcUV(15, false);
            // Collapses tile 15 to a zero-area rectangle at its mid values, so every vertex
            // samples the same point.
            return new GroundUV(uv.mid.u, uv.mid.u, uv.mid.v, uv.mid.v);
        }

        /// <summary>
        /// FleetingCorner pairs the water corner mask with no foam; InnerCorner pairs the plain
        /// corner mask with inner corner foam.
        /// </summary>
        enum EWaterMaskType 
        {
            None, 
            InnerCorner, 
            FleetingCorner,
            Edge,
            WideEdge
        }

        static GroundUV3 _GenerateForLayerW(GroundParameters p0, GroundParameters pW, int seed, ESide side, EWaterMaskType maskType, Ground shore = null)
        {
            // Each masked case takes its shore tile and mask from the layer-0 parameters and its
            // foam from the water parameters.
            switch(maskType)
            {
                case EWaterMaskType.InnerCorner:
                {
                    GroundUV shoreUV = p0.CalcUV(shore, seed);

                    return new GroundUV3(shoreUV, _GetMaskCornerUV(p0), _GetInnerCornerFoamUV(pW)); 
                }

                case EWaterMaskType.FleetingCorner:
                {
                    GroundUV shoreUV = p0.CalcUV(shore, seed);
                    return new GroundUV3(shoreUV, _GetMaskWaterCornerUV(p0), _GetNoFoamUV(pW));
                }

                case EWaterMaskType.WideEdge:
                {
                    GroundUV shoreUV = p0.CalcUV(shore, seed);

                    if (side.IsHorizontal()) return new GroundUV3(shoreUV, _GetMaskHWideEdgeUV(p0), _GetHEdgeFoamUV(pW));
                    else return new GroundUV3(shoreUV, _GetMaskVWideEdgeUV(p0), _GetVEdgeFoamUV(pW));
                }

                case EWaterMaskType.Edge:
                {
                    GroundUV shoreUV = p0.CalcUV(shore, seed);

                    if (side.IsHorizontal()) return new GroundUV3(shoreUV, _GetMaskHEdgeUV(p0), _GetHEdgeFoamUV(pW));
                    else return new GroundUV3(shoreUV, _GetMaskVEdgeUV(p0), _GetVEdgeFoamUV(pW));
                }

                case EWaterMaskType.None:
                {
                }
                break;
            }

            // Without a mask the ground UV is GroundUV.DontMatter, paired with the no-mask tile
            // and the empty foam rectangle.
            return new GroundUV3(GroundUV.DontMatter, _GetNoMasksUV(p0), _GetNoFoamUV(pW));
        }

        public static GroundUV3 GenerateForLayerW(int seed, Ground main, Ground left, Ground opposite, Ground right, EPriority priority, ESide side)
        {
            GroundParameters p0 = Grounds.ParamsLayer0;
            GroundParameters pW = Grounds.ParamsLayerW;

            // A non-water main ignores its neighbours: it always gets its own shore tile under the
            // inverted corner mask with outer corner foam.
            if (!main.IsWater)
            {
                GroundUV shoreUV = p0.CalcUV(main.ShoreTile, seed);  
                return new GroundUV3(shoreUV, _GetInvMaskCornerUV(p0), _GetOuterCornerFoamUV(pW));
            }

            EPattern pattern = _CalcPattern(main, left, opposite, right);

            switch(pattern)
            {
                // [ 0.0 ] [ 0.3 ]
                case EPattern.P00:
                case EPattern.P03:
                {
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.None);
                }

                case EPattern.P01:
                {
                    // Only right differs: a fleeting corner with right's shore appears only when
                    // right is favoured; P02 mirrors this for left.
                    if (priority == EPriority.Right) return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.FleetingCorner, right.ShoreTile);
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.None);
                }

                case EPattern.P02:
                {
                    if (priority == EPriority.Left) return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.FleetingCorner, left.ShoreTile);
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.None);
                }

                case EPattern.P04:
                {
                    if (priority == EPriority.Left) side = side.RotateRight();
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.WideEdge, opposite.ShoreTile);
                }

                case EPattern.P05:
                {
                    if (priority == EPriority.Right) side = side.RotateLeft();
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.WideEdge, opposite.ShoreTile);
                }

                case EPattern.P06:
                {
                    // Edges use the shore of the single side neighbour that differs, right for P06
                    // and left for P07, rotating side when the other side is favoured.
                    if (priority == EPriority.Left) side = side.RotateRight();
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.Edge, right.ShoreTile);
                }

                case EPattern.P07:
                {
                    if (priority == EPriority.Right) side = side.RotateLeft();
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.Edge, left.ShoreTile);
                }
 
                
                // [ 0.8 ] [ 1.3 ] [ 2.1 ] [ 2.4 ]
                case EPattern.P08:
                case EPattern.P09:
                case EPattern.P13:
                case EPattern.P14:
                {
                    // Left and right both differ from water main: the inner corner uses the
                    // higher-priority one's shore, right on a tie; e.g. both at priority 3 gives
                    // right.ShoreTile.
                    if (left.Priority > right.Priority) return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.InnerCorner, left.ShoreTile);
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.InnerCorner, right.ShoreTile);
                }

                // [ 2.0 ] [ 2.2 ] [ 2.3 ]
                case EPattern.P10:
                case EPattern.P11:
                case EPattern.P12:
                {
                    // Opposite differs from main in each of these, so its shore fills the inner
                    // corner whatever the side neighbours are.
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.InnerCorner, opposite.ShoreTile);
                }

                default:
                {
                    return _GenerateForLayerW(p0, pW, seed, side, EWaterMaskType.None);
                }
            }
        }
        #endregion 
    }
}
