/*
 * Runs queued callbacks only when its owner pumps them. GameSynchronizationContext queues every
 * posted or sent callback and runs them only when ExecuteItems is called, on whatever thread calls
 * it. Each instance is listed in a static table keyed by managed thread id, so Currents and Join
 * can find the contexts tied to the calling thread. ExecuteItems moves the entry when it is pumped
 * from a new thread. ContextScope makes the context current and restores the previous one from a
 * per-thread stack. Send runs inline on the executing thread; from any other thread it enqueues
 * and blocks until the item runs or Reset discards it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class GameSynchronizationContext : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// Saves the previous current context when created and restores it on Dispose. Because the
        /// stack is per thread, it must be disposed on the thread that created it, in reverse order
        /// of nesting.
        /// </summary>
        public struct ContextScope : IDisposable
        {
            private GameSynchronizationContext Context;
            public ContextScope(GameSynchronizationContext context)
            {
                Context = context;
                Context.Enter();
            }
            public void Dispose()
            {
                Context.Leave();
            }
        }

        /// <summary>
        /// Pairs a callback with its state. The event is null for Post and set for Send.
        /// </summary>
        private sealed class WorkItem
        {
            internal readonly SendOrPostCallback callback;
            internal readonly object state;
            /// <summary>
            /// Set after the callback runs so a blocked Send caller wakes up. It is set even if the
            /// callback throws.
            /// </summary>
            internal readonly ManuelParentSlim reset;

            public WorkItem(SendOrPostCallback callback, object state, ManuelParentSlim reset)
            {
                if (callback == null)
                    throw new ArgumentNullException("callback");

                this.callback = callback;
                this.state = state;
                this.reset = reset;
            }

            public void Execute()
            {
                try
                {
                    callback(state);
                }
                finally
                {
                    reset?.Set();
                }
            }
        }

        /// <summary>
        /// Raised on the enqueuing thread after each Post or cross-thread Send, so a host can
        /// schedule a call to ExecuteItems.
        /// </summary>
        public event Action WorkItemAdded;

        /// <summary>
        /// Concurrent, so any thread can enqueue while the executing thread dequeues.
        /// </summary>
        private readonly ConcurrentQueue<WorkItem> workItems = new ConcurrentQueue<WorkItem>();

        internal bool HasWorkItems
        {
            get
            {
                return !workItems.IsEmpty;
            }
        }

        public ContextScope Scope()
        {
            return new ContextScope(this);
        }

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Thread id of the constructor at first; ExecuteItems replaces it with the id of whichever
        /// thread last pumped.
        /// </summary>
        private int executionThread;

        public bool IsOnExecutingThread
        {
            get
            {
                return executionThread == Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Per-thread stack of the contexts replaced by Enter; Leave pops them back.
        /// </summary>
        private static ThreadLocal<Stack<SynchronizationContext>> capturedContexts = new ThreadLocal<Stack<SynchronizationContext>>(() => new Stack<SynchronizationContext>());
        /// <summary>
        /// Protected by locking on the dictionary itself. Lists stay in it after they become empty.
        /// </summary>
        private static Dictionary<int, List<GameSynchronizationContext>> allContexts = new Dictionary<int, List<GameSynchronizationContext>>();

        public static IEnumerable<GameSynchronizationContext> Currents
        {
            get
            {
                lock (allContexts)
                {
                    if (allContexts.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var contexts))
                    {
                        // Returns a copy so callers can enumerate it outside the lock while other
                        // threads register or unregister.
                        return contexts.ToList();
                    }
                    return Enumerable.Empty<GameSynchronizationContext>();
                }
            }
        }

        public GameSynchronizationContext()
        {
            executionThread = Thread.CurrentThread.ManagedThreadId;
            RegisterTo(executionThread);
        }

        public void Dispose()
        {
            // Only removes the instance from the table; queued items stay and are neither run nor
            // released.
            UnregisterFrom(executionThread);
        }

        private void RegisterTo(int thread)
        {
            lock (allContexts)
            {
                if (allContexts.TryGetValue(thread, out var contexts))
                {
                    contexts.Add(this);
                }
                else
                {
                    allContexts[thread] = new List<GameSynchronizationContext>() { this };
                }
            }
        }

        private void UnregisterFrom(int thread)
        {
            lock (allContexts)
            {
                if (allContexts.TryGetValue(thread, out var contexts))
                {
                    contexts.Remove(this);
                }
            }
        }

        private void Enter()
        {
            // The old current is pushed before it is replaced, so Leave can restore exactly the
            // context that was active.
            capturedContexts.Value.Push(Current);
            SetSynchronizationContext(this);
        }

        private void Leave()
        {
            SetSynchronizationContext(capturedContexts.Value.Pop());
        }

        private void ExecuteNextWorkItem()
        {
            if (workItems.TryDequeue(out var entry))
            {
                entry.Execute();
            }
        }

        public void Reset()
        {
            // Discards pending items without running them; a Send caller waiting on a discarded
            // item is released without its callback running.
            while (HasWorkItems == true)
            {
                if (workItems.TryDequeue(out var entry))
                    entry.reset?.Set();
            }
        }

        public void ExecuteItems()
        {
            try
            {
                if (!Enabled)
                    return;

                var currentThreadId = Thread.CurrentThread.ManagedThreadId;

                // When pumped from a new thread, the context moves its table entry so Currents on
                // that thread finds it and IsOnExecutingThread becomes true there.
                if (executionThread != currentThreadId)
                {
                    UnregisterFrom(executionThread);
                    executionThread = currentThreadId;
                    RegisterTo(executionThread);
                }

                // Callbacks run with this context as current, so continuations they start are
                // posted back to this queue.
                using (Scope())
                {
                    // Keeps going until the queue is empty, including items added by callbacks
                    // during the loop.
                    while (HasWorkItems == true)
                    {
                        ExecuteNextWorkItem();
                    }
                }
            }
            catch (Exception)
            {
                // A throwing callback ends the loop with the remaining items still queued. The
                // scope has already restored the previous context by then.
                throw;
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            // Returns the same instance, so every captured copy shares one queue.
            return this;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            workItems.Enqueue(new WorkItem(callback, state, null));
            WorkItemAdded?.Invoke();
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            using (Scope())
            {
                // On the executing thread the callback runs at once; queueing it and waiting would
                // block forever, because this thread is the one that would pump.
                if (IsOnExecutingThread)
                {
                    callback(state);
                }
                else
                {
                    using (var reset = new ManuelParentSlim())
                    {
                        workItems.Enqueue(new WorkItem(callback, state, reset));
                        WorkItemAdded?.Invoke();
                        // Released either by WorkItem.Execute's finally after the callback or by
                        // Reset. It blocks until the executing thread pumps.
                        reset.Wait();
                    }
                }
            }
        }

        public static void Join(Task task, Action idle = null)
        {
            // The contexts are looked up once, before waiting; contexts registered to this thread
            // later are not pumped.
            var contexts = Currents;

            if (contexts.Any() || idle != null)
            {
                // While the task is incomplete, MoreAsync.BusyWait is given a step that pumps each
                // context and then calls idle.
                MoreAsync.BusyWait(task, () =>
                {
                    foreach (var ctx in contexts)
                    {
                        ctx.ExecuteItems();
                    }
                    idle?.Invoke();
                });
            }
            else
            {
                // With no contexts to pump and no idle action, this is a plain blocking wait.
                task.Wait();
            }
        }
    }
}
