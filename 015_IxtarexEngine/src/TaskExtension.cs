/*
 * Extensions that block on a Task while still processing work the task may depend on. WaitAndWork
 * pumps the current GameSynchronizationContexts and native tasks, as chosen by option flags, until
 * the task completes. WaitLoading hands the task to GameSynchronizationContext.Join, with a
 * native-task callback when the application can consume such tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public static class TaskExtension
    {
        public static void WaitAndWork(this Task task, WaitAndWorkOptions options = WaitAndWorkOptions.Default)
		{
            // An already completed task returns before anything is subscribed.
            if (task.IsCompleted) return;

            try
			{
                IEnumerable<GameSynchronizationContext> contexts = (options & WaitAndWorkOptions.ExecuteContexts) != 0 ? GameSynchronizationContext.Currents : Enumerable.Empty<GameSynchronizationContext>();

                bool doNative =
                    (options & WaitAndWorkOptions.ExecuteNativeTasks) != 0 &&
                    GameApplication.Instance.CanConsumeNativeTasks();

                // With nothing to pump, a plain Wait is used.
                if (!contexts.Any() && !doNative)
                {
                    task.Wait();
                    return;
                }

                var signal = new ManuelParentSlim();
                Action setSignal = () => signal.Set();

                if (doNative)
                    GameApplication.Instance.NativeTaskAdded += setSignal;

                // Any new work item or native task sets the signal and wakes WaitAny below.
                contexts.ForEach(x => x.WorkItemAdded += setSignal);

                try
                {
                    // WaitAny wakes on new work or on the task's completion handle, whichever
                    // comes first.
                    var handles = new WaitHandle[] { signal.WaitHandle, ((IAsyncResult)task).AsyncWaitHandle };
                    do
                    {
                        // Reset before draining, so work added during the drain sets the signal
                        // again and is not missed.
                        signal.Reset();

                        foreach (var context in contexts)
                        {
                            context.ExecuteItems();
                            // Completion is checked after each context so the wait returns as soon
                            // as the task finishes.
                            if (task.IsCompleted) return;
                        }

                        if (doNative)
                        {
                            bool result = true;
                            while (result)
                            {
                                result = GameApplication.Instance.ConsumeNativeTasks();
                                if (task.IsCompleted) return;
                            }
                        }

                        WaitHandle.WaitAny(handles);
                    }
                    while (!task.IsCompleted);
                }
                finally
                {
                    if (doNative)
                        GameApplication.Instance.NativeTaskAdded -= setSignal;

                    // Handlers are removed here, including on the early returns inside the loop.
                    contexts.ForEach(x => x.WorkItemAdded -= setSignal);
                    signal.Dispose();
                }
            }
            finally
			{				
			}
        }

        public static void WaitLoading(this Task task)
        {
            try
            {
                // When native tasks can be consumed, Join gets a callback that consumes them with
                // a 0.033 argument; otherwise it gets no callback.
                if (GameApplication.Instance.CanConsumeNativeTasks())
                {
                    GameSynchronizationContext.Join(task, () => {
                        GameApplication.Instance.ConsumeNativeTasks(0.033);
                    });
                }
                else
                {
                    GameSynchronizationContext.Join(task, null);
                }
            }
            finally
            {
            }
        }
    }
}
