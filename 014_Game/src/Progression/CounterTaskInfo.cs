/*
 * Base for tasks that complete once a counter reaches Data.ParamAmount. Subclasses either set an
 * absolute count or add increments, and each change raises progress or completion on the owner.
 */
using System;

namespace Game.Progression
{
	[Serializable]
	public abstract class CounterTaskInfo : TaskInfo
	{
		/// <summary>
		/// A public field, so it is stored with the task and holds the raw count, which may exceed
		/// the target.
		/// </summary>
		public int counter;

		/// <summary>
		/// Clamped for display: with a target of 5 and a counter of 7, it reports 5.
		/// </summary>
		public override int CurrentAmount	{ get { return Math.Min(this.TotalAmount, this.counter); } }
		public override int TotalAmount		{ get { return this.Data.ParamAmount; } }

		protected void SetCount(int count)
		{
			// Once the task is complete, or when the count is unchanged, nothing happens.
			// Otherwise the count may also go down.
			if (IsCompleted || this.counter == count)
			{
				return;
			}

			this.counter = count;

			if (this.counter >= this.TotalAmount)
			{
				this.Complete();
			}
			else
			{
				this.Progress();
			}
		}

		//------------------------------------------

		protected void Increment(int increment = 1)
		{
			if (increment <= 0)
			{
				return;
			}

			// The counter grows even after completion, and GetLeftover reads that overflow.
			this.counter += increment;

			if (this.IsCompleted)
			{
				return;
			}

			if (counter >= this.TotalAmount)
			{
				this.Complete();
			}
			else
			{
				this.Progress();
			}
		}

		//------------------------------------------

		protected internal override int GetLeftover()
		{
			// Gives the surplus past the target: a counter of 7 and a target of 5 leave 2.
			return Math.Max(0, this.counter - this.TotalAmount);
		}

		protected internal override void SetLeftover(int leftover) 
		{
			// Carries a surplus into this task as a normal increment, so a non-positive leftover
			// is ignored.
			this.Increment(leftover);
		}
	}
}
