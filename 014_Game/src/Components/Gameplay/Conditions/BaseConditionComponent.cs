/*
 * Abstract base for conditions: a subclass supplies IsTrue and calls ConditionRefreshed when its
 * inputs change, so the context that registered it can evaluate it again. The context acts on the
 * result through Enable or Disable. These switch the owning GameObject's Enabled flag and mark it
 * overridden, and they do nothing once the object is disposed.
 */
using Ixtarex.Engine;
using System.ComponentModel;
using Game.Components.Gameplay.Conditions.Contexts;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using LogLevel = Ixtarex.Logs.LogLevel;
using Ixtarex.Util;
using Game.Attributes;

namespace Game.Components.Gameplay.Conditions
{
	[Component("Conditions/", true)]
	public abstract class BaseConditionComponent : GameComponent, ICondition
	{
		[Browsable(true)]
		[Category("001.Condition (Common)")]
		public string Category { get; set; } = string.Empty;

		[Browsable(true)]
		[Category("001.Condition (Common)")]
		public int Priority { get; set; } = 0;

		/// <summary>
		/// Stays null until a context registers this condition through SetContext. Until then
		/// ConditionRefreshed does nothing.
		/// </summary>
		private IContext _context = null;
		public abstract bool IsTrue { get; }
		internal void SetContext(IContext context) => _context = context;

		protected void ConditionRefreshed()
		{
			_context?.Refresh(this);
		}

		public void Enable()
		{
			if (this.GameObject.IsDisposed() == false)
			{
				this.GameObject.Enabled = true;
				MarkPropAsOverridden(nameof(GameObject.Enabled), true, true, this.GameObject);
			}
		}

		public void Disable()
		{
			if (this.GameObject.IsDisposed() == false)
			{
				this.GameObject.Enabled = false;
				MarkPropAsOverridden(nameof(GameObject.Enabled), true, true, this.GameObject);
			}
		}
	}
}
