using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	public static class MoreThread
	{
		//Explicitly use System.Threading.Thread.Start, so that we may have more control on thread priority.
		//Highly useful for game destruction, where the thread needs to come after everything is terminated
		public static void Start(Action work)
		{
			Thread newThread = new Thread( 
				()=> {
				work();
			});
			newThread.Start();
		}
	}
	
	/// <summary>
	/// Fixed set of dedicated threads pulling queued tasks in order; Dispose stops workers after
	/// their current task.
	/// </summary>
	public class ThreadPool : IDisposable
	{
		private BlockingCollection<Task> workQueue = new BlockingCollection<Task>(new ConcurrentQueue<Task>());
		private CancellationTokenSource cancellation = new CancellationTokenSource();
		
		public ThreadPool() { }
		
		public ThreadPool(int count, Action initialization, Action termination)
		{
			Start(count, initialization, termination);
		}
		
		public ThreadPool(int count, Action initialization = null)
		: this(count, initialization, null)
		{	}
		
		public void Dispose()
		{
			// Queued tasks not yet taken are never run or cancelled, so their awaiters stay
			// pending.
			cancellation.Cancel();
		}
		
		public void Start(int count, Action initialization = null, Action termination = null)
		{
			for (int i = 0; i < count; ++i)
				MoreThread.Start( () => { 
					                 initialization?.Invoke(); 
					                 Worker(); 
					                 termination?.Invoke(); 
				                  });
		}
		
		public Task Run(Action function, CancellationToken ct = default(CancellationToken))
		{
			// The action is wrapped in a Func returning true to reuse the generic path.
			return Run((Func<bool>)(() => { function(); return true; }), ct);
		}
		
		public Task<TResult> Run<TResult>(Func<TResult> function, CancellationToken ct = default(CancellationToken))
		{
			// The task is created cold and only started by a worker; a token cancelled before
			// pickup makes the worker skip it.
			Task<TResult> task = new Task<TResult>(function, ct);
			workQueue.Add(task);
			return task;
		}

		private void Worker()
		{
			while (!cancellation.IsCancellationRequested)
			{
				try {
					Task task = workQueue.Take(cancellation.Token);
					if (!task.IsCanceled) task.RunSynchronously();
				}
				catch (OperationCanceledException) //CancellationTokenSource has been cancelled
				{ }
				catch (InvalidOperationException) //Task was cancelled by its own token before it could start
				{ }
			}
		}
	}
}
