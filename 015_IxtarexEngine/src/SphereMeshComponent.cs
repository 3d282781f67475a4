/*
 * Builds a sphere mesh of the given Radius around a fixed center, using the inherited Color. It
 * keeps the existing part's material, or creates a default one, across each rebuild. The base
 * class calls UpdateGeometry on creation and on each later property change.
 */
using System.Linq;

using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Spherical mesh procedurally generated
    /// </summary>
    [Component( "Geometry/Sphere Mesh" )]
    public class SphereMeshComponent: GeometryMeshComponent, IFastAccess
    {
        /// <summary>
        /// Has no setter, so the sphere is always centered at the zero vector.
        /// </summary>
        private Vector3 center = Vector3.Zero;
        private float radius = 1f;

        public float Radius
        {
            get { return radius; }
            set { this.NotifySet( ref radius, value, nameof( Radius ) ); }
        }

        protected override void UpdateGeometry()
        {
            // The material is read before ClearParts discards the part that owns it.
            var material = PartCount > 0 ? Parts.First().Material : null;
            try
            {
                if( material == null )
                    material = CreateDefaultMaterial();

                // Balanced by the Dispose in the finally block.
                material?.Grab();

                ClearParts();
                GeometryFactory.CreateSphere( this,
                                              center, radius,
                                              Color.ToColor32(), material,
                                              64, 32 );
            }
            finally
            {
                material?.Dispose();
            }
        }
    }
}
