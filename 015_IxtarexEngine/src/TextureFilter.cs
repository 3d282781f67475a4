namespace Ixtarex.Engine
{
    public enum TextureFilter
    {
        /// <summary>
        /// Values 0 to 7 use mipmaps and values 8 to 11 repeat the same min/mag pairs with mip
        /// none, so adding 8 turns a mipped filter into its no-mip twin, for example Linear (7) + 8
        /// = LinearMipNone (15 is not used; 11 is).
        /// </summary>
        Point,                          // minimum: point / magnification: point / mip: point    -> (0)
        MinLinearMagPointMipPoint,      // minimum: linear / magnification: point / mip: point   -> (1)
        MinPointMagLinearMipPoint,      // minimum: point / magnification: linear / mip: point   -> (2)
        LinearMipPoint,                 // all texture transitions are linear, but mip: point    -> (3)
        PointMipLinear,                 // minimum: point / magnification: point / mip: linear   -> (4)
        MinLinearMagPointMipLinear,     // minimum: linear / magnification: point / mip: linear  -> (5)
        MinPointMagLinearMipLinear,     // minimum: point / magnification: linear / mip: linear  -> (6)
        Linear,                         // all texture transitions are linear (tri-linear)       -> (7)
        PointMipNone,                   // minimum: point / magnification: point / mip: none     -> (8)
        MinLinearMagPointMipNone,       // minimum: linear / magnification: point / mip: none    -> (9)
        MinPointMagLinearMipNone,       // minimum: point / magnification: linear / mip: none    -> (10)
        LinearMipNone,                  // all texture transitions are linear / mip: none        -> (11)
        /// <summary>
        /// Anisotropic is fixed at 16, apart from the other filters, so values 12 to 15 are not
        /// filters.
        /// </summary>
        Anisotropic = 16                // anisotropic filtering                                 -> (16)
    }
}
