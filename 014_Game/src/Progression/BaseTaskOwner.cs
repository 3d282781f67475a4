/*
 * Holds an ordered list of tasks, supplied by the subclass, and looks up a task's predecessor in
 * it. It can also print each task's state to the console.
 */
using System;
using System.Collections.Generic;

namespace Game.Progression
{
	public abstract class BaseTaskOwner
	{
		protected BaseTaskOwner() { }

		//------------------------------------------

		protected abstract IList<TaskInfo>	GetTasks();

		//------------------------------------------

		public ITask GetPrevious(ITask task)
		{
			IList<TaskInfo> tasks = GetTasks();
			// Starts at 1 because the first task has no predecessor. A task that is first, or not
			// found by reference, gives null.
			for (int i = 1, cnt = tasks.Count; i < cnt; i++)
			{
				if (tasks[i] == task)
				{
					return tasks[i - 1];
				}
			}

			return null;
		}

		//------------------------------------------

		public void DEBUG_PrintConsole()
		{
			var tasks = GetTasks();
			for (int i = 0, cnt = tasks.Count; i < cnt; i++)
			{
				TaskInfo taskInfo	= tasks[i];
				// Claimed is checked before completed, so a task that is both prints as claimed.
				string state		= taskInfo.claimed ? "claimed" : taskInfo.completed ? "completed" : "progressing";
				Console.WriteLine($"\t\t<Task #{i}> : {taskInfo.GetType().Name}({taskInfo.type}) - {state}");
				taskInfo.DEBUG_PrintConsole();
			}
		}
	}
}
