namespace Ixtarex.Engine.UI.Flash.Text
{
    #region Enums

    /// <summary>
    /// The explicit values 0 and 1 fix the numeric mapping of each type.
    /// </summary>
    public enum TextfieldType
    {
        /// <summary>
        /// Text is set by code only.
        /// </summary>
        Dynamic = 0,
        /// <summary>
        /// Text is editable by the user.
        /// </summary>
        Input = 1
    }

    /// <summary>
    /// AntiSpill image effect for the TextField
    /// </summary>
    public enum AntiSpillType
    {
        /// <summary>
        /// Strategy for text that does not fit its field. None leaves the text as it is.
        /// </summary>
        None,
        Squeeze,
        Expand,
        ReduceFont
    }

    /// <summary>
    /// GridType
    /// </summary>
    public enum GridFitType
    {
        /// <summary>
        /// Pixel snaps glyph placement to whole pixels.
        /// </summary>
        None,
        Pixel
    }

    /// <summary>
    /// TextDirection for the TextField
    /// </summary>
    public enum TextDirection
    {
        /// <summary>
        /// Auto takes direction from the content, and the explicit values fix the numeric mapping.
        /// </summary>
        Auto = 0, //0x00
        LeftToRight = 1, //0x00000001
        RightToLeft = 2
    }

    /// <summary>
    /// TextFormat Horizontal Alignments
    /// </summary>
    public enum TextFormatAlign
    {
        /// <summary>
        /// Justify stretches lines to fill the field width.
        /// </summary>
        Left,
        Right,
        Center,
        Justify,
        RIGHT = Right,
        // Spellings the user interface writes.
        CENTER = Center,
        LEFT = Left
    }

    /// <summary>
    /// TextFormat Vertical Alignments
    /// </summary>
    public enum TextFormatVAlign
    {
        /// <summary>
        /// Baseline is the default, being the zero value.
        /// </summary>
        Baseline,
        Top,
        Bottom,
        Center,
        // Spellings the user interface writes.
        Middle = Center,
        MIDDLE = Center,
        CENTER = Center,
        BOTTOM = Bottom,
        TOP = Top
    }

    #endregion Enums
}
