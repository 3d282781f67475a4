/*
 * Turns dirt track component data into view objects for the interface. TaskVO wraps one task and
 * works out its timing and lock state on each read. TaskBoardVO builds a snapshot of the board
 * slots, the active tasks by player key, the local player's active task and that player's task
 * log. The collections are filled once in the constructor, but each TaskVO still reads live task
 * fields and ServerTime.
 */
using System;
using System.Collections.Generic;

namespace UserInterface.Bridges.Market
{
    using Game.Components.PlayerProfile;
    using Game.Components.Social;
    using Game.Data;
    using Game.Utils;



    public class TaskVO : VariableObject
    {
        private DirtTrackBaseTask _task;
        int MyLevel;

        public string TaskId => _task.UniqueID;
        public int Quantity => _task.GoalQuantity;
        public int CurrentQuantity => _task.CurrentQuantity;
        public int Points => _task.Points;
        public int UnlockLevel => _task.UnlockLevel;
        public string Image => _task.ImagePath;
        public string Title => _task.Name;
        public string Description => _task.Desc;
        /// <summary>
        /// Negative once AvailableTime has passed; TimeLeft below likewise goes negative after
        /// EndTime.
        /// </summary>
        public TimeSpan TimeUntilAvailable => _task.AvailableTime - ServerTime.Now;
        public TimeSpan TimeLeft => _task.EndTime - ServerTime.Now;
        public bool IsAvailable => _task.IsAvailable;
        public bool IsStarted => _task.IsStarted;
        public bool IsCompleted => _task.IsSuccess;
        /// <summary>
        /// True only after EndTime has passed, that is, when TimeLeft is below zero.
        /// </summary>
        public bool IsExpired => TimeLeft.CompareTo(TimeSpan.Zero) < 0;
        /// <summary>
        /// For example, UnlockLevel 10 is locked for level 9 but not for level 10.
        /// </summary>
        public bool IsLocked => UnlockLevel > MyLevel;
        /// <summary>
        /// The task's Duration is read as seconds.
        /// </summary>
        public TimeSpan Duration => new TimeSpan(0,0,_task.Duration);
        public string Name => _task.Name;

        public string PlayerName;
        public string Avatar;
        public int Level;
        public bool IsMyActiveTask = false;
        public TaskVO(DirtTrackBaseTask task, int playerLevel)
        {
            this._task = task;
            this.MyLevel = playerLevel;
        }
        public TaskVO(DirtTrackBaseTask task, string name, string avatar, int level, bool myActiveTask)
        {
            this._task = task;
            this.PlayerName = name;
            this.Avatar = avatar;
            this.Level = level;
            // Level also becomes MyLevel, so IsLocked compares against the level passed here.
            this.MyLevel = level;
            this.IsMyActiveTask = myActiveTask;
        }
    }

    class TaskBoardVO : VariableObject
    {
        public int SlotCount;
        public Dictionary<int, TaskVO> Tasks = new Dictionary<int, TaskVO>();
        public Dictionary<string, TaskVO> ActiveTasks = new Dictionary<string, TaskVO>();

        public TaskVO MyActiveTask = null;
        public List<TaskVO> TaskLog = new List<TaskVO>();

        public TaskBoardVO(DirtTrackComponent dirtTrack, int localLevel, string myFedId)
        {
            // With a null component the board stays empty: SlotCount is 0, there are no tasks and
            // no log, and MyActiveTask is null.
            if (dirtTrack != null)
            {
                SlotCount = dirtTrack.TaskCount;

                foreach (var kv in dirtTrack.TaskBoard)
                {
                    // Keys are the slot indices from the component's board, the same indices that
                    // StartTask and DeleteTask take.
                    this.Tasks[kv.Key] = new TaskVO(kv.Value, localLevel);
                }

                foreach (var kv in dirtTrack.ActiveTasks)
                {
                    // Every active task gets the local level, and only the entry whose key equals
                    // myFedId is marked as the player's own.
                    this.ActiveTasks[kv.Key] = new TaskVO(kv.Value, "name", "", localLevel, myFedId == kv.Key);
                    if (myFedId == kv.Key)
                    {
                        this.MyActiveTask = this.ActiveTasks[kv.Key];
                    }
                }

                // A player with no log entry gets an empty TaskLog.
                if (dirtTrack.TaskLog.ContainsKey(myFedId))
                {
                    foreach (var task in dirtTrack.TaskLog[myFedId])
                    {
                        this.TaskLog.Add(new TaskVO(task, localLevel));
                    }
                }
            }
        }
    }
}
