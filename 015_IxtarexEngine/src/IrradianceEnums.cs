namespace Ixtarex.Engine
{
    /// <summary>
    /// Serialization enum for selecting the <see cref="IrradianceBaker"/> type that should be used.
    /// </summary>
    public enum IrradianceBaker
    {
        /// <summary>
        /// Stored by name or ordinal in serialized data, so appending new bakers keeps existing
        /// values valid; reordering does not.
        /// </summary>
        BuiltIn,
        Enlighten
    }

    /// <summary>
    /// Serializeable enum to indicate which type of input to voxelizer should be used.
    /// </summary>
    public enum IrradianceVoxelizerInput
    {
        /// <summary>
        /// Specify nothing to have to prepare custom voxelizer input points.
        /// </summary>
        None,

        /// <summary>
        /// The voxelizer will automatically be filled with navigable points.
        /// </summary>
        NavMesh,

        /// <summary>
        /// A custom mesh can be specified for the voxelizer to take points from.
        /// </summary>
        CustomMesh
    }
}
