/*
 * A condition that holds when the State flag set includes the event manager's current state. Once
 * the manager loads, it subscribes to state changes. The initial load and every change call
 * ConditionRefreshed, so the owning context re-evaluates it.
 */
using Ixtarex.Engine;
using System.ComponentModel;
using Game.Components.Gameplay.Conditions.Contexts;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using LogLevel = Ixtarex.Logs.LogLevel;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.Buildings.Events;
using Game.Attributes;

namespace Game.Components.Gameplay.Conditions
{
	[Component("Conditions/", false)]
	public class EventConditionComponent : BaseConditionComponent
	{
		[Browsable(true)]
		[Category("002.Condition (Event)")]
		public EventComponent.EEventState State { get; set; } = EventComponent.EEventState.None;
		/// <summary>
		/// Falls back to None when World has no event manager.
		/// </summary>
		protected EventComponent.EEventState CurrentState => World.GetEventMgr()?.State ?? EventComponent.EEventState.None;

		protected EventComponent.EEventState ClientCurrentState = EventComponent.EEventState.None;

		public override bool IsTrue => _IsTrue();

		private bool _IsTrue()
		{
			// HasFlag is true when every bit of CurrentState is also set in State. For example,
			// State set to A|B matches a current state of A.
			return this.State.HasFlag(this.CurrentState);
		}

		private void OnClientEventStateChange(EventComponent.EEventState clientState = EventComponent.EEventState.None)
		{
			this.ClientCurrentState = clientState;
			this.ConditionRefreshed();
		}

		private void Mgr_OnStateChanged(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
		{
			// The handler ignores its arguments. ClientCurrentState is reset to the None default,
			// and the real state is read again through CurrentState.
			OnClientEventStateChange();
		}

		public override void OnPostStart()
		{
			base.OnPostStart();
			EventManagerComponent.SafeLoader.OnLoad(this, mgr => 
			{
				mgr.OnStateChanged += Mgr_OnStateChanged;
				OnClientEventStateChange();
			});
		}

		public override void OnStop()
		{
			// Undoes the subscription made in the OnLoad callback.
			EventManagerComponent.SafeLoader.CancelOnLoad(this, mgr => 
			{
				mgr.OnStateChanged -= Mgr_OnStateChanged;
			});
			base.OnStop();
		}
	}
}
