using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils.Extensions;

namespace Game.Data.Economy
{
	/// <summary>
	/// An Atomic order presents visually in the start modal as a grid, i.e each item
	/// displayed can only be one quantity. This is different from modular orders in which
	/// the displayed grid is not stretched or indexed any which way.
	/// </summary>
	public class AtomicOrderProgression : OrderProgression
	{
		/// <summary>
		/// The chance for one entry to fire when generating an order.
		/// Modifiable by upgrades.
		/// </summary>
		public float SimpleChance { get; set; } = 1f;

		/// <summary>
		/// Max entries to pick from Simple pool
		/// </summary>
		public int MaxEntries { get; set; } = 1;

		/// <summary>
		/// Max amount per entry from Simple pool
		/// </summary>
		public int MaxAmount { get; set; } = 1;

		/// <summary>
		/// The order timer countdown won't start counting until a given duration passes.
		/// (Make sure to keep the duration generous enough to show up in the modal.
		/// A better delay reward placement modal may eventually fix that issue).
		/// This duration is shared and unified to every single order
		/// </summary>
		public TimeCell SharedDelay { get; set; } = new TimeCell(0, TimeCell.ESpanType.Seconds);

		/// <summary>
		/// Empty constructor needed by table loading and the new() constraint.
		/// </summary>
		public AtomicOrderProgression() : base()
		{
		}

		/// <summary>
		/// Copies the atomic fields after the base constructor has copied the OrderProgression
		/// ones; both are needed for a full copy.
		/// </summary>
		public AtomicOrderProgression(AtomicOrderProgression other) : base(other)
		{
			this.CopyInstance(typeof(AtomicOrderProgression), other, this);
		}
	}
}
