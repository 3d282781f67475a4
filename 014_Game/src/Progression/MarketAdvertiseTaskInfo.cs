/*
 * Counts each market advertisement as one step toward the target amount.
 */
using System;

using Game.Utils;


namespace Game.Progression
{
	[Serializable]
	public class MarketAdvertiseTaskInfo : MarketTaskInfo
	{
		public override string Message
		{
			get { return this.GetLabelID("task.todo_market_advertise").LocString(TotalAmount); }
		}

		//------------------------------------------

		protected override void OnAdvertise()
		{
			base.OnAdvertise();
			// Adds one for each advertise event that MarketTaskInfo passes on.
			this.Increment();
		}
	}
}
