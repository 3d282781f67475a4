using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    #region Enums

    /// <summary>
    /// Gradient kind used when building gradient fills.
    /// </summary>
    public enum GradientType
    {
        Linear,
        Radial
    }

    /// <summary>
    /// Blend modes for display objects. Normal and Normal11 are separate values, and None is last,
    /// so inserting before it shifts every later value.
    /// </summary>
    public enum BlendMode
    {
        Normal,
        Normal11,
        Layer,
        Multiply,
        Screen,
        Lighten,
        Darken,
        Add,
        Subtract,
        Diff,
        Invert,
        Alpha,
        Erase,
        Overlay,
        HardLight,
        None
    }

    /// <summary>
    /// Bit flags, combine with bitwise OR. None excludes nothing from picking, and each added flag
    /// changes which objects the raycast considers.
    /// </summary>
    [Flags]
    public enum SelectionFlags
    {
        /// <summary>
        /// None are excluded from the picking procedure.
        /// </summary>
        None = 0,

        /// <summary>
        /// DisplayObjects with a mask different from 0 are ignored.
        /// </summary>
        Mask = 1 << 0,

        /// <summary>
        /// DisplayObjects with flag Enabled set to false are taken in consideration.
        /// </summary>
        IncludeDisabled = 1 << 1
    }

    /// <summary>
    /// Per-range drawing mode chosen from how a visible range's limits line up with the shape
    /// range. A Begin value is paired with its matching End value.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Used when start/limit of a matching visible range coincides with shapeRange.
        /// Options from usualStartTag, usualEndTag are used.
        /// </summary>
        Normal,

        /// <summary>
        /// Used when start limit of a matching visible range does not coincide with shapeRange.
        /// Forced mask 0xFF is used for start tag, maskEndTag from clip options is ignored.
        /// </summary>
        DisableMask,
        /// <summary>
        /// Start mask clipping.
        /// 
        /// Used when start limit of a matching visible range coincides with shapeRange.
        /// maskStartTag and shadowsMask settings are used.
        /// </summary>
        BeginSubmitMask,
        /// <summary>
        /// End mask clipping.
        /// 
        /// Used when end limit of a matching visible range coincides with shapeRange.
        /// maskEndTag is used.
        /// </summary>
        EndSubmitMask,
        /// <summary>
        /// Start filter clipping.
        /// 
        /// Used when start limit of a matching visible range coincides with shapeRange and
        /// any display option related to filters has been set (filters -invert, scale, multiply, 
        /// mulOnlyRGB, clearZFuffer or changeMatrix) or display blend checks.
        /// Options from usualStartTag, usualEndTag, and visibility tag ignored.
        /// </summary>
        BeginFiltering,

        /// <summary>
        /// End filter clipping.
        /// 
        /// Used when end limit of a matching visible range coincides with shapeRange
        /// and start limit display mode has been BeginFiltering.
        /// </summary>
        EndFiltering,

        /// <summary>Special, used to set the blend mode directly on the device.</summary>
        SetBlendMode,

        /// <summary>
        /// Used in specific cases when post-process shapes are used (keep-in, keep-out clipping) of 
        /// a frame with hitTest request. Post-process shapes are drawn to test the hit-test point to them.
        /// </summary>
        DoHitShape
    }

    #endregion Enums
}
