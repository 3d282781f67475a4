/*
 * Draws an axis-aligned wire box between the Min and Max corners as a mesh. Each change of Min,
 * Max or Color, and each override change, clears the mesh parts, rebuilds one wire cube and
 * refreshes the bounding box, so the mesh follows the latest values. An override colour, while
 * set, replaces Color in the drawing without changing Color itself.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Graphics/Geometry/Box Wireframe")]
    public class BoxWireframe : MeshComponent
    {
        Vector3 min;
        Vector3 max;
        Color32 color;
	Color32? overrideColor;
        public BoxWireframe() : this(Color32.Yellow)
        {
        }
        public BoxWireframe(Color32 color)
        {
            this.Color = color;
        }
        void UpdateMesh()
        {
            // The cube is centred on the midpoint and sized by the full extent: Min (0,0,0) and
            // Max (2,4,6) give centre (1,2,3) and size (2,4,6).
            Vector3 center = (Max + Min) * 0.5f;
	    Color32 color_ = (overrideColor != null) ? overrideColor.Value : color;
	    ClearParts();
            GeometryFactory.CreateWireCube(this, center, Max - Min, color_);
            UpdateBoundingBox();
        }
        public Vector3 Min
        {
            get { return min; }
            set {
                // Setting an equal value skips the rebuild.
                if (min != value)
                {
                    min = value;
                    UpdateMesh();
                }
            }
        }
        public Vector3 Max
        {
            get { return max; }
            set {
                if (max != value)
                {
                    max = value;
                    UpdateMesh();
                }
            }
        }

        void UpdateSize()
        {
            Vector3 center = (Max + Min) * 0.5f;
			Vector3 size = (Max - Min) * 0.5f;
            GameObject.LocalPosition = center;
            GameObject.LocalScale = size;
        }
        public Color32 Color
        {
            get { return color; }
            set
            {
                if (!color.Equals(value))
                {
                    color = value;
                    UpdateMesh();
                }
            }
        }

	public void SetOverrideColor(Color32 color){
	    // Unlike the Color setter, this always rebuilds, even when the same colour is passed
	    // again.
	    overrideColor = color;
	    UpdateMesh();
	}
	public void RemoveOverrideColor(){
	    overrideColor = null;
	    UpdateMesh();
	}
        [StructLayout(LayoutKind.Sequential)]
        private struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;
            [VertexColor]
            public Color32 Color;
        }
    }
}
