namespace Ixtarex.Engine
{
    /// <summary>
    /// Used for information about different parts that might require a reload.
    /// </summary>
    public enum RenderFilter
    {
        /// <summary>
        /// BackBuffer
        /// </summary>
        ClearColor = 1 << 0,

        /// <summary>
        /// Scene 3D
        /// </summary>
        Scene3D = 1 << 1,

        /// <summary>
        /// Panel Debug 3D Meshes
        /// Panel Debug 3D Textures
        /// </summary>
        DrawDebug3D = 1 << 2,

        /// <summary>
        /// HUD 2D Meshes
        /// HUD 2D Textures
        /// </summary>
        DrawDebug2D = 1 << 3,

        /// <summary>
        /// Post Processing Meshes/Textures
        /// </summary>
        PostProcess = 1 << 4,

        /// <summary>
        /// Editor only components/gameobjects
        /// </summary>
        DrawEditorOnly = 1 << 5,

        /// <summary>
        /// Draws debug textures that highlight the camera culling
        /// </summary>
        DrawDebugCulling = 1 << 6,

        /// <summary>
        /// Depth buffer pass (left out by the supersampled screenshot)
        /// </summary>
        Depth = 1 << 7,

        /// <summary>
        /// Everything has been marked dirty
        /// </summary>
        All = int.MaxValue
    }
}
