/*
 * A clan join task that has no amount to count and adds no event subscriptions of its own. Its
 * hint is the map building whose id equals the task's ParamID.
 */
using System;

using System.Linq;

using Game.Utils;
using Game.Data;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Progression
{
	[Serializable]
	public class ClanTaskInfo : TaskInfo
	{
		public override int CurrentAmount	=> 0;
		/// <summary>
		/// A total of -1 makes HasAmount false, so the task is shown as a single action rather than
		/// a count.
		/// </summary>
		public override int TotalAmount		=> -1;
		public override string Message		=> this.GetLabelID("task.todo_clan_join").LocString(false);

		//------------------------------------------

		protected override void OnActivate()
		{
			// Activation adds nothing to the base; this class never calls Complete itself.
			base.OnActivate();
		}

		//------------------------------------------

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		//------------------------------------------

		protected override BuildingComponent CalcHint()
		{
			// Gives the first building whose data id equals ParamID, or null if there is none.
			return this.Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == this.Data.ParamID);
		}
	}
}
