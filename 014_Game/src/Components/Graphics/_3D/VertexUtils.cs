/*
 * Declares a vertex layout of a position and one color, tagged by engine attributes.
 */
using Ixtarex.Engine;
namespace Game.Components.Graphics._3D
{
    public class VertexUtils
    {
        public struct VertexPC_cl
        {
            [VertexPosition] public Vector3 Position;
            [VertexColor(0)] public Color32 Color;
        }
    }

}
