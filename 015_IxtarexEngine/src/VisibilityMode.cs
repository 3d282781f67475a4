namespace Ixtarex.Engine
{
    /// <summary>
    /// Defines the visibility mode.
    /// </summary>
    public enum VisibilityMode
    {
        /// <summary>
        /// The node is always visible
        /// </summary>
        Disabled,

        /// <summary>
        /// The node uses the hide mask - visible when hide mask checking succeeds 
        /// </summary>
        Hide,

        /// <summary>
        /// The node uses the render layer - visible when NOT(hider() || hideTest(renode_layer)
        /// </summary>
        RenderLayer
    }
}
