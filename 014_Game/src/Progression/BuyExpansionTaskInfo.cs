/*
 * Counts each map expansion purchase toward the task's target amount. It listens to
 * MapExpansionComponent.OnPurchased only while the task is active.
 */
using System;

using Game.Utils;

using Game.Components.Map;

namespace Game.Progression
{
	[Serializable]
	public class BuyExpansionTaskInfo : CounterTaskInfo
	{
		public override string Message
		{
			get { return this.GetLabelID("task.todo_buy_expansion").LocString(TotalAmount); }
		}

		//------------------------------------------

		protected override void OnActivate()
		{
			base.OnActivate();
			MapExpansionComponent.OnPurchased += _OnPurchased;
		}

		//------------------------------------------

		protected override void OnDeactivate()
		{
			MapExpansionComponent.OnPurchased -= _OnPurchased;
			base.OnDeactivate();
		}

		//------------------------------------------

		private void _OnPurchased(MapExpansionComponent mapExpCmp)
		{
			// Every purchase adds one, whichever expansion was bought.
			this.Increment();
		}
	}
}
