namespace Ixtarex.Engine.Graphics
{
    /// <summary>
    /// Blend factors used when blending source and destination colors.
    /// </summary>
    public enum Blend
    {
        /// <summary>
        /// Values are explicit, so keep each number fixed when adding factors; code that maps them
        /// to a backend or native layer may depend on them.
        /// </summary>
        One = 0,
        Zero = 1,
        SourceAlpha = 2,
        InverseSourceAlpha = 3,
        DestinationAlpha = 4,
        InverseDestinationAlpha = 5,
        SourceColor = 6,
        InverseSourceColor = 7,
        DestinationColor = 8,
        InverseDestinationColor = 9,
        BlendFactor = 10,
        InverseBlendFactor = 11
    }
}
