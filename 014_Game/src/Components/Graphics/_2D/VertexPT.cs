/*
 * Position and texture vertex whose fields, unlike its siblings', carry no vertex attributes.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;

namespace Game.Components.Graphics._2D
{
	public struct VertexPT
	{
		public Vector3 Position;
		public Vector2 Texture;
	}
}
