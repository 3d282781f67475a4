/*
 * On activation, sorts a vehicle's leaf meshes into LOD batch categories. Each qualifying mesh
 * gets a VehicleLodBatchingComponent marked not to save, and meshes that do not qualify are
 * disabled. Three static tables drive the choice, all matched against lowercased names:
 * object-name substrings, material names, and (shader library, technique) pairs. Attached
 * components are tracked in a list, so reactivation or deactivation removes exactly what this
 * collector added.
 */
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Graphics._3D
{
	[Component("Graphics/Vehicle Lod Batching Collector", false)]
	[KeepInHeadlessMode(false)]
	public class VehicleLodBatchingCollector : Component
	{

		/// <summary>
		/// Holds only components this collector created; ClearVehicleLodBatchingComponentList
		/// empties it.
		/// </summary>
		List<VehicleLodBatchingComponent> VehicleLodBatchingComponentList = new List<VehicleLodBatchingComponent>();

		/// <summary>
		/// Used as a dictionary key. Default struct equality compares both strings, so a lookup
		/// matches when library and technique are equal after lowercasing.
		/// </summary>
		private struct TechniqueKey_cl
		{
			public String MaterialLibraryName;
			public String TechniqueName;
		}

		private struct VehicleLodBathingCollectorRuleAction_cl
		{
			public VehicleLodBatchingManager.BatchCategory_e BatchCategory;
			public Boolean EnableReflection;
		}

		private static Dictionary<String, VehicleLodBatchingManager.BatchCategory_e> MaterialNameToBatch =
			new Dictionary<String, VehicleLodBatchingManager.BatchCategory_e>
		{
				{ "lod2", VehicleLodBatchingManager.BatchCategory_e.Body },
				{ "shadow", VehicleLodBatchingManager.BatchCategory_e.Shadow },
		};

		/// <summary>
		/// Substring rules on the object name. A match batches only when the technique table maps
		/// the material to Body, and NoBatch entries disable the mesh.
		/// </summary>
		private static Dictionary<String, VehicleLodBathingCollectorRuleAction_cl> ObjectNameToBatch =
			new Dictionary<String, VehicleLodBathingCollectorRuleAction_cl>
		{
				{ "propeller", new VehicleLodBathingCollectorRuleAction_cl {
					BatchCategory = VehicleLodBatchingManager.BatchCategory_e.Wheel,
					EnableReflection = true } },
				{ "wheel", new VehicleLodBathingCollectorRuleAction_cl {
					BatchCategory = VehicleLodBatchingManager.BatchCategory_e.Wheel,
					EnableReflection = false } },
				{ "light", new VehicleLodBathingCollectorRuleAction_cl {
					BatchCategory = VehicleLodBatchingManager.BatchCategory_e.NoBatch,
					EnableReflection = false } },
				{ "root", new VehicleLodBathingCollectorRuleAction_cl {
					BatchCategory = VehicleLodBatchingManager.BatchCategory_e.NoBatch,
					EnableReflection = false } },
		};

		private static Dictionary<TechniqueKey_cl, VehicleLodBatchingManager.BatchCategory_e> TechniqueKeyToBatch =
			new Dictionary<TechniqueKey_cl, VehicleLodBatchingManager.BatchCategory_e>
		{
				{ new TechniqueKey_cl {
					MaterialLibraryName = "shaders/vehicle.bdae",
					TechniqueName = "lod_bodyglasswheel" },
					VehicleLodBatchingManager.BatchCategory_e.Body
				},
				{ new TechniqueKey_cl {
					MaterialLibraryName = "shaders/vehicle.bdae",
					TechniqueName = "fx_lodshadow" },
					VehicleLodBatchingManager.BatchCategory_e.Shadow
				},
		};
		

		// --------------------------------------------------------------------------
		protected override void OnCreate()
		{
			base.OnCreate();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		// --------------------------------------------------------------------------
		public override void OnActivate()
		{
			var list = GameObject.FindComponents<MeshComponent>(Game.Utils.Extensions.GameExt.FindDirection.Leaf).ToList();

			// Without this, reactivation would stack a second set of batching components on the
			// same meshes.
			if (VehicleLodBatchingComponentList.Count > 0)
			{
				ClearVehicleLodBatchingComponentList();
			}

			for (int i = 0, s = list.Count; i < s; i++)
			{
				MeshComponent meshComponent = list[i];
				List<Material> materialList = meshComponent.Materials.ToList();
				Int32 materialCount = materialList.Count;

				// A mesh with no materials has nothing to batch, so it is switched off.
				if (materialCount == 0)
				{
					meshComponent.Enabled = false;
					continue;
				}

				for (Int32 j = 0, n = materialList.Count; j < n; j++)
				{
					Material material = materialList[j];

					var objectName = meshComponent.GameObject.Name.ToLower();
					var materialName = material.Name.ToLower();
					var techniqueKey = new TechniqueKey_cl
					{
						MaterialLibraryName = material.FileName.ToLower(),
						TechniqueName = material.CurrentTechnique.ToLower()
					};

					// Set as soon as any object-name substring matches, even if no component is
					// added, which skips rules 2 and 3 for this mesh.
					bool isRuleValid = false;

					// rule 1
					foreach (var rule in ObjectNameToBatch)
					{
						if (objectName.Contains(rule.Key))
						{
							isRuleValid = true;
							if (TechniqueKeyToBatch.ContainsKey(techniqueKey))
							{
								// if contains 'light' or 'root', should not be batched
								if (rule.Value.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.NoBatch)
								{
									meshComponent.Enabled = false;
									break;
								}

								// if contains 'wheel' or 'propeller' but should be batched as 'body'
								if (TechniqueKeyToBatch[techniqueKey] == VehicleLodBatchingManager.BatchCategory_e.Body)
								{
									// Example: object "FrontWheel_L" lowercases to "frontwheel_l"
									// and contains "wheel". A material on shaders/vehicle.bdae
									// with technique lod_bodyglasswheel maps to Body, so the mesh
									// is batched as Wheel with reflection off. A match whose
									// technique maps to Shadow adds nothing.
									var category = rule.Value.BatchCategory;
									VehicleLodBatchingComponent vlbc = meshComponent.GameObject.AddComponent<VehicleLodBatchingComponent>();
									vlbc.CanSave = false;
									vlbc.BatchCategory = category;
									
									if(vlbc.CategorySetting != null)
									{
										vlbc.CategorySetting.EnableReflection = rule.Value.EnableReflection;
									}
									VehicleLodBatchingComponentList.Add(vlbc);
									break;
								}
							}
						}
					}
					// Every rule that fires ends the material loop, so the first deciding material
					// settles the whole mesh. A material that matches nothing disables the mesh,
					// but the next material is still tried.
					if (isRuleValid)
					{
						break;
					}

					// rule 2
					if (MaterialNameToBatch.ContainsKey(materialName))
					{
						// Exact material-name lookup: for example, a material named "LOD2"
						// lowercases to "lod2" and is batched as Body.
						var category = MaterialNameToBatch[materialName];
						VehicleLodBatchingComponent vlbc = meshComponent.GameObject.AddComponent<VehicleLodBatchingComponent>();
						vlbc.CanSave = false;
						vlbc.BatchCategory = category;
						VehicleLodBatchingComponentList.Add(vlbc);
						break;
					}

					// rule 3
					if (TechniqueKeyToBatch.ContainsKey(techniqueKey))
					{
						var category = TechniqueKeyToBatch[techniqueKey];
						VehicleLodBatchingComponent vlbc = meshComponent.GameObject.AddComponent<VehicleLodBatchingComponent>();
						vlbc.CanSave = false;
						vlbc.BatchCategory = category;
						VehicleLodBatchingComponentList.Add(vlbc);
						break;
					}

					// fallback
					meshComponent.Enabled = false;
				}
			}
		}

		public override void OnDeactivate()
		{
			ClearVehicleLodBatchingComponentList();
		}

		private void ClearVehicleLodBatchingComponentList()
		{
			// Each component is disabled before removal, and the list is then emptied so a later
			// clear finds nothing.
			for (int i = 0, s = VehicleLodBatchingComponentList.Count; i < s; i++)
			{
				VehicleLodBatchingComponent componentToRemove = VehicleLodBatchingComponentList[i];
				componentToRemove.Enabled = false;
				componentToRemove.GameObject.RemoveComponent(componentToRemove);
			}
			VehicleLodBatchingComponentList.Clear();
		}
	}
}
