/*
 * Vertex layout with position, color and one texture coordinate, each bound through vertex
 * attributes.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;

namespace Game.Components.Graphics._2D
{ 
    public struct VertexPCT
	{
        [VertexPosition]
        public Vector3 Position;
        [VertexColor(0)]
        public Color32 Color;
        [VertexTexture(0)]
        public Vector2 Texture;
	}
}
