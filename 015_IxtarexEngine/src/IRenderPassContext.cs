namespace Ixtarex.Engine
{
    /// <summary>
    /// What a render pass's draw function gets: the state of the pass, which it may change before
    /// it draws.
    /// </summary>
    public interface IRenderPassContext
    {
        ref GraphicsSystem.RenderPassState PassState { get; }

        /// <summary>
        /// Draws the scene's objects of the filter, seen through the given view and projection,
        /// at the given depth; clearZ clears the depth buffer first.
        /// </summary>
        void DrawLayer(Matrix4 view, Matrix4 projection, bool clearZ, int depth, DrawLayerFilter filter, CullingType culling);
    }
}
