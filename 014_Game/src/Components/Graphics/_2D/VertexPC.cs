/*
 * Vertex layout with a position and one color, bound through vertex attributes.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;

namespace Game.Components.Graphics._2D
{ 
    public struct VertexPC
	{
        [VertexPosition]
        public Vector3 Position;
        [VertexColor(0)]
        public Color32 Color;
	}
}
