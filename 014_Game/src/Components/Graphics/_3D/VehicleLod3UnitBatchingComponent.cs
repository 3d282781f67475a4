/*
 * Unit batching variant that drops only materials whose lowercased name is "collision" and returns
 * true from ProcessHiddenMesh. In every other respect it keeps the base defaults.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
    [ComponentAttribute("Graphics/VehicleLod3UnitBatchingComponent")]
    [KeepInHeadlessMode(false)]
    public class VehicleLod3UnitBatchingComponent : UnitBatchingComponent, IFastAccess
    {
        /// <summary>
        /// Static, so all instances share it. The base class has no exclusion list of its own; this
        /// one is used only by the override below.
        /// </summary>
        static Dictionary<string, bool> MaterialNameToExclude_Internal = new Dictionary<string, bool>
        {
            { "collision", true }
        };

        protected virtual Dictionary<string, bool> MaterialNameToExclude { get { return MaterialNameToExclude_Internal; } }

        public override bool IsMaterialExcluded(Material m)
        {
            // For example, "Collision" lowercases to "collision" and is excluded, while "Glass" is
            // kept.
            return MaterialNameToExclude.ContainsKey(m.Name.ToLower());
        }

        public override string GetTypeName()
        {
            return "VehicleLod3UnitBatchingComponent";
        }

        public override bool ProcessHiddenMesh()
        {
            return true;
        }
    }
}
