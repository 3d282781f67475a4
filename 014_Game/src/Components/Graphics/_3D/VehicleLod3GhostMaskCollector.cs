/*
 * Ghost mask variant with its own exclusion list: shadow, collision and headlights. Unlike the
 * parent's default, glass is not excluded, so glass is drawn into the mask. It also returns true
 * from ProcessHiddenMesh, and its type name is the key for the parent's filter group lookup in
 * OnCreate.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Components.Graphics._3D;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
    [ComponentAttribute("Graphics/VehicleLod3GhostMaskCollector")]
    [KeepInHeadlessMode(false)]
    public class VehicleLod3GhostMaskCollector : GhostMaskComponent, IFastAccess
    {
        protected override Dictionary<string, bool> MaterialNameToExclude_Internal { get; set; } = new Dictionary<string, bool>
        {
            {"shadow",      true},
            {"collision",   true},
            {"headlights",  true}
        };

        /// <summary>
        /// Overrides the parent's property so the exclusion check reads this class's own list,
        /// which a matching filter group can still replace in OnCreate.
        /// </summary>
        protected override Dictionary<string, bool> MaterialNameToExclude { get { return MaterialNameToExclude_Internal; } }

        public override string GetTypeName()
        {
            return "VehicleLod3GhostMaskCollector";
        }

        public override bool ProcessHiddenMesh()
        {
            return true;
        }
    }
}
