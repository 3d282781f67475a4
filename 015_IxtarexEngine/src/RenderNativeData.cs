namespace Ixtarex.Engine
{
    /// <summary>
    /// Transformation data passed to native rendering.
    /// </summary>
    public struct RenderNativeData
    {
        /// <summary>
        /// Fields are in declaration order with default layout, so reordering them changes how the
        /// struct is laid out for native code.
        /// </summary>
        public UI.Flash.Geom.Matrix matrix;
        public UI.Flash.Geom.ColorTransform colorTransform;
    }

    /// <summary>
    /// Transformation data of a shape passed to rendering.
    /// </summary>
    public struct RenderShapeData
    {
        /// <summary>
        /// characterID selects the shape. The matrix and color transform apply to that shape only.
        /// </summary>
        public int characterID;
        public UI.Flash.Geom.Matrix matrix;
        public UI.Flash.Geom.ColorTransform colorTransform;
    }
}
