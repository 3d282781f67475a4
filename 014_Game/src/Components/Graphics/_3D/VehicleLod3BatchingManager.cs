/*
 * Global manager for LOD3 vehicle batches that swaps vehicle shaders for their ghost variants and
 * fills ghost-specific shader parameters. CreateMaterialFrom builds the replacement material.
 * ApplyMaterialParameters runs after the base class has written its values: batched draws get
 * per-instance array slots indexed by blockId, and unbatched draws get single values. The
 * lightweight pass carries transforms and visibility, while the other pass carries the ghost alpha
 * from the owning VehicleLod3BatchingCollector.
 */
using Game.Components.Graphics._2D;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using System;
using System.Linq;

namespace Game.Components.Graphics._3D
{
	[KeepInHeadlessMode(false)]
	[Component("Graphics/VehicleLod3BatchingManager", false)]
	public class VehicleLod3BatchingManager : BlockBatchingManager // watch out on refactoring class names
	{
		// --------------------------------------------------------------------------
		public static VehicleLod3BatchingManager GetInstance()
		{
			return GameApplication.Instance.World.GetGlobalComponent<VehicleLod3BatchingManager>();
		}

		// --------------------------------------------------------------------------
		private static Matrix4 Mat4Invalid = Matrix4.CreateTranslation(float.MaxValue, float.MaxValue, float.MaxValue) * Matrix4.CreateScale(0.001f, 0.001f, 0.001f);
		// --------------------------------------------------------------------------

		// LOD3 special
		protected override void ApplyMaterialParameters(BlockBatchingCollectorData bbcd, bool batched, bool lightweight, SourceData.Data SDD, TargetData.Data TDD, Material m, Int32 blockId)
		{
			base.ApplyMaterialParameters(bbcd, batched, lightweight, SDD, TDD, m, blockId);

			if (bbcd.BBC == null || bbcd.BBC.Destroyed)
			{
				return;
			}
			// Collectors of any other type yield 0.
			Single GhostAlpha = (bbcd.BBC as VehicleLod3BatchingCollector)?.GhostAlpha ?? 0f;

			if (batched)
			{
				if (lightweight)
				{
					if (!SDD.MC.Destroyed && !SDD.MC.GameObject.Destroyed)
					{
						Matrix4 ObjectInstanceWorld = SDD.MC.GameObject.GetWorldTransformMatrix();
						var p = m.GetParameter("ObjectInstanceWorld");
						if (bbcd.BBC.IsVisible())
						{
							// Each block owns slot blockId in the shared ObjectInstanceWorld
							// array, so visibility is handled per slot rather than by disabling
							// shared geometry.
							p.SetValueMatrix4AtIndex(ObjectInstanceWorld, blockId);
						}
						else
						{
							// Mat4Invalid is a translation by float.MaxValue on every axis
							// combined with a 0.001 scale, so the hidden block's slot holds a
							// far-off, shrunken transform.
							p.SetValueMatrix4AtIndex(Mat4Invalid, blockId);
						}
					}
				}
				else
				{
					var p = m.GetParameter("GhostInstanceAlpha");
					p.SetValueFloatAtIndex(GhostAlpha, blockId);
				}
			}
			else
			{
				if (lightweight)
				{
					if (TDD != null)
					{
						Matrix4 GhostInstanceWorld = TDD.GO.GetWorldTransformMatrix();
						// An unbatched ghost has its own GameObject, so visibility is applied by
						// toggling that object instead.
						TDD.GO.Enabled = bbcd.BBC.IsVisible();

						var p = m.GetParameter("GhostInstanceWorld");
						p.SetValue(GhostInstanceWorld);
					}
				}
				else
				{
					var p = m.GetParameter("GhostAlpha");
					p.SetValue(GhostAlpha);
				}
			}

		}

		// LOD3 special
		public override Material CreateMaterialFrom(Material srcMat, Boolean batched)
		{
			String dstFileName = null;
			// Only the two vehicle shader libraries have ghost counterparts; for any other file
			// the method returns null.
			if (srcMat.FileName.Contains("Shaders/Vehicle.bdae"))
			{
				dstFileName = srcMat.FileName.Replace("Shaders/Vehicle.bdae", "Shaders/Vehicle_Ghost.bdae");
			}
			else if (srcMat.FileName.Contains("Shaders/LOD3_Vehicle.bdae"))
			{
				dstFileName = srcMat.FileName.Replace("Shaders/LOD3_Vehicle.bdae", "Shaders/LOD3_Vehicle_Ghost.bdae");
			}
			if (dstFileName == null)
			{
				return null;
			}
			
			String srcCurrentTechnique = srcMat.CurrentTechnique;
			String dstCurrentTechnique = srcCurrentTechnique;
			if (batched)
			{
				// For example, technique "Default" becomes "Default_Batched". If the source
				// material has no technique with that name, the method returns null.
				dstCurrentTechnique = srcCurrentTechnique + "_Batched";
				Int32 dstCurrentTechniqueID = srcMat.GetTechniqueId(dstCurrentTechnique);
				if (dstCurrentTechniqueID < 0)
				{
					return null;
				}
			}

			// --------

			Material dstMat = Material.FromFile(dstFileName, "");
			dstMat.Name = srcMat.Name;
			dstMat.CurrentTechnique = dstCurrentTechnique;

			var ParameterNames = srcMat.GetParameters();
			// Copies each parameter value by name, so the ghost material starts with the source
			// material's settings.
			foreach (var name in ParameterNames)
			{
				var dst = dstMat.GetParameter(name);
				var src = srcMat.GetParameter(name);
				dst.SetValueObject(src.GetValueObject());
			}
			return dstMat;
		}

		// LOD3 special
		protected override string ClassNamePrefix { get; } = "VehicleLod3Batching";
	}
}
