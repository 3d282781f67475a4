using System;
using Ixtarex.Collections;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Defines different options that are available to be passed to <see cref="Mesh"/> creation.
    /// </summary>
    [Flags]
    public enum MeshOptions
    {
        /// <summary>
        /// Default.
        /// </summary>
        None = 0,

        /// <summary>
        /// Creates the mesh with <see cref="VertexBufferUsage.Dynamic"/>.
        /// </summary>
        DynamicVertex = 1 << 0,

        /// <summary>
        /// Creates the mesh with <see cref="IndexBufferUsage.Dynamic"/>.
        /// </summary>
        DynamicIndex = 1 << 1,

        /// <summary>
        /// Creates the mesh with both <see cref="VertexBufferUsage.Dynamic"/> and <see cref="IndexBufferUsage.Dynamic"/>.
        /// </summary>
        Dynamic = DynamicVertex | DynamicIndex,
        INDEX_SHORT_BUFFER = 1 << 2,
        VERTEX_BUFFER = 1 << 3,
        NoSkinning = 1 << 4,
        SimpleVertexSet = 1 << 5,
    }
}
