namespace Ixtarex.Engine
{
    /// <summary>
    /// Type of a scene node
    /// </summary>
    public enum SceneNodeType
    {
        /// <summary>
        /// Ordinal values are implicit, so inserting a type renumbers every later one. Append new
        /// node types at the end instead.
        /// </summary>
        None,
        GameObject,
        MaterialComponent,
        EmbeddedAnimatorComponent,
        MeshComponent,
        LightComponent,
        CameraComponent,
        BillboardComponent,
        ParticleSystemComponent, // new Particle Module
        ParticleSystem3Component,// new Particle Module3
        /// <summary>
        /// The force types form one contiguous block, which matters to any code that checks them by
        /// numeric range.
        /// </summary>
        DeflectorForceComponent,  // deflector
        GravityForceComponent,    // gravity
        VortexForceComponent,     // vortex
        WindForceComponent,       // wind
        SnapComponent,            // snap position spatially
        NodeBinderComponent       // link a node to another node
    }

    /// <summary>
    /// Usage type of a scene node
    /// </summary>
    public enum SceneNodeUsageType
    {
        /// <summary>
        /// Status unknown - changed later
        /// </summary>
        Any,
        /// <summary>
        /// Scene node is used in game mode
        /// </summary>
        Game,
        /// <summary>
        /// Scene node is used in editor only
        /// </summary>
        Editor
    }

    /// <summary>
    /// Thread mode for render tasks
    /// </summary>
    public enum RenderThreadMode
    {
        /// <summary>
        /// Render task is executed by the caller thread and nothing is queued.
        /// </summary>
        None,
        /// <summary>
        /// Render task is executed by the caller thread and waited for. Queued in synchronously.
        /// </summary>
        Synchronous,
        /// <summary>
        /// The task is queued and handled and rendered by the renderer thread.
        /// </summary>
        Full
    }

    /// <summary>
    /// Type of Culling for a object/bounding box pair
    /// </summary>
    public enum SceneNodeCullMode
    {
        /// <summary>
        /// Static object - always visible - not checked per frame
        /// </summary>
        Static,    // object always visible - not checked per frame
        /// <summary>
        /// Dynamic object - visible in current frame - checked per frame
        /// </summary>
        DynamicVisible,    // object visible - checked per frame
        /// <summary>
        /// Dynamic object - hidden in current frame - checked per frame
        /// </summary>
        DynamicHidden      // object hidden - checked per frame
    }
}
