/*
 * Builds a sprite's 2D box and its center in the X/Z ground plane from a game object's world
 * position and a footprint, for use as a graph node. The footprint comes either from a building
 * component or from a width and depth passed in.
 */
using Ixtarex.Engine;

using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Graphics._2D;
using Game.Utils;
using Game.Utils.Extensions;
namespace Game.Components.Graphics._2D
{
    // Represent the informations about the SpriteComponent which are used for the graph decomposition
    public class SpriteGraphNode_cl : GraphNodeInfo_cl
    {
        public SpriteGraphNode_cl(GameObject go, BuildingComponent bc)
        {
            // Both edges are pulled in by a sixteenth of a unit, so footprints that touch end up a
            // small gap apart. Example: X=10 and width 2 give MinX 9.0625, MaxX 9.9375 and CenterX
            // 9.5.
            float offset = 1f / 16f;

            // Init the constructor
            this.MaxX = go.WorldPosition.X;
            // World Z is stored as the node's Y axis. The world position is treated as the max
            // corner, and the box reaches half the footprint back from it.
            this.MaxY = go.WorldPosition.Z;

            this.MinX = this.MaxX - ((float)bc.Width * 0.5f) + offset;
            this.MinY = this.MaxY - ((float)bc.Depth * 0.5f) + offset;

            this.MaxX = (this.MaxX - offset);
            this.MaxY = (this.MaxY - offset);

            // Compute the Center coords
            this.CenterX = (this.MaxX + this.MinX) / 2;
            this.CenterY = (this.MaxY + this.MinY) / 2;


        }

		/// <summary>
		/// Does the same computation as the building-based constructor, but takes the footprint
		/// directly instead of reading it from a BuildingComponent.
		/// </summary>
		public SpriteGraphNode_cl(GameObject go,float width,float depth)
		{
			float offset = 1f / 16f;

			// Init the constructor
			this.MaxX = go.WorldPosition.X;
			this.MaxY = go.WorldPosition.Z;

			this.MinX = this.MaxX - (width * 0.5f) + offset;
			this.MinY = this.MaxY - (depth * 0.5f) + offset;

			this.MaxX = (this.MaxX - offset);
			this.MaxY = (this.MaxY - offset);

			// Compute the Center coords
			this.CenterX = (this.MaxX + this.MinX) / 2;
			this.CenterY = (this.MaxY + this.MinY) / 2;
		}
    }
}
