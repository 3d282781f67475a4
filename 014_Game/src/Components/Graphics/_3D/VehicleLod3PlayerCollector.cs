/*
 * While active, gives the player's vehicle a VehicleLod3UnitBatchingComponent marked not to save,
 * and disables and removes it again on deactivation.
 */
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
	[KeepInHeadlessMode(false)]
	[Component("Graphics/VehicleLod3PlayerCollector", false)]
	public class VehicleLod3PlayerCollector : Component
	{
		VehicleLod3UnitBatchingComponent vl3ubc = null;

		// --------------------------------------------------------------------------
		public override void OnActivate()
		{
			base.OnActivate();
			vl3ubc = this.GameObject.AddComponent<VehicleLod3UnitBatchingComponent>();
			vl3ubc.CanSave = false;
		}

		public override void OnDeactivate()
		{
			// The component is disabled before removal, the same order the other LOD3 collectors
			// use.
			vl3ubc.Enabled = false;
			this.GameObject.RemoveComponent(vl3ubc);
			base.OnDeactivate();
		}
	}
}
