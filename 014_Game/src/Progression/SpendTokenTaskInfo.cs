/*
 * Counts how many tokens have been spent while active by summing decreases in token quantity. It
 * completes once the sum reaches the total.
 */
using System;

using Game.Data;

namespace Game.Progression
{
	[Serializable]
	public class SpendTokenTaskInfo : TokenTaskInfo
	{
		/// <summary>
		/// Starts at zero and is clamped to TotalAmount, so no surplus is kept.
		/// </summary>
		private int counter = 0;

		//------------------------------------------

		public override int CurrentAmount	{ get { return this.counter; } }

		//------------------------------------------

		public override string Message
		{
			get { return this.Token?.Name; }
		}

		//------------------------------------------

		protected override void OnTokenChanged(int oldQty, int newQty)
		{
			// Only decreases count; gaining tokens never reduces progress.
			if (!this.IsCompleted && newQty < oldQty)
			{
				int decrease = oldQty - newQty;
				// With a total of 10, a counter of 8 and a drop from 5 to 1, the counter becomes
				// min(10, 12) = 10 and the task completes.
				this.counter = Math.Min(this.TotalAmount, this.counter + decrease);

				if (this.counter >= this.TotalAmount)
				{
					this.Complete();
				}
				else
				{
					this.Progress();
				}
			}
		}
	}
}
