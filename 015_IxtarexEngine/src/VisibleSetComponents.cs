using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Marks the point the PVS looks from: while active, its object's position stands in for the
    /// camera's.
    /// </summary>
    [Component("Graphics/Visibility/Detector")]
    public class VisibleSetDetector : Component
    {
        public Vector3 DetectionPosition => GameObject.WorldPosition;

        /// <summary>
        /// Draws the PVS view box while set.
        /// </summary>
        public bool ShowViewBox { get; set; }
    }

    /// <summary>
    /// Culls the bounded components of its object and children by the PVS volumes of its type.
    /// </summary>
    [Component("Graphics/Visibility/Dynamic Cull")]
    public class VisibleSetDynamicCull : Component
    {
        public PvsManager.VisibleSetObjectType Type { get; set; } = PvsManager.VisibleSetObjectType.Dynamic;

        public IReadOnlyList<IBounded> ActiveBoundedComponents => GameObject.AllActiveComponents.OfType<IBounded>().ToList();
    }

    /// <summary>
    /// The scene-file roots below its object are the ones the PVS binds.
    /// </summary>
    [Component("Graphics/Visibility/Filter")]
    public class VisibleSetFilter : Component
    {
    }
}
