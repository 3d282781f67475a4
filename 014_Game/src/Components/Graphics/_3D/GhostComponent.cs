/*
 * Builds a see-through ghost copy of a unit's meshes and controls how transparent it is. Once the
 * base registers the component with UnitBatchingManager, GenerateMaterial swaps each source
 * material for a clone of the ghost shader, GetMaterialLayer sorts materials into layers, and
 * IsMaterialExcluded drops collision materials. The GhostAlpha setter later finds the registered
 * entry through RegistrationId. It writes the alpha into every batched and unbatched material of
 * that entry and shows the component only while alpha is below 1. VehicleGhostMaterial lives from
 * OnCreate to OnDestroy.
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
    [ComponentAttribute("Graphics/Ghost Render Component")]
    [KeepInHeadlessMode(false)]
    public class GhostComponent : UnitBatchingComponent, IFastAccess
    {
        /// <summary>
        /// Starts at fully opaque, which is also the value at which the component is hidden.
        /// </summary>
        private float GhostAlpha_internal = 1.0f;

        protected override void OnCreate()
        {
            // Loaded before base.OnCreate so the ghost template already exists when the base
            // creation step runs.
            VehicleGhostMaterial = Material.FromFile("Shaders/Vehicle_Ghost.bdae", "");

            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            // The template is disposed only after the base teardown has finished.
            base.OnDestroy();

            VehicleGhostMaterial.Dispose();
            VehicleGhostMaterial = null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // Each assignment runs the full setter, so SetVisible is called first with true (0.99)
            // and then with false (1.0). Every registered material ends with alpha 1.0 and the
            // component hidden.
            GhostAlpha = 0.99f;
            
            GhostAlpha = 1.0f;
        }

        /// <summary>
        /// Static, so all instances share it. Lowercased material names listed here keep their
        /// original material instead of the ghost shader.
        /// </summary>
        static Dictionary<string, bool> MaterialNameToKeep_Internal = new Dictionary<string, bool>
        {
            { "none", true }
        };

        protected virtual Dictionary<string, bool> MaterialNameToKeep { get { return MaterialNameToKeep_Internal; } }

        /// <summary>
        /// Lowercased material names that are left out entirely, shared by all instances.
        /// </summary>
        static Dictionary<string, bool> MaterialNameToExclude_Internal = new Dictionary<string, bool>
        {
            { "collision", true }
        };

        protected virtual Dictionary<string, bool> MaterialNameToExclude { get { return MaterialNameToExclude_Internal; } }

        public Material VehicleGhostMaterial { get; private set; }

        public override string GetTypeName()
        {
            return "GhostComponent";
        }

        public override Material GenerateMaterial(Material m)
        {
            Material newMaterial = null;

            // Names are compared in lower case, so "None" and "NONE" are kept as well.
            if (MaterialNameToKeep.ContainsKey(m.Name.ToLower()))
            {
                newMaterial = m.Clone(true);
            }
            else
            {
                // For a source named "Body", the result is a ghost clone renamed "Body" that uses
                // the source's technique.
                newMaterial = VehicleGhostMaterial.Clone(true);
                newMaterial.Name = m.Name;

                newMaterial.CurrentTechnique = m.CurrentTechnique;

                // Copies every source parameter value onto the parameter of the same name in the
                // ghost clone, so textures and colours carry over to the ghost shader.
                IEnumerable<string> names = m.GetParameters();
                foreach (var name in names)
                {
                    IMaterialParameter cloned = newMaterial.GetParameter(name);
                    IMaterialParameter old = m.GetParameter(name);
                    cloned.SetValueObject(old.GetValueObject());
                }
            }

            return newMaterial;
        }

        public override int GetMaterialLayer(Material m)
        {
            // A null name or a kept name, and "shadow", go to layer 0, "glass" to 500, and
            // everything else to 1000. For example, "Glass" lowercases to "glass" and lands in
            // 500.
            if (m.Name == null || MaterialNameToKeep.ContainsKey(m.Name.ToLower()))
            {
                return 0;
            }
            else if (m.Name.ToLower() == "shadow")
            {
                return 0;
            }
            else if (m.Name.ToLower() == "glass")
            {
                return 500;
            }

            return 1000;
        }

        public override bool IsMaterialExcluded(Material m)
        {
            return MaterialNameToExclude.ContainsKey(m.Name.ToLower());
        }

        public float GhostAlpha
        {
            get { return GhostAlpha_internal; }
            set
            {
                GhostAlpha_internal = value;

                UnitBatchingManager manager = UnitBatchingManager.GetInstance();

                // While unregistered (-1), only the stored alpha and the visibility change; no
                // material is touched.
                if (RegistrationId > -1)
                {
                    UnitBatchingManager.UnitData_cl unit_data = manager.UnitDataList[RegistrationId];

                    // Copies the dictionary values into a list so they can be walked by index.
                    List<UnitBatchingManager.UnitData_cl.BatcheableData_cl> batcheable_list = unit_data.BatcheableDataDictionary.Values.ToList();

                    for (int i = 0, l = batcheable_list.Count; i < l; i++)
                    {
                        UnitBatchingManager.UnitData_cl.BatcheableData_cl batcheable_data = batcheable_list[i];

                        for (int j = 0, m = batcheable_data.BatchPartArray.Length; j < m; j++)
                        {
                            UnitBatchingManager.UnitData_cl.BatcheableData_cl.BatchPart_cl batch_part = batcheable_data.BatchPartArray[j];
                            // Batched parts carry one alpha per instance in the
                            // "GhostInstanceAlpha" array. Each slot up to the part's MatrixArray
                            // length gets the same value.
                            IMaterialParameter alpha_material_param = batch_part.MATERIAL.GetParameter("GhostInstanceAlpha");

                            // Parts whose material has no such parameter are skipped.
                            if (alpha_material_param.IsValid == true)
                            {
                                for (int t = 0, y = batch_part.MatrixArray.Length; t < y; t++)
                                {
                                    alpha_material_param.SetValueFloatAtIndex(GhostAlpha_internal, t);
                                }
                            }
                        }
                    }

                    List<UnitBatchingManager.UnitData_cl.UnbatcheableData_cl> unbatcheable_list = unit_data.UnbatcheableDataList;

                    for (int i = 0, l = unbatcheable_list.Count; i < l; i++)
                    {
                        UnitBatchingManager.UnitData_cl.UnbatcheableData_cl unbatcheable_data = unbatcheable_list[i];

                        // Unbatched materials use the scalar "GhostAlpha" parameter instead of the
                        // per-instance array.
                        IMaterialParameter alpha_material_param = unbatcheable_data.MATERIAL.GetParameter("GhostAlpha");

                        alpha_material_param.SetValue(GhostAlpha_internal);
                    }
                }

                // With 0.5 the component becomes visible; with 1.0 it is hidden. This means only
                // alpha below 1 draws the ghost.
                Visible = (GhostAlpha_internal < 1.0f);
            }
        }

        [TemplateIgnore]
        public override bool Visible
        {
            get
            {
                return Visible_Internal;
            }

            set
            {
                // Stores the flag first, then asks the manager to apply it. If there is no manager
                // instance, only the flag changes.
                Visible_Internal = value;

                UnitBatchingManager manager = UnitBatchingManager.GetInstance();

                if (manager != null)
                {
                    manager.SetVisible(this);
                }
            }
        }
    }
}
