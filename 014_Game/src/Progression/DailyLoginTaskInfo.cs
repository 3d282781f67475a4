/*
 * Login-count task whose progress is counter measured against ParamAmount; the class never
 * increments it itself, so progress changes only through the Counter setter.
 */
using System;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Progression
{
    /// <summary>
    /// Counts number of logins by player.
    /// </summary>
    [Serializable]
    public class DailyLoginTaskInfo : TaskInfo, IDailyTask
    { 
        private int counter = 0;

        [SerializeIgnore]
        public int Counter { get => counter; set => counter = value; }
        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.todo_login").LocString(TotalAmount);
        
    }
}
