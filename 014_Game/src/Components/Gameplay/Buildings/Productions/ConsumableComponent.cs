/*
 * Runs a consumable building through a fixed number of cycles, counted by _cycleIndex against the
 * data's NumCycles, and then moves it to the next stage. Post-start, work-state changes and stage
 * changes each schedule a short delayed update, but only while the building is operational. The
 * update acts only when the building is idle. The first cycle fills the pickup queue and marks the
 * work done, later cycles start the first related token, and any cycle may upgrade the pickup
 * queue. A fast-access table maps member names to integer tokens so those members can be read and
 * written by level.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Attributes;
using Game.Data;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Utils;

namespace Game.Components.Gameplay.Buildings.Productions
{
	[Scriptable]
	[Component("Buildings/Productions/")]
	public class ConsumableComponent
		: Generic.QueueItemsComponent
		, IFastAccess
	{
		#region Data

		/// <summary>
		/// This is zero when Data is null, so CyclesLeft is also zero and _Update goes straight to
		/// NextStage.
		/// </summary>
		public int TotalCycles => Data?.NumCycles ?? 0;
		/// <summary>
		/// Clamped at zero, so an index set past the total still reads as none left; with 3 total
		/// cycles and an index of 5, this gives 0.
		/// </summary>
		public int CyclesLeft => Math.Max(0, TotalCycles - _cycleIndex);

		private int _cycleIndex = 0;
		[TemplateOverride(true)]
		[Scriptable, Browsable(true)] public int CycleIndex { get => _cycleIndex; set => _cycleIndex = value; }

		#endregion

		#region Init

		public ConsumableComponent()
			: base(Building.EType.Consumable)
		{
		}

		private void _PlanUpdate()
		{
			if (!IsOperational)
				return;

			// Every event handler below comes through here, so nothing is scheduled while the
			// building is not operational.
			ScheduleUpdate(0.05, _Update);
		}

		#endregion

		#region Plan

		private void _Update()
		{
			// DoneIdle, set on the first cycle, blocks further cycles until the state returns to
			// Idle.
			if (WorkState != EWorkState.Idle)
				return;

			if (CyclesLeft > 0)
			{
				var token = GetRelatedTokens().FirstOrDefault();

				// With 3 total cycles, index 0 leaves 3, so the first cycle fills the pickup
				// queue; indices 1 and 2 start the token instead.
				if (CyclesLeft == TotalCycles)
				{
					FillPickupQueue(token);
					SetWorkState(EWorkState.DoneIdle);
				}
				else
				{
					StartToken(token);
				}

				if (CanUpgradePickupQueue)
					UpgradePickupQueue();

				++_cycleIndex;
			}
			else
			{
				NextStage();
			}
		}

		#endregion

		#region Events

		protected override void WorkStateChanged(EWorkState oldState, EWorkState newState)
		{
			base.WorkStateChanged(oldState, newState);

			// Entering DoneIdle fills the pickup queue from the first related token, whichever
			// path set that state.
			if (newState == EWorkState.DoneIdle)
			{
				FillPickupQueue(GetRelatedTokens().FirstOrDefault());
			}

			// Every state change schedules another update, and this is how cycles resume once the
			// building returns to Idle.
			_PlanUpdate();
		}

		protected override void StageChanged()
		{
			base.StageChanged();

			_PlanUpdate();
		}

		#endregion

		#region Interactions

		protected override void DoInteraction()
		{
			if (IsOperational)
			{
				// The list shown here is built from GetActions.
				RaiseInteraction(InteractableComponent.EInteractionType.DraggableActionList);
			}
			else
			{
				base.DoInteraction();
			}
		}

		public override IEnumerable<InteractableComponent.IAction> GetActions(int categoryId = -1)
		{
			switch (WorkState)
			{
				case EWorkState.DoneIdle:
					return new List<InteractableComponent.IAction>()
					{
						new BuildingComponent.ToolAction(this, PickupTool, true)
					};
			}

			return Enumerable.Empty<InteractableComponent.IAction>();
		}

		protected override Task HandleActionAsync(InteractableComponent.IAction action, int index)
		{
			return base.HandleActionAsync(action, index);
		}

		#endregion

		#region Unity Callbacks

		public override void OnPostStart()
		{
			base.OnPostStart();

			_PlanUpdate();
		}

		#endregion

		#region Fast Access

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level 0 addresses this class's own members; a higher level is passed to the base
			// class with the level lowered by one.
			if (level == 0)
			{
				switch (token)
				{
					case 1:
						{ _cycleIndex = (int)value; return; }
					// TotalCycles and CyclesLeft are derived values, so writes to them are
					// ignored.
					case 2:
					case 3:
						return;
					case 4:
						{ CycleIndex = (int)value; return; }
					default: throw new FastAccessException(token);
				}
			}
			else { base.SetFastValue(token, level - 1, value); return; }
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level == 0)
			{
				switch (token)
				{
					case 1: return _cycleIndex;
					case 2: return TotalCycles;
					case 3: return CyclesLeft;
					case 4: return CycleIndex;
					default: throw new FastAccessException(token);
				}
			}
			else return base.GetFastValue(token, level - 1);
		}

		/// <summary>
		/// Synchronized, so concurrent first calls build the shared map only once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			// The low bits hold the token and the level is shifted to bit 24 and above; a name
			// missing here is looked up in the base class at level + 1. For example, CyclesLeft at
			// level 1 gives 3 | (1 << 24).
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(4)
			{
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ConsumableComponent", "_cycleIndex")] = 1,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ConsumableComponent", "TotalCycles")] = 2,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ConsumableComponent", "CyclesLeft")] = 3,
				[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ConsumableComponent", "CycleIndex")] = 4,
			}; return __FastAccessMap.TryGetValue(fastTokenKey, out var __ret) ? (__ret | ((level) << 24)) : Generic.QueueItemsComponent.GetFastAccessToken(fastTokenKey, level + 1);
		}

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		#endregion
	}
}
