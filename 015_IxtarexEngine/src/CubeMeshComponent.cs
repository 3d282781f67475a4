/*
 * Builds a cube mesh from an axis-aligned box and the inherited Color. The base class rebuilds it
 * through UpdateGeometry when the component is created and on each later property change.
 */
using System.Linq;

using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Axis aligned box mesh procedurally generated
    /// </summary>
    [Component( "Geometry/Cube Mesh" )]
    public class CubeMeshComponent: GeometryMeshComponent, IFastAccess
    {
        public AxisBox3 AxisBox
        {
            get { return axisBox; }
            set { this.NotifySet( ref axisBox, value, nameof( AxisBox ) ); }
        }

        /// <summary>
        /// Default box is built from the zero vector with size 1.
        /// </summary>
        private AxisBox3 axisBox = AxisBox3.FromPointSize( Vector3.Zero, 1f );

        protected override void UpdateGeometry()
        {
            // The first part's material is read before ClearParts removes that part, so a rebuilt
            // cube keeps its material.
            var material = PartCount > 0 ? Parts.First().Material : null;

            try
            {
                if( material == null )
                    material = CreateDefaultMaterial();

                // Balanced by the Dispose in the finally block, which runs even if building the
                // cube throws.
                material?.Grab();

                ClearParts();
                GeometryFactory.CreateCube( this,
                                            axisBox.Center, axisBox.Extent,
                                            Color.ToColor32(), material );
            }
            finally
            {
                material?.Dispose();
            }
        }
    }
}
