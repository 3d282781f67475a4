/*
 * Tracks drawn road tiles while the task is active by recounting them each time the ground
 * changes. The task completes once the count reaches the target.
 */
using System;

using System.Linq;
using Game.Components.Map;
using Game.Utils;

namespace Game.Progression
{
	[Serializable]
	public class DrawRoadTaskInfo : CounterTaskInfo
	{
		public override string Message
		{
			get { return this.GetLabelID("task.todo_draw_road").LocString(TotalAmount); }
		}

		//------------------------------------------

		protected override void OnActivate()
		{
			base.OnActivate();
			GroundComponent.OnGroundChanged += this._OnChanged;
		}

		//------------------------------------------

		protected override void OnDeactivate()
		{
			GroundComponent.OnGroundChanged -= this._OnChanged;
			base.OnDeactivate();
		}

		//------------------------------------------

		private void _OnChanged(GroundComponent cmp)	
		{
			if (this.IsCompleted)	return;

			// A full recount of every cached tile across all canvasses of the current profile,
			// counting tiles whose Layer1 is set; it does not add onto the old count.
			int current = cmp.CurrentProfile.Canvasses.SelectMany(c => c.CachedTiles).Count(l => l.Layer1 != null);
			if (current >= this.TotalAmount)
			{
				this.Complete();
			}
			else
			{
				// The counter is stored only on the progress path.
				this.counter = current;
				this.Progress();
			}
		}
	}
}
