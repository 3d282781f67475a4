/*
 * Exposes the local player's dirt track task board to the interface layer. The player's
 * DirtTrackComponent, InventoryComponent and PlayerProfileComponent are looked up from the world
 * by the authenticated FedId on every access and are not cached. Task actions go straight to the
 * component, while reads return snapshots such as TaskBoardVO or compute times against ServerTime.
 * The component's TaskBoardChanged event is relayed through this bridge's own event, so Destroy
 * must run to detach the handler added in the constructor.
 */
namespace UserInterface.Bridges
{
    using System;
    using Game.Components.PlayerProfile;
    using Game.Components.Social;
    using UserInterface.Bridges.Market;
    using UserInterface.Managers;
    using EngineOnline.Engine;
    using Game.Utils;

    class DirtTrackBridge : Bridge
    {
        public DirtTrackBridge(RootManager root) : base(root)
        {
            // While this handler is attached, the component keeps a reference to the bridge;
            // Destroy is what removes it.
            DirtTrackComponent.TaskBoardChanged += OnTaskBoardChangedEvent;
        }
        public override void Destroy()
        {
            DirtTrackComponent.TaskBoardChanged -= OnTaskBoardChangedEvent;
            base.Destroy();
        }
        public void OnTaskBoardChangedEvent(object sender, TaskBoardChangedEventArgs args)
        {
            // Passes the component's sender and args through unchanged, so UI listeners get the
            // same payload; with no subscribers nothing happens.
            TaskBoardChanged?.Invoke(sender, args);
        }

        PlayerProfileComponent LocalPlayerProfileComponent => Stage.World.GetProfileComponent<PlayerProfileComponent>(Stage.World.GetAuthentication_Atlas().FedId);
        InventoryComponent LocalInventoryComponent => Stage.World.GetProfileComponent<InventoryComponent>(Stage.World.GetAuthentication_Atlas().FedId);
        DirtTrackComponent DirtTrackComponent => Stage.World.GetProfileComponent<DirtTrackComponent>(Stage.World.GetAuthentication_Atlas().FedId);
        public event TaskBoardChangedDelegate TaskBoardChanged;

        // public methods and properties
        public TaskBoardVO GetTaskBoard()
        {
            // The player's PrimaryLevelToken count is the level that each TaskVO compares against
            // a task's UnlockLevel.
            var taskBoard = new TaskBoardVO(DirtTrackComponent, LocalInventoryComponent.GetToken(Game.Data.Token.PrimaryLevelToken), (string)this.Stage.World.GetAuthentication_Atlas().FedId);

            return taskBoard;
        }

        public void StartTask(int slotIndex, string taskId)
        {
            DirtTrackComponent.StartTask(slotIndex, taskId);
        }
        public void DeleteTask(int slotIndex, string taskId)
        {
            DirtTrackComponent.DeleteTask(slotIndex, taskId);
        }
        public void DeleteMyActiveTask()
        {
            DirtTrackComponent.DeleteMyActiveTask();
        }
        public void FinishMyActiveTask(string taskId)
        {
            DirtTrackComponent.FinishTask(taskId);
        }
        public void SkipWaitTask(int slotIndex, string taskId)
        {
            DirtTrackComponent.SkipWaitTask(slotIndex, taskId);
        }

        public int GetSkipWaitTaskCost()
        {
            return DirtTrackComponent.TASK_DELAY_SKIP_COST;
        }

        public bool IsEventOver()
        {
            // The comparison is strict, so at the exact end instant the event still counts as
            // running.
            return DirtTrackComponent.EVENT_END < ServerTime.Now;
        }

        public TimeSpan GetTimeUntilEventEnd()
        {
            // Goes negative once the event has ended.
            return DirtTrackComponent.EVENT_END - ServerTime.Now;
        }

        public TimeSpan GetTimeUntilEventStarts()
        {
            if (IsEventOver())
            {
                // PAUSE_INTERVAL is in seconds and the end delta is negative here: a 3600 s pause
                // with the event ended 600 s ago gives 3000 s.
                return new TimeSpan(0, 0, DirtTrackComponent.PAUSE_INTERVAL) + GetTimeUntilEventEnd();
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        public int TotalTasks => DirtTrackComponent.PlayerTaskCount;
        public int AvailableTasks => DirtTrackComponent.PlayerAvailableTasks;

        public string GetLeaderboardId()
        {
            // The name is keyed by the current week, so the id changes whenever CURRENT_WEEK_ID
            // does.
            return DirtTrackComponent.GetLeaderboardName(DirtTrackComponent.CURRENT_WEEK_ID);
        }
    }
}
