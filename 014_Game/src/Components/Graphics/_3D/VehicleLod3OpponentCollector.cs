/*
 * Gives an opponent vehicle LOD3 ghost rendering. On activation it attaches a
 * VehicleLod3BatchingCollector with rule "LOD3_Vehicle" and a VehicleLod3GhostMaskCollector, and
 * on deactivation it disables and removes both. Ghost alpha is forwarded to the batching
 * collector.
 */
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using System;

namespace Game.Components.Graphics._3D
{
	[Component("Graphics/VehicleLod3OpponentCollector", false)]
	[KeepInHeadlessMode(false)]
	public class VehicleLod3OpponentCollector : Component
	{
		VehicleLod3BatchingCollector vl3bc = null;
		VehicleLod3GhostMaskCollector vl3gmc = null;

		// --------------------------------------------------------------------------
		public override void OnActivate()
		{
			base.OnActivate();
			vl3bc = this.GameObject.AddComponent<VehicleLod3BatchingCollector>();
			vl3bc.RuleID = "LOD3_Vehicle";
			vl3bc.CanSave = false;
			vl3gmc = this.GameObject.AddComponent<VehicleLod3GhostMaskCollector>();
			vl3gmc.CanSave = false;
		}

		public override void OnDeactivate()
		{
			vl3bc.Enabled = false;
			vl3gmc.Enabled = false;
			this.GameObject.RemoveComponent(vl3bc);
			this.GameObject.RemoveComponent(vl3gmc);
			base.OnDeactivate();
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
				// OnActivate must have run first, because vl3bc is null until then.
				vl3bc.GhostAlpha = value;
			}
		}
		private Single GhostAlpha_Internal = 1.0f;

	}
}
