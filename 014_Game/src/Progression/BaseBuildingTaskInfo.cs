/*
 * Filters global building events down to the buildings that match this task's parameter and hands
 * them to overridable hooks for subclasses. Activation subscribes to four static BuildingComponent
 * events (moved, added to map, removed from map, stage changed), and deactivation unsubscribes all
 * four. Each handler drops events that lack building data or an owner context. It then tests the
 * building against Data.ParamID, either by id or by the text of its type, using the check type
 * fixed at construction. Placement and removal also require the world to be in Playing mode.
 */
using System;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Data.Progression;
using Game.Utils.Extensions;
using Ixtarex.Engine;

namespace Game.Progression
{
	[Serializable]
	public abstract class BaseBuildingTaskInfo : TaskInfo
	{
		/// <summary>
		/// Chooses which field of a building is compared with Data.ParamID when an event is
		/// matched.
		/// </summary>
		protected enum ECheckType
		{
			ById,
			ByType
		}

		//------------------------------------------

		protected ECheckType CheckType { get; }

		//------------------------------------------

		private delegate bool _Predicate(Building building);

		//------------------------------------------

		public BaseBuildingTaskInfo() : this(ECheckType.ById) { }

		//------------------------------------------

		protected BaseBuildingTaskInfo(ECheckType checkType)	{ this.CheckType = checkType; }

		//------------------------------------------

		private bool _TestById(Building b)		{ return b.Id				== this.Data.ParamID;            }
		/// <summary>
		/// Compares the string form of the building's type, so ParamID must hold that exact name.
		/// </summary>
		private bool _TestByType(Building b)	{ return b.Type.ToString()	== this.Data.ParamID; }

		//------------------------------------------

		private _Predicate _GetPredicate()
		{
			// The predicate is chosen again on every event; CheckType never changes after
			// construction, so the result is always the same.
			switch (this.CheckType)
			{
				case ECheckType.ById:	return this._TestById;
				case ECheckType.ByType:	return this._TestByType;
			}

			// Reached only for an enum value with no case, which falls back to matching by id.
			return this._TestById;
		}

		//------------------------------------------

		protected override void OnActivate()
		{
			// The base hook runs before subscribing, and OnDeactivate reverses this order by
			// unsubscribing first.
			base.OnActivate();
			BuildingComponent.OnMovedGlobal			+= this._OnMoved;
			BuildingComponent.OnAddedToMapGlobal	+= this._OnAddedToMap;
			BuildingComponent.OnRemovedFromMapGlobal	+= this._OnRemovedFromMap;
			BuildingComponent.OnStageChangedGlobal	+= this._OnStageChanged;
		}

		//------------------------------------------

		protected override void OnDeactivate()
		{
			// Every handler added in OnActivate must be removed here, or the static events keep
			// this task alive and keep calling it.
			BuildingComponent.OnMovedGlobal			-= this._OnMoved;
			BuildingComponent.OnAddedToMapGlobal	-= this._OnAddedToMap;
			BuildingComponent.OnRemovedFromMapGlobal	-= this._OnRemovedFromMap;
			BuildingComponent.OnStageChangedGlobal	-= this._OnStageChanged;
			base.OnDeactivate();
		}

		//------------------------------------------

		private void _OnMoved(BuildingComponent building)
		{
			// Moves and stage changes need only a context, not a world, and do not depend on play
			// mode.
			if (building?.Data == null || this.Owner?.Context == null)
			{
				return;
			}

			if (this._GetPredicate()(building.Data))
			{
				this.OnMoved(building);
			}
		}

		//------------------------------------------

		private void _OnAddedToMap(BuildingComponent building)
		{
			if (building?.Data == null || this.Owner?.Context?.World == null)
			{
				return;
			}

			// Placement only counts while the world is Playing; other play modes are ignored.
			if (this.Owner.Context.World.PlayMode == PlayMode.Playing && this._GetPredicate()(building.Data))
			{
				this.OnAddedToMap(building);
			}
		}

		//------------------------------------------

		private void _OnRemovedFromMap(BuildingComponent building)
		{
			if (building?.Data == null || this.Owner?.Context?.World == null)
			{
				return;
			}

			// A blank ParamID lets a removal match any building, even one the predicate rejects.
			if (this.Owner.Context.World.PlayMode == PlayMode.Playing && 
					(this._GetPredicate()(building.Data) || string.IsNullOrWhiteSpace(this.Data.ParamID)))
			{
				this.OnRemovedFromMap(building);
			}
		}

		//------------------------------------------

		private void _OnStageChanged(BuildingComponent building)
		{
			if (building?.Data == null || this.Owner?.Context == null)
			{
				return;
			}

			if (this._GetPredicate()(building.Data))
			{
				this.OnStageChanged(building);
			}
		}

		//------------------------------------------

		protected virtual void OnMoved(BuildingComponent building)			{}
		/// <summary>
		/// The hooks do nothing by default; subclasses override only the events they count.
		/// </summary>
		protected virtual void OnAddedToMap(BuildingComponent building)		{}
		protected virtual void OnRemovedFromMap(BuildingComponent building)	{}
		protected virtual void OnStageChanged(BuildingComponent building)	{}
	}
}
