/*
 * Base for procedurally built meshes. It builds the geometry once in OnCreate and rebuilds it on
 * each property change after that. Property sets made before creation only store values.
 * Subclasses override UpdateGeometry to clear parts and call a GeometryFactory builder, and can
 * call CreateDefaultMaterial when no part carries a material.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Base class for meshes that can be procedurally generated
    /// </summary>
    public abstract class GeometryMeshComponent: MeshComponent, IFastAccess
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            // Runs after base creation so Created holds during later property changes.
            UpdateGeometry();
        }

        public Color Color
        {
            get { return color; }
            set { this.NotifySet( ref color, value, nameof( Color ) ); }
        }

        /// <summary>
        /// Default geometry is empty; shape subclasses replace it.
        /// </summary>
        protected virtual void UpdateGeometry()
        {
            ClearParts();
            GeometryFactory.CreateEmpty( this );
        }

        protected override void OnPropertyChanged( string propertyName )
        {
            base.OnPropertyChanged( propertyName );

            // Skipping this before creation avoids building the geometry more than once during
            // setup.
            if( Created )
                UpdateGeometry();
        }

        /// <summary>
        /// Returns a new material on each call. The shape subclasses dispose their reference after
        /// building, inside the Grab/Dispose pair.
        /// </summary>
        protected virtual Material CreateDefaultMaterial()
        {
            var material = Material.FromFile( "StandardFlat.bdae", "" );

            material.GetParameter( "BaseColor" ).SetValue( Color.White );
            material.GetParameter( "Roughness" ).SetValue( 0.4f );
            material.GetParameter( "Metalness" ).SetValue( 0f );
            material.GetParameter( "Emissivity" ).SetValue( Vector3.Zero );

            return material;
        }

        /// <summary>
        /// Opaque mid-grey by default.
        /// </summary>
        private Color color = new Color( 0.5f, 0.5f, 0.5f, 1f );
    }
}
