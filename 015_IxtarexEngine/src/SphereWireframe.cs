/*
 * Draws a wire sphere as two 100-segment unit circles around the local origin, one in the plane
 * with normal Up and one with normal Right, sharing a depth-tested, depth-writing colour-blend
 * material. The mesh is rebuilt only when Color changes; Radius is applied by scaling the game
 * object uniformly, which happens when Radius changes and again on each editor update.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Graphics/Geometry/Sphere Wireframe")]
    public class SphereWireframe : MeshComponent
    {
        Color32 color;
        private float radius = 1f;
        public SphereWireframe() : this(Color32.Yellow) { }
        public SphereWireframe(Color32 color)
        {
            this.Color = color;
        }
        void UpdateMesh()
        {
            ClearParts();
            // Dispose is called on the material once both circles are built.
            using (var mat = Material.CreateDefault(DefaultMaterialType.ColorBlend))
            {
                mat.DepthTestEnabled = true;
                mat.DepthWriteEnabled = true;

                GeometryFactory.CreateCircle(this, Plane.FromPointNormal(Vector3.Zero, Vector3.Up), 1f,  100, color, mat);
                GeometryFactory.CreateCircle(this, Plane.FromPointNormal(Vector3.Zero, Vector3.Right), 1f, 100, color, mat);
            }
            UpdateBoundingBox();
        }
        public void ShowInnerSphere(bool visible)
        {
        }
        public float Radius
        {
            get { return radius; }
            set {
                if (radius != value)
                {
                    radius = value;
                    UpdateSize();
                    UpdateBoundingBox();
                }
            }
        }
        public override void OnEditorUpdate()
        {
            UpdateSize();
        }

        void UpdateSize()
        {
            // Circles are built with radius 1, so a Radius of 3 gives scale (3,3,3) and a drawn
            // radius of 3 in the parent's units.
            GameObject.LocalScale = new Vector3(Radius, Radius, Radius);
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
