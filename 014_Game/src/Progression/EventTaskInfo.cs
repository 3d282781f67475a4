/*
 * Defines progression tasks driven by the active mini-game event and by buildings on the map. Each
 * concrete task keeps a serialized counter and reads its target from Data.ParamAmount and its
 * subject from Data.ParamID, with ParamID2 as an optional filter. Building tasks either recount
 * the map on init, activate, refresh and building events, or add one per qualifying event. When
 * the target is reached they call Complete; otherwise they call Progress. CalcHint and CalcAltHint
 * choose a placed building or a table entry to point the player at.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESet = System.Collections.Generic.HashSet<string>;
using DateTime = System.DateTime;

using Newtonsoft.Json;

using Game.Utils;
using Game.Utils.Extensions;
using Game.Data;
using Game.Data.Extensions;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using static Game.Data.Building;
using static Game.Components.Gameplay.MiniGames.Events.EventComponent;
using Game.Data.MiniGameEvents;
using Game.Utils.TokenTables;

namespace Game.Progression
{

    [Serializable]
    public abstract class EventTaskInfo : TaskInfo
    {
        /// <summary>
        /// Unique ID of the event this task has already counted. It is serialized with the task, so
        /// a reload does not count the same event twice.
        /// </summary>
        public string eventId;
        
        
        public string EventTypeID => Data.ParamID;
        public EEventType EventType => EventTypeID.ParseEnum<EEventType>();
        public EventManagerComponent EventManager => Owner.Context?.World.GetEventMgr();
        public EventComponent Event => EventManager?.ActiveEvent;
        

        
        /// <summary>
        /// Uses the current ActiveEvent; if EventManager or its ActiveEvent is null, reading
        /// ev.UniqueID in the overload below throws.
        /// </summary>
        protected bool IsMarked() => IsMarked(Event);
        protected bool IsMarked(EventComponent ev) => eventId == ev.UniqueID;
        protected void Mark() => Mark(Event);
        protected void Mark(EventComponent ev) => eventId = ev.UniqueID;


        
        /// <summary>
        /// Runs the base activation first. With no eventId yet, it inherits the previous task's
        /// mark when that task is also event-based, so a chain of event tasks does not count the
        /// same event again.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            if (string.IsNullOrEmpty(eventId))
            {
                if (Owner.GetPrevious(this) is EventTaskInfo prev)
                {
                    eventId = prev.eventId;
                }
            }
            // Only subscribes while no event is active. The handler removes itself once the
            // manager reports InProgress.
            if (EventManager is {} mgr)
            {
                if (mgr.ActiveEvent == null)
                {
                    mgr.OnStateChanged += EventManager_OnStateChanged;
                }
            }
        }
        
        /// <summary>
        /// Unsubscribes before base deactivation. Removing a handler that was never added has no
        /// effect, so this is harmless when OnActivate skipped the subscription.
        /// </summary>
        protected override void OnDeactivate()
        {
            if (EventManager is {} mgr)
            {
                mgr.OnStateChanged -= EventManager_OnStateChanged;
            }

            base.OnDeactivate();
        }

        /// <summary>
        /// Points the player at the event manager building; there is no table fallback.
        /// </summary>
        protected override BuildingComponent CalcHint() => EventManager;
        protected override Building CalcAltHint() => default;
        
        /// <summary>
        /// One-shot listener: it stays attached through other state changes and detaches on the
        /// first one that finds the manager InProgress.
        /// </summary>
        private void EventManager_OnStateChanged(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            if (mgr.State == EventComponent.EEventState.InProgress)
            {
                mgr.OnStateChanged -= EventManager_OnStateChanged;
            }
        }
        /// <summary>
        /// Drops level-ups that arrive after completion, then forwards the active event (not the
        /// sender) to the OnLevelUp hook.
        /// </summary>
        private void ActiveEvent_OnLevelUp(int level, ITokenTable rewards)
        {
            if (!IsCompleted)
            {
                OnLevelUp(Event, level);
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it is only reached for tasks that are not completed.
        /// </summary>
        protected virtual void OnLevelUp(EventComponent ev, int level)
        {
        }
    }

    [Serializable]
    public class EventLevelUpTaskInfo : EventTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.event_level_up").LocString(TotalAmount);



        /// <summary>
        /// Counts at most one per event. The first level-up above level 1 marks the event, and
        /// later level-ups of the same event fail IsMarked. Example: with TotalAmount 2, event A
        /// reaching level 2 and then 3 adds 1, and event B reaching level 2 adds the second and
        /// completes.
        /// </summary>
        protected override void OnLevelUp(EventComponent ev, int level)
        {
            base.OnLevelUp(ev, level);
            if (!IsCompleted)
            {
                if (level > 1 && !IsMarked(ev))
                {
                    Mark(ev);
                    ++counter;

                    if (CurrentAmount >= TotalAmount)
                    {
                        Complete();
                    }
                }
            }
        }
    }


    [Serializable]
    public abstract class BuildingTypeTaskInfo : BaseBuildingTaskInfo
    {
        public string BuildingTypeID => Data.ParamID;
        public EType BuildingType => BuildingTypeID.ParseEnum<EType>();


        
        /// <summary>
        /// Passes ECheckType.ByType to the base, which chooses how building events are matched.
        /// </summary>
        public BuildingTypeTaskInfo() : base(ECheckType.ByType) {}



        /// <summary>
        /// Reads the static building definitions, not placed buildings.
        /// </summary>
        protected IEnumerable<Building> GetBuildings() => Buildings.Table.Where(b => b.Type == BuildingType);
        protected Building GetAnyBuilding() => Buildings.Table.FirstOrDefault(b => b.Type == BuildingType);
        
        
        
        /// <summary>
        /// Prefers the first placed building of the type and falls back to the base hint when there
        /// is none.
        /// </summary>
        protected override BuildingComponent CalcHint()
            => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Type == BuildingType) ?? base.CalcHint();
        protected override Building CalcAltHint()
            => GetAnyBuilding() ?? base.CalcAltHint();
    }


    [Serializable]
    public class BuildingTypeCountTaskInfo : BuildingTypeTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        /// <summary>
        /// The label key depends on whether ParamID2 narrows the count to one menu type.
        /// </summary>
        public override string Message => GetLabelID(_GetLabel()).LocString(TotalAmount);


        private string _GetLabel()
        {
            if (!string.IsNullOrWhiteSpace(Data.ParamID2))
            {
                return $"task.building_count_type_{BuildingTypeID.ToLower()}_{Data.ParamID2.ToLower()}";
            }
            return $"task.building_count_type_{BuildingTypeID.ToLower()}";
        }
        /// <summary>
        /// Recounts from scratch rather than incrementing, so removals and re-placements are
        /// reflected. Only operational buildings count, and ParamID2, when set, must also match
        /// MenuTypeID. The counter is clamped to TotalAmount before Complete. Example: target 3
        /// with 4 operational matches gives counter 3 and completes. Progress fires only when the
        /// count changed and raiseProgress is true.
        /// </summary>
        private void _Recalculate(bool raiseProgress = true)
        {
            if (!IsCompleted && Owner?.Context.Map != null)
            {
                var wasCounter = counter;
                // Cached in a local so the Count predicate does not re-parse the enum for every
                // building.
                var buildingType = BuildingType; 
                var buildings = Owner.Context.Map.GetBuildings().ToList();

                if (!string.IsNullOrWhiteSpace(Data.ParamID2))
                {
                    counter = buildings.Count(b => b.Data.Type == buildingType && b.Data.MenuTypeID == Data.ParamID2 && b.IsOperational);
                }
                else
                {
                    counter = buildings.Count(b => b.Data.Type == buildingType && b.IsOperational);
                }
                
                if (counter >= TotalAmount)
                {
                    counter = TotalAmount;
                    Complete();
                }
                else if (counter != wasCounter && raiseProgress)
                {
                    Progress();
                }
            }
        }
        /// <summary>
        /// Recounts silently during init, so no Progress notification is raised at load time.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            _Recalculate(false);
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            _Recalculate();
        }
        protected override void OnRefresh()
        {
            base.OnRefresh();
            _Recalculate();
        }
        /// <summary>
        /// Hints at a matching building that is not yet operational. Unlike the parent, there is no
        /// base fallback, so it returns null when every match is operational.
        /// </summary>
        protected override BuildingComponent CalcHint()
        {
            var buildingType = BuildingType; 
            
            if (!string.IsNullOrWhiteSpace(Data.ParamID2))
            {
                return Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Type == buildingType && b.Data.MenuTypeID == Data.ParamID2 && !b.IsOperational);
            }
            return Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Type == buildingType && !b.IsOperational);
        }
        /// <summary>
        /// Only the ParamID2 case needs its own table lookup; otherwise the parent's type lookup is
        /// used.
        /// </summary>
        protected override Building CalcAltHint()
        {
            if (!string.IsNullOrWhiteSpace(Data.ParamID2))
            {
                var buildingType = BuildingType; 
                return Buildings.Table.FirstOrDefault(b => b.Type == buildingType && b.MenuTypeID == Data.ParamID2);
            }
            return base.CalcAltHint();
        }
        /// <summary>
        /// Recounts whenever any operational building is added. The type filter is applied inside
        /// the recount, not here.
        /// </summary>
        protected override void OnAddedToMap(BuildingComponent building)
        {
            base.OnAddedToMap(building);
            if (building.IsOperational)
            {
                _Recalculate();
            }
        }
        protected override void OnStageChanged(BuildingComponent building)
        {
            base.OnStageChanged(building);
            if (building.IsOperational)
            {
                _Recalculate();
            }
        }
    }

    [Serializable]
    public abstract class BuildingTaskInfo : BaseBuildingTaskInfo
    {
        public string BuildingID => Data.ParamID;
        public Building Building => BuildingID.ToBuilding();

        
        public override int CurrentAmount => 0;
        public override int TotalAmount => -1;



        /// <summary>
        /// Passes ECheckType.ById to the base; ParamID holds the building ID.
        /// </summary>
        public BuildingTaskInfo() : base(ECheckType.ById) { }



        /// <summary>
        /// Placed buildings on the map, unfiltered; callers filter by BuildingID.
        /// </summary>
        protected IEnumerable<BuildingComponent> GetBuildings() => Owner.Context.Map.GetBuildings();
        
        
        
        /// <summary>
        /// Prefers the placed building with this ID, otherwise the base hint.
        /// </summary>
        protected override BuildingComponent CalcHint() => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == BuildingID) ?? base.CalcHint();
        protected override Building CalcAltHint() => Building ?? base.CalcAltHint();
    }

    [Serializable]
    public class BuildingUnveilTaskInfo : BuildingTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.todo_unveil_building").LocString(Building?.Name);



        /// <summary>
        /// Adds one per event rather than recounting. A stage change counts only when the building
        /// reaches its first operational stage.
        /// </summary>
        private void _Increment()
        {
            if (!IsCompleted)
            {
                if (++counter >= TotalAmount)
                {
                    Complete();
                }
                else
                {
                    Progress();
                }
            }
        }

        /// <summary>
        /// This override checks only IsOperational before adding one.
        /// </summary>
        protected override void OnAddedToMap(BuildingComponent building)
        {
            base.OnAddedToMap(building);
            if (building.IsOperational)
            {
                _Increment();
            }
        }
        protected override void OnStageChanged(BuildingComponent building)
        {
            base.OnStageChanged(building);
            // Counts a stage change only when the new stage is the first operational stage, so
            // later upgrades do not count again. First throws if StageTable has no operational
            // stage.
            if (building.IsOperational && building.Data.StageTable.First(s => s.Operational).Index == building.StageIndex)
            {
                _Increment();
            }
        }
        /// <summary>
        /// Hints at an instance that is not yet operational; returns null with no fallback when
        /// there is none.
        /// </summary>
        protected override BuildingComponent CalcHint() => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == BuildingID && !b.IsOperational);
    }

    [Serializable]
    public class BuildingCountTaskInfo : BuildingTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.todo_building_count").LocString(Building?.Name, TotalAmount);



        /// <summary>
        /// Same recount-and-clamp scheme as the type-count task, matched by building ID instead of
        /// type.
        /// </summary>
        private void _Recalculate(bool raiseProgress = true)
        {
            if (!IsCompleted && Owner?.Context.Map != null)
            {
                var wasCounter = counter;
                
                counter = Owner.Context.Map.GetBuildings().Count(b => b.Data.Id == BuildingID && b.IsOperational);
                
                if (counter >= TotalAmount)
                {
                    counter = TotalAmount;
                    Complete();
                }
                else if (counter != wasCounter && raiseProgress)
                {
                    Progress();
                }
            }
        }
        protected override void OnInit()
        {
            base.OnInit();
            _Recalculate(false);
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            _Recalculate();
        }
        protected override void OnRefresh()
        {
            base.OnRefresh();
            _Recalculate();
        }
        protected override BuildingComponent CalcHint() => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == BuildingID && !b.IsOperational);
        protected override void OnAddedToMap(BuildingComponent building)
        {
            base.OnAddedToMap(building);
            if (building.IsOperational)
            {
                _Recalculate();
            }
        }
        protected override void OnStageChanged(BuildingComponent building)
        {
            base.OnStageChanged(building);
            if (building.IsOperational)
            {
                _Recalculate();
            }
        }
    }

    [Serializable]
    public class BuildingMoveTaskInfo : BuildingTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.todo_building_move").LocString(Building?.Name, TotalAmount);



        /// <summary>
        /// Every move reported by the base adds one, including repeated moves of the same building.
        /// </summary>
        protected override void OnMoved(BuildingComponent building)
        {
            base.OnMoved(building);
            if (!IsCompleted)
            {
                if (++counter >= TotalAmount)
                {
                    Complete();
                }
                else
                {
                    Progress();
                }
            }
        }
    }

    [Serializable]
    public class BuildingUpgradeTaskInfo : BuildingTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.building_upgrade").LocString(Building?.Name, TotalAmount);



        /// <summary>
        /// Counts operational stages up to the current one, minus one, because reaching the first
        /// operational stage is not an upgrade. Example: operational stages at indices 1, 2 and 3
        /// with StageIndex 3 give 3 − 1 = 2. A building before its first operational stage gives 0,
        /// not −1.
        /// </summary>
        private int _CountNumUpgrades(BuildingComponent building)
        {
            var stageIndex = building.StageIndex;
            var numUpgrades = building.Data.StageTable.Count(s => s.Operational && s.Index <= stageIndex);
            return Math.Max(0, numUpgrades - 1);
        }
        private int _CountNumUpgrades()
        {
            var buildings = GetBuildings().Where(b => b.Data.Id == BuildingID);
            // Sums upgrades across the buildings on the map that match BuildingID.
            return buildings.Sum(b => _CountNumUpgrades(b));
        }
        /// <summary>
        /// The counter only rises. A lower total, for example after a matching building leaves the
        /// map, leaves it unchanged. Reaching the target clamps the counter and completes.
        /// </summary>
        private void _RefreshCounter()
        {
            if (!IsCompleted)
            {
                var numUpgrades = _CountNumUpgrades();
                if (numUpgrades >= TotalAmount)
                {
                    counter = TotalAmount;
                    Complete();
                }
                else if (numUpgrades > counter)
                {
                    counter = numUpgrades;
                    Progress();
                }
            }
        }
        
        /// <summary>
        /// Recomputes the full sum rather than adding one, so a multi-stage jump counts every stage
        /// passed.
        /// </summary>
        protected override void OnStageChanged(BuildingComponent building)
        {
            base.OnStageChanged(building);
            if (!IsCompleted && building.IsOperational)
            {
                _RefreshCounter();
            }
        }
        /// <summary>
        /// Catches upgrades made before activation.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            _RefreshCounter();
        }
    }

    [Serializable]
    public class ObstructionClearTaskInfo : BuildingTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.todo_obstruction_clear").LocString(TotalAmount);



        protected override void OnRemovedFromMap(BuildingComponent building)
        {
            base.OnRemovedFromMap(building);
            // Counts only obstructions whose IsBeingRemoved is set; other removals from the map
            // are ignored. The check reads the completed field, not IsCompleted.
            if (!completed && building is ObstructionComponent obs && obs.IsBeingRemoved)
            {
                if (++counter >= TotalAmount)
                {
                    Complete();
                }
                else
                {
                    Progress();
                }
            }
        }
        protected override BuildingComponent CalcHint()
        {
            // The hint is the first obstruction on the map.
            return Owner.Context.Map.GetBuildings().FirstOrDefault(b => b is ObstructionComponent);
        }
    }
}
