/*
 * Gathers the ICondition components under its GameObject, groups them by Category and sorts each
 * group by ascending Priority. Each group is evaluated through the abstract Refresh(ICondition),
 * which subclasses implement and which normally ends in SetResults. OnPostStart triggers
 * registration through ForceReRegisterConditions, and OnStop drops it. Conditions derived from
 * BaseConditionComponent receive this context, so they can ask for their own refresh.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Game.Components.Gameplay.Conditions;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using LogLevel = Ixtarex.Logs.LogLevel;
using Ixtarex.Util;
using Game.Attributes;

namespace Game.Components.Gameplay.Conditions.Contexts
{
	[Component("Conditions/Contexts/", true)]
	public abstract class BaseContextComponent : GameComponent, IContext, IComparer<ICondition>
	{
		[Browsable(true)]
		[Category("100.Conditions")]
		public bool EnabledWhenVisiting { get; set; } = false;
		
		protected class SortedConditions : List<ICondition> { }
		protected class CategorizedConditions : Dictionary<string, SortedConditions> { }
		private CategorizedConditions _conditions = null;
		/// <summary>
		/// Created lazily. After OnStop nulls the field, the next access builds a new empty
		/// dictionary.
		/// </summary>
		protected CategorizedConditions Conditions => _conditions ?? (_conditions = new CategorizedConditions());

		virtual protected bool RegisterConditions => true;
		virtual protected bool RefreshOnStart => true;

		private static IEnumerable<ICondition> _GetConditions(GameObject o)
		{
			// Copies the component collection to a list, so the loop runs over a snapshot.
			var components = o.Components.ToList();
			for (int i = 0, sz = components.Count; i < sz; ++i)
			{
				var iCond = components[i] as ICondition;
				if (iCond != null)
				{
					yield return iCond;
				}
			}
			yield break;
		}

		/// <summary>
		/// Breadth-first walk that starts at the root, so conditions on the context's own
		/// GameObject are included. An object whose Untemplated is true is skipped together with
		/// its whole subtree, because its children are never queued.
		/// </summary>
		private static IEnumerable<IEnumerable<ICondition>> _ScanForConditions(GameObject root)
		{
			var objects = new LinkedList<GameObject>();
			objects.AddLast(root);
			while (objects.Count > 0)
			{
				var obj = objects.First.Value;
				if (obj.Untemplated == false)
				{
					var conditions = _GetConditions(obj);
					objects.AddRangeLast(obj.Children); // add all children
					yield return conditions;
				}
				objects.RemoveFirst();
			}
			yield break;
		}

		protected IEnumerable<ICondition> ScanForConditions()
		{
			return _ScanForConditions(this.GameObject).SelectMany(c => c);
		}

		/// <summary>
		/// False conditions are disabled before true ones are enabled, so a condition that appears
		/// in both lists ends up enabled.
		/// </summary>
		protected void SetResults(IEnumerable<ICondition> trueConditions, IEnumerable<ICondition> falseConditions)
		{
			foreach (var fcond in falseConditions)
			{
				fcond.Disable();
			}
			foreach (var tcond in trueConditions)
			{
				tcond.Enable();
			}
		}

		private void _RegisterConditions()
		{
			// Registers everything unsorted, then sorts each category once before the optional
			// first refresh.
			ScanForConditions().ForEach(c => _Register(c, sortAndRefresh: false));
			foreach (var kv in this.Conditions.Values)
			{
				kv.Sort(this);
				if (RefreshOnStart)
				{
					Refresh(kv);
				}
			}
		}

		private void _Register(ICondition cond, bool sortAndRefresh)
		{
			SortedConditions existingConds;
			if (this.Conditions.TryGetValue(cond.Category, out existingConds) == false)
			{
				this.Conditions[cond.Category] = existingConds = new SortedConditions();
			}
			existingConds.Add(cond);
			(cond as BaseConditionComponent)?.SetContext(this);
			if (sortAndRefresh)
			{
				existingConds.Sort(this);
				Refresh(cond as ICondition);
			}
		}

		private void _Unregister(ICondition cond)
		{
			SortedConditions existingConds;
			if (this.Conditions.TryGetValue(cond.Category, out existingConds))
			{
				existingConds.Remove(cond);
			}
		}

		public void ForceReRegisterConditions()
		{
			_conditions?.Clear();
			// The list is cleared in every case. When VisitedPlayer is true and
			// EnabledWhenVisiting is false, nothing is registered, so later refresh calls find no
			// categories.
			if (EnabledWhenVisiting || (VisitedPlayer == false))
			{
				if (RegisterConditions)
				{
					_RegisterConditions();
				}
			}
		}

		/// <summary>
		/// The default refreshes each condition in priority order. ExclusiveContextComponent
		/// overrides this.
		/// </summary>
		virtual protected void Refresh(SortedConditions conditions)
		{
			for (int i = 0, sz = conditions.Count; i < sz; ++i)
			{
				var catCond = conditions[i];
				Refresh(catCond);
			}
		}

		public void RefreshCategory(string category)
		{
			SortedConditions conditions;
			if (this.Conditions.TryGetValue(category, out conditions))
			{
				Refresh(conditions);
			}
		}

		public void RefreshAll()
		{
			foreach (var kv in this.Conditions.Values)
			{
				Refresh(kv);
			}
		}

		abstract public void Refresh(ICondition cond);

		/// <summary>
		/// Ascending Priority: a condition with priority 1 sorts before one with priority 5.
		/// List.Sort is not stable, so equal priorities keep no set order.
		/// </summary>
		public int Compare(ICondition x, ICondition y)
		{
			return x.Priority - y.Priority;
		}

		public override void OnPostStart()
		{
			base.OnPostStart();
			ForceReRegisterConditions();
		}

		public override void OnStop()
		{
			// Clears and nulls the field, so a restart through OnPostStart rebuilds it from a
			// fresh scan.
			_conditions?.Clear();
			_conditions = null;
			base.OnStop();
		}
	}
}
