/*
 * Drives one building's cup bubble during a speed control event, on the client only. When the
 * building starts or activates, it waits for the event manager to load. It binds only if the
 * active event is a SpeedControlEventComponent, subscribes to its cup events and shows the bubble
 * for the cup whose Index equals CupIndex. Stopping or deactivating hides the bubble, unsubscribes
 * and clears the binding, so a later show can bind again. Drawing is left to whatever handlers are
 * attached to the static OnShowBillboard and OnHideBillboard events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Sequences;

using Newtonsoft.Json;

using Game.Utils;
using static Game.Data.Building;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events;

namespace Game.Components.Gameplay.Buildings.Events {
	/// <summary>
	/// Speed control cup component
	/// </summary>

	[ComponentAttribute("Buildings/Events/", false)]
	[ScriptableAttribute]
	public class SpeedControlCupComponent : MenuComponent, IFastAccess
	{

		#region SpeedControlCupComponent delegates
		public delegate void ShowBillboard(GameObject anchor, Vector3 offset, SpeedControlEventComponent.ICup cup);

		public delegate void HideBillboard(GameObject anchor, int cupIndex);
		#endregion

		#region Public properties

		/// <summary>
		/// Index of the cup to show/hide
		/// </summary>

		[ System.ComponentModel.Browsable(true)]
		public int CupIndex { get; set; }

		#endregion

		#region Public events
		/// <summary>
		/// Static, so one set of handlers serves every cup building; each call site checks for
		/// null, so raising it with no handlers attached does nothing.
		/// </summary>
		public static event ShowBillboard OnShowBillboard;

		public static event HideBillboard OnHideBillboard;
		#endregion

		#region Private fields
		/// <summary>
		/// Bound event, null while unbound; the null check in _BuildingShown relies on this so the
		/// same event is not subscribed twice.
		/// </summary>
		private SpeedControlEventComponent _speedControl;
		#endregion

		#region SpeedControlCupComponent constructors

		public SpeedControlCupComponent() : base(EType.Event) { }

		#endregion

		#region SpeedControlCupComponent methods

		/// <summary>
		/// Show bubble for the cup indicated by CupIndex
		/// </summary>
		void _ShowBubble()
		{
			// Takes the first cup whose Index matches; if none matches, nothing is raised and any
			// bubble already shown stays as it is.
			SpeedControlEventComponent.ICup cup = _speedControl.Cups.FirstOrDefault(c => (c.Index == CupIndex));
			if(cup != null)
			{
				if(OnShowBillboard != null)
					OnShowBillboard(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ), cup);
			}
		}

		/// <summary>
		/// Hide bubble for the cup indicated by CupIndex
		/// </summary>
		void _HideBubble()
		{
			if(OnHideBillboard != null)
				OnHideBillboard(GameObject, CupIndex);
		}

		void _BuildingShown()
		{
			if(IsClient)
			{
				EventManagerComponent.SafeLoader.OnLoad(this, eventManager => {
					SpeedControlEventComponent speedControl;
					// Binds only when not yet bound and the active event is a speed control event;
					// any other event type leaves the component idle.
					if(_speedControl == null && (speedControl = eventManager.ActiveEvent as SpeedControlEventComponent) != null)
					{
						_speedControl = speedControl;
						_speedControl.OnCupsChanged += _ShowBubble;
						_speedControl.OnCupChanged += OnCupChanged;
						_ShowBubble();
					}
				});
				// OnSynchronizationReady shows the bubble again, but only once a speed control
				// event has been bound.
				World.GetSynchronization().SynchronizationReady += OnSynchronizationReady;
			}
		}

		void _BuildingHidden()
		{
			if(IsClient)
			{
				// Hides by CupIndex before unbinding, so the hide runs whether or not an event was
				// ever bound.
				_HideBubble();
				if(_speedControl != null)
				{
					_speedControl.OnCupsChanged -= _ShowBubble;
					_speedControl.OnCupChanged -= OnCupChanged;
					_speedControl = null;
				}
				World.GetSynchronization().SynchronizationReady -= OnSynchronizationReady;
			}
		}

		private void OnSynchronizationReady()
		{
			if (_speedControl != null)
			{
				_ShowBubble();
			}
		}

		internal void ToggleCupBubble(SpeedControlEventComponent.ICup cup, bool visible)
		{
			if(visible)
			{
				if(OnShowBillboard != null)
					OnShowBillboard(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ), cup);
			}
			else
			{
				if(OnHideBillboard != null)
					OnHideBillboard(GameObject, CupIndex);
			}
		}

		private void OnCupChanged(SpeedControlEventComponent.ICup cup)
		{
			// Cup change events reach every cup building, so only the building with the matching
			// index refreshes.
			if (cup.Index == CupIndex)
			{
				_ShowBubble();
			}
		}
		#endregion

		#region MonoBehaviour methods

		public override void OnPostStart()
		{
			base.OnPostStart();
			_BuildingShown();
		}

		public override void OnStop()
		{
			_BuildingHidden();
			base.OnStop();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			_BuildingShown();
		}

		public override void OnDeactivate()
		{
			_BuildingHidden();
			base.OnDeactivate();
		}
		#endregion

		#region AutoGenerated

		void IFastAccess.SetFastValue( int token, int level, Object value)
		{
			// A nonzero level addresses an ancestor class; each step down the hierarchy subtracts
			// one.
			if (level != 0)
			{
				base.SetFastValue(token, level - 1, value);
				return;
			}
			switch(token)
			{
				case 1/*_speedControl*/: _speedControl = (SpeedControlEventComponent)value; break;
				case 2/*CupIndex*/: CupIndex = (int)value; break;
				default: throw new FastAccessException(token);
			}
		}

		Object IFastAccess.GetFastValue( int token, int level )
		{
			if (level != 0)
				return base.GetFastValue(token, level - 1);
			Object value;
			switch(token)
			{
				case 1/*_speedControl*/: value = _speedControl; break;
				case 2/*CupIndex*/: value = CupIndex; break;
				default: throw new FastAccessException(token);
			}
			return value;
		}

		static Dictionary< FastTokenKey, int > __FastAccessMap = null;

		/// <summary>
		/// Synchronized locks the static method, so the map is built only once even when first
		/// calls run at the same time.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		static protected new int GetFastTokenByLevel( FastTokenKey fastTokenKey, int level )
		{
			if (__FastAccessMap == null)
				// this map associates tokens with 'fastTokenKey' names. For fast read, there is an associated integer token
				__FastAccessMap = new Dictionary< FastTokenKey, int >
(2)
{
{new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.SpeedControlCupComponent", "_speedControl"), 1},
{new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.SpeedControlCupComponent", "CupIndex"), 2},
};
			int returnValue;
			if(!__FastAccessMap.TryGetValue( fastTokenKey, out returnValue ))
				returnValue = MenuComponent.GetFastTokenByLevel( fastTokenKey, level+1 );
			else
				returnValue |= level<<24;
			return returnValue;
		}

		#endregion
	}
}
