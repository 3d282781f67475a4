namespace Ixtarex.Engine
{
    /// <summary>
    /// Determines how the camera is projected.
    /// </summary>
    public enum ProjectionMethod
    {
        /// <summary>
        /// StableFit - the FOV is always applied to whichever axel is greater, either hFOV or vFOV,
        /// maintaining a constant FOV regardless of the aspect ratio.
        /// </summary>
        StableFit,

        /// <summary>
        /// ClosedFit - the FOV is always applied to the x-axel, scaling the FOV appropriately.
        /// </summary>
        CloseFit
    }
}
