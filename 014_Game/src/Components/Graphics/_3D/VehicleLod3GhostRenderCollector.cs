/*
 * Ghost render variant that picks the ghost template from the source material's shader file. A
 * LOD3 vehicle source uses the LOD3 ghost shader, and a regular vehicle source uses the vehicle
 * ghost shader; both keep the source technique. Any other source uses the vehicle ghost shader
 * with the "White" technique. The result keeps the source name and parameter values.
 * Lod3VehicleGhostMaterial is loaded before the parent's OnCreate loads VehicleGhostMaterial, so
 * both templates exist by the time creation finishes.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Components.Graphics._3D;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
    [ComponentAttribute("Graphics/VehicleLod3GhostRenderCollector")]
    [KeepInHeadlessMode(false)]
    public class VehicleLod3GhostRenderCollector : GhostComponent, IFastAccess
    {
        protected Material Lod3VehicleGhostMaterial;

        public override string GetTypeName()
        {
            return "VehicleLod3GhostRenderCollector";
        }

        protected override void OnCreate()
        {
            Lod3VehicleGhostMaterial = Material.FromFile("Shaders/LOD3_Vehicle_Ghost.bdae", "");

            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Disposed after the parent teardown, which disposes VehicleGhostMaterial first.
            Lod3VehicleGhostMaterial.Dispose();
            Lod3VehicleGhostMaterial = null;
        }

        public override Material GenerateMaterial(Material m)
        {
            Material newMaterial = null;

            // Kept materials, such as "none", are cloned unchanged, as in the parent class.
            if (MaterialNameToKeep.ContainsKey(m.Name.ToLower()))
            {
                newMaterial = m.Clone(true);
            }
            else
            {
                // The choice depends on the exact file path string, so a different spelling of the
                // same file falls into the "White" branch.
                if (m.FileName == "Shaders/LOD3_Vehicle.bdae")
                {
                    newMaterial = Lod3VehicleGhostMaterial.Clone(true);
                    newMaterial.CurrentTechnique = m.CurrentTechnique;
                }
                else if (m.FileName == "Shaders/Vehicle.bdae")
                {
                    newMaterial = VehicleGhostMaterial.Clone(true);
                    newMaterial.CurrentTechnique = m.CurrentTechnique;
                }
                else
                {
                    newMaterial = VehicleGhostMaterial.Clone(true);
                    newMaterial.CurrentTechnique = "White";
                }                

                // Renamed after the template is chosen, so layer and exclusion checks on the
                // result still match the source name.
                newMaterial.Name = m.Name;                

                // Copies each source parameter value by name onto the chosen clone, whichever
                // template it came from.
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
    }
}
