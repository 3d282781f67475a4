/*
 * Builds a sprite grid node's 2D box from a game object's world position, with world X as grid X
 * and world Z as grid Y. The position is the max corner, the min corner lies half the width and
 * depth below it, and both corners then move inward by 0.0625.
 */
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Components.Graphics._2D
{
    ///<summary>
    ///component sprite grid node
    ///<summary>
    public class SpriteGridNode_cl : Game.Utils.GridNodeInfo_cl
    {
        public bool NeedAdd = true;
        public bool NeedRemove = false;
        public bool NeedModify = false;

        public int RenderLayerId = -1;
        public int TextureId = -1;
        public int RegistrationId = -1;
        public int VertexId = -1;
        public int IndexId = -1;


        public SpriteGridNode_cl(GameObject go, Game.Components.Gameplay.Buildings.Generic.BuildingComponent bc)
        {
            float GRID_HALF_EPSILON = 0.0625f;


            MaxX = go.WorldPosition.X;
            MaxY = go.WorldPosition.Z;
            // Example: X = 10 and Width = 4 give MinX = 10 - 2 + 0.0625 = 8.0625, and the next
            // step makes MaxX = 9.9375.
            MinX = MaxX - bc.Width * 0.5f + GRID_HALF_EPSILON;
            MinY = MaxY - bc.Depth * 0.5f + GRID_HALF_EPSILON;

            MaxX -= GRID_HALF_EPSILON;
            MaxY -= GRID_HALF_EPSILON;

        }
        /// <summary>
        /// Same bounds as the other constructor, with width and depth passed in directly.
        /// </summary>
        public SpriteGridNode_cl(GameObject go, float width, float depth)
        {
            float GRID_HALF_EPSILON = 0.0625f;


            MaxX = go.WorldPosition.X;
            MaxY = go.WorldPosition.Z;
            MinX = MaxX - width * 0.5f + GRID_HALF_EPSILON;
            MinY = MaxY - depth * 0.5f + GRID_HALF_EPSILON;

            MaxX -= GRID_HALF_EPSILON;
            MaxY -= GRID_HALF_EPSILON;
        }
    }
}
