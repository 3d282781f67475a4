/*
 * Draws a unit's meshes into a ghost mask pass. Every material that is not excluded is replaced by
 * a clone of the ghost shader set to the FX_GHOST_MASK technique, and all of them go in layer
 * 2000. A material is excluded when its lowercased name is in the exclusion list or starts with a
 * listed prefix. In OnCreate, a filter group named after GetTypeName can replace the default
 * exclusion list (shadow, glass, collision) before the base creation runs.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Linq;
using System.ComponentModel;
using Game.Components.Graphics._3D;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
    [ComponentAttribute("Graphics/Ghost Mask Component")]
    [KeepInHeadlessMode(false)]
    public class GhostMaskComponent : UnitBatchingComponent, IFastAccess
    {
        Material MaskMaterial;
        protected virtual Dictionary<string, bool> MaterialNameToExclude { get { return MaterialNameToExclude_Internal; } }

        /// <summary>
        /// Static prefix list shared by all instances, checked with StartsWith after the full-name
        /// lookup.
        /// </summary>
        protected static Dictionary<string, bool> MaterialPrefixToExclude = new Dictionary<string, bool>
        {
            {"vfx",    true},
        };

        protected override void OnCreate()
        {
            UnitBatchingRuleManager unitBatchingRuleManager = UnitBatchingRuleManager.GetInstance();
            // GetTypeName is virtual, so a subclass looks up the filter group under its own name.
            // If a group exists, its names replace the exclusion list; a repeated name in NameList
            // makes ToDictionary throw.
            if (unitBatchingRuleManager != null && unitBatchingRuleManager.FilterGroupExists(GetTypeName()))
            {
                UnitBatchingRuleManager.FilterGroup filterGroup = unitBatchingRuleManager.GetFilterGroup(GetTypeName());
                MaterialNameToExclude_Internal = filterGroup.NameList.ToDictionary(x => x, x => true);
            }

            MaskMaterial = Material.FromFile("Shaders/Vehicle_Ghost.bdae", "");
            // The technique is set once on the template, so every clone made in GenerateMaterial
            // inherits it.
            MaskMaterial.CurrentTechnique = "FX_GHOST_MASK";

            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MaskMaterial.Dispose();
            MaskMaterial = null;
        }

        public override string GetTypeName()
        {
            return "GhostMaskComponent";
        }

        public override Material GenerateMaterial(Material m)
        {
            Material newMaterial = null;

            // The source material is ignored and no parameters are copied; every mesh gets an
            // identical mask material.
            newMaterial = MaskMaterial.Clone(true);

            return newMaterial;
        }
        
        public override bool IsMaterialExcluded(Material m)
        {
            // For example, "VFX_Smoke" lowercases to "vfx_smoke", which is not in the name list
            // but starts with "vfx", so it is excluded.
            string matLower = m.Name.ToLower();

            bool nameExclude = MaterialNameToExclude.ContainsKey(matLower);
            if (nameExclude)
            {
                return true;
            }

            foreach (var item in MaterialPrefixToExclude)
            {
                if (matLower.StartsWith(item.Key))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// A virtual instance property with an initializer, so subclasses can supply their own
        /// default list and OnCreate can overwrite it per instance.
        /// </summary>
        protected virtual Dictionary<string, bool> MaterialNameToExclude_Internal { get; set; } = new Dictionary<string, bool>
        {
            {"shadow",      true},
            {"glass",       true},
            {"collision",   true}
        };

        override public int GetMaterialLayer(Material m)
        {
            // Every material shares layer 2000, whatever its name.
            return 2000;
        }
    }
}
