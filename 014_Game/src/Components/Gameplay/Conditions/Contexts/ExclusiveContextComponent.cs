/*
 * Within each category, only the first condition in ascending Priority order whose IsTrue holds is
 * enabled. Every other condition in that category is disabled, and if none is true, all of them
 * are disabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Game.Components.Gameplay.Conditions;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using LogLevel = Ixtarex.Logs.LogLevel;
using Game.Attributes;

namespace Game.Components.Gameplay.Conditions.Contexts
{
	[Component("Conditions/Contexts/", false)]
	public class ExclusiveContextComponent : BaseContextComponent
	{
		public ExclusiveContextComponent() { }

		protected override void Refresh(SortedConditions conditions)
		{
			// Refresh(ICondition) already re-evaluates the whole category of its argument, so
			// passing the first member covers the group.
			if (conditions.Count > 0)
			{
				Refresh(conditions[0]);
			}
		}

		override public void Refresh(ICondition cond)
		{
			var trueConditions = new List<ICondition>();
			var falseConditions = new List<ICondition>();
			SortedConditions conditions;
			if (this.Conditions.TryGetValue(cond.Category, out conditions))
			{
				bool foundFirstTrue = false;
				for (int i = 0, sz = conditions.Count; i < sz; ++i)
				{
					var iCond2 = conditions[i];
					// Example: priorities 1 false, 2 true, 3 true. Only priority 2 is enabled; 1
					// and 3 are disabled.
					if (!foundFirstTrue && iCond2.IsTrue)
					{
						trueConditions.Add(iCond2);
						foundFirstTrue = true;
					}
					else
					{
						falseConditions.Add(iCond2);
					}
				}
			}
			SetResults(trueConditions, falseConditions);
		}
	}
}
