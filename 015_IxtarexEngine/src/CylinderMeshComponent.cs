/*
 * Builds a cone or cylinder mesh running from position to position + direction. The start radius
 * is Radius, and the end radius is EndRadius unless UniformRadius is set, in which case both ends
 * use Radius. Changing any property makes the base class rebuild the mesh. Like the other shape
 * components, it reuses the current part's material, or creates a default one, across the rebuild.
 */
using System;
using System.Linq;

using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Mesh for cone or cylinder shape generated procedurally.
    /// Cone apex is aligned with mesh local +Y axis
    /// </summary>
    [Component( "Geometry/Cylinder Mesh" )]
    public class CylinderMeshComponent: GeometryMeshComponent, IFastAccess
    {
        /// <summary>
        /// Position and direction have no setters, so the shape always spans from the origin to
        /// Vector3.Up.
        /// </summary>
        private Vector3 position = Vector3.Zero;
        private float radius = 1f;
        private Vector3 direction = Vector3.Up;
        private bool uniformRadius = true;
        private float endRadius = 1f;
        private bool capped = false;

        /// <summary>
        /// Unlike EndRadius, this value is stored without clamping.
        /// </summary>
        public float Radius
        {
            get { return radius; }
            set { this.NotifySet( ref radius, value, nameof( Radius ) ); }
        }

        public bool UniformRadius
        {
            get { return uniformRadius; }
            set { this.NotifySet( ref uniformRadius, value, nameof( UniformRadius ) ); }
        }

        /// <summary>
        /// EndRadius is only used when UniformRadius is false.
        /// </summary>
        [VisibleIfNot( "UniformRadius" )]
        public float EndRadius
        {
            get { return endRadius; }
            // Negative input is clamped, so setting -2 stores 0.
            set { this.NotifySet( ref endRadius, Math.Max( 0f, value ), nameof( EndRadius ) ); }
        }

        public bool Capped
        {
            get { return capped; }
            set { this.NotifySet( ref capped, value, nameof( Capped ) ); }
        }

        protected override void UpdateGeometry()
        {
            // The material is taken before ClearParts removes the part that holds it.
            var material = PartCount > 0 ? Parts.First().Material : null;

            try
            {
                if( material == null )
                    material = CreateDefaultMaterial();

                material?.Grab();

                ClearParts();
                // With UniformRadius true, the stored endRadius is ignored rather than
                // overwritten, so it comes back when the flag is cleared.
                GeometryFactory.CreateCone( this,
                                            position, position + direction,
                                            radius, UniformRadius ? radius : endRadius,
                                            capped,
                                            Color.ToColor32(), material,
                                            32, 6, false, 32 );
            }
            finally
            {
                // Pairs with the Grab above and runs even if CreateCone throws.
                material?.Dispose();
            }
        }
    }
}
