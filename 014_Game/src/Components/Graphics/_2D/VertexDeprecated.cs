/*
 * Vertex layout bound through vertex attributes: a position, a UV on texture channel 0, two
 * Vector4 values on texture channels 1 and 2, and multiply and add colors on color channels 0 and
 * 1.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;

namespace Game.Components.Graphics._2D
{ 
    public struct VertexDeprecated
	{
        [VertexPosition]
        public Vector3 Position;
        [VertexTexture(0)]
        public Vector2 Texture;
        [VertexTexture(1)]
        public Vector4 BendPosition;
        [VertexTexture(2)]
        public Vector4 PivotXYZ_ScaleW;

        [VertexColor(0)]
        public Color32 ColorMultiply;
        [VertexColor(1)]
        public Color32 ColorAdd;
	}
}
