namespace Ixtarex.Engine
{
    /// <summary>
    /// The light type to use.
    /// </summary>
    public enum LightType
    {
        /// <summary>
        /// Disabled light.
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// A standard point light that will light from its position in all directions.
        /// </summary>
        Point = 1,

        /// <summary>
        /// A standard spot light that will light from its position in the specified direction.
        /// </summary>
        Spot = 2,

        /// <summary>
        /// A directional light that has no position but only direction in its <see cref="LightComponent.LightNode"/> parent.
        /// </summary>
        Directional = 3,
        
        /// <summary>
        /// A linear light type, that will have a position and a size. Only the xz sizes on the parent will be used.
        /// </summary>
        Linear = 4,
    }
}
