using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Options specified for a <see cref="Graphics.RenderTarget"/>.
    /// </summary>
    [Flags]
    public enum RenderTargetOptions
    {
        /// <summary>
        /// Zero means no options, so test a flag with a bitwise AND rather than comparing the whole
        /// value with None.
        /// </summary>
        None = 0,
        /// <summary>
        /// If specified a depth texture will be created.
        /// </summary>
        DepthTexture = 1 << 0,

        /// <summary>
        /// Mip maps are supported.
        /// </summary>
        Mipmaps = 1 << 1,

        /// <summary>
        /// Compute shaders can read from it.
        /// </summary>
        CanRead = 1 << 2,

        /// <summary>
        /// Target is supposed to have a cube map.
        /// </summary>
        CubeMap = 1 << 3,

        /// <summary>
        /// Sampled point-filtered, never blending two texels.
        /// </summary>
        Point = 1 << 4
    }

    /// <summary>
    /// The enum is one signed byte wide. Default is -1 so it stays outside the explicit operations,
    /// which run from 0.
    /// </summary>
    public enum RenderTargetLoadOp : sbyte
    {
        Clear,
        Load,
        DontCare,
        Default = -1
    }

    /// <summary>
    /// Same layout as the load op: one signed byte, with Default at -1 apart from the explicit
    /// store operations.
    /// </summary>
    public enum RenderTargetStoreOp : sbyte
    {
        Store,
        Resolve,
        DontCare,
        Default = -1
    }
}
