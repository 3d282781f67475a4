/*
 * Holds per-name building counters and an extension that finds a game object's BuildingComponent.
 */
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Components.Gameplay.Buildings.Generic 
{
    class BuildingCount
    {
        public int activeCount = 0;
        public int onMapCount = 0;
    }
    class BuildingCountInfo
    {
        public bool unloadHandlerSet;
        /// <summary>
        /// Each string key maps to its own BuildingCount, and both of its counts start at zero.
        /// </summary>
        public Dictionary<string, BuildingCount> counters = new Dictionary<string, BuildingCount>();
    }

    public static class BuildingExtensions
    {
        /// <summary>
        /// Searches in the Leaf direction unless another direction is given, and returns whatever
        /// FindComponent yields.
        /// </summary>
        public static BuildingComponent GetBuilding(this GameObject self, GameExt.FindDirection direction = GameExt.FindDirection.Leaf)
        {
            return self.FindComponent<BuildingComponent>(direction); 
        }
    }
}
