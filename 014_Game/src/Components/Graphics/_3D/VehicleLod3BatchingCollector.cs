/*
 * Links a vehicle's LOD3 block batching to the VehicleLod3BatchingManager singleton and adds a
 * ghost alpha value. Every time that value is set, the manager is asked to reapply material
 * parameters, and the manager reads the value back for each instance.
 */
using Game.Components.Graphics._2D;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;

namespace Game.Components.Graphics._3D
{
	[KeepInHeadlessMode(false)]
	[Component("Graphics/VehicleLod3BatchingCollector", false)]
	public class VehicleLod3BatchingCollector : BlockBatchingCollector // watch out on refactoring class names
	{
		// --------------------------------------------------------------------------
		public override BlockBatchingManager GetManager()
		{
			return VehicleLod3BatchingManager.GetInstance();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			GhostAlpha = 0.99f;//force tag update
			GhostAlpha = 1.0f;
		}

		public Single GhostAlpha
		{
			get
			{
				return GhostAlpha_Internal;
			}
			set
			{
				GhostAlpha_Internal = value;
				if (GetManager() != null && REG != null)
				{
					GetManager().Request_ApplyMaterialParameters(REG.V);
				}
			}
		}
		/// <summary>
		/// Read by the manager's ApplyMaterialParameters; it starts fully opaque.
		/// </summary>
		private Single GhostAlpha_Internal = 1.0f;

	}
}
