/*
 * Runs one async function at a time. A guard flag is set while one runs, and TryRun calls refuse
 * to start while it is set. RunOrQueue calls wait in a locked queue, and each finished run starts
 * the next queued entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.Utils
{
	public class RunSafeGuard
	{
		bool _guard;
		Queue<TaskInfo> _queue = new Queue<TaskInfo>();

		async void _RunAsync(TaskInfo info)
		{
			_guard = true;
			bool callCallback = false;
			try
			{
				Task t = info.f();
				if (t != null)
				{
					// Starts a not-yet-started task so that a cold Task returned by f still runs.
					if (t.Status == TaskStatus.Created)
					{
						t.Start();
					}

					await t;
					callCallback = true;
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception e)
			{
				info.tcs.TrySetException(e);
				// The waiting completion task faults with the exception before it is rethrown out
				// of this async void method.
				throw;
			}
			finally
			{
				_guard = false;
				// The callback runs only when f returned a task that finished without exception or
				// cancellation. The completion task is set true on every other path, which does
				// nothing if it already faulted.
				if (callCallback) info.c?.Invoke();
				info.tcs.TrySetResult(true);
				_CheckQueue();
			}
		}

		void _AddToQueue(TaskInfo info)
		{
			lock(_queue)
			{
				_queue.Enqueue(info);
			}
		}

		void _CheckQueue()
		{
			if (!_guard)
			{
				lock(_queue)
				{
					if (_queue.Count > 0)
					{
						_RunAsync(_queue.Dequeue());
					}
				}
			}
		}

		public bool TryRun(Func<Task> f, Action c=null)
		{
			if(!_guard && f != null)
			{
				_RunAsync(new TaskInfo() { f = f, c = c });
				return true;
			}
			return false;
		}

		public Task<bool> TryRunAsync(Func<Task> f)
		{
			if (!_guard && f != null)
			{
				var info = new TaskInfo() { f = f };
				_RunAsync(info);
				return info.tcs.Task;
			}
			return Task.FromResult(false);
		}

		public void RunOrQueue(Func<Task> f, Action c=null)
		{
			if (f != null)
			{
				_AddToQueue(new TaskInfo() { f = f, c = c});
				_CheckQueue();
			}
		}

		public Task RunOrQueueAsync(Func<Task> f)
		{
			if (f != null)
			{
				var info = new TaskInfo() { f = f };
				_AddToQueue(info);
				_CheckQueue();
				return info.tcs.Task;
			}
			return Task.CompletedTask;
		}

		public void ClearAll ()
		{
			lock (_queue)
			{
				_queue.Clear();
			}
		}

		class TaskInfo
		{
			public Func<Task> f;
			public Action c;
			public TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		}
	}
}
