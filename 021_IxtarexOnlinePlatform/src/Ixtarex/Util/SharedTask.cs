using System;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	/// <summary>
	/// Lets concurrent callers share one run: RunTask hands back the run in flight instead of
	/// starting another. With Retry, a run that succeeded is kept and handed back from then on,
	/// and only a failed or cancelled run is started again; without it, each call after the run
	/// ended starts a new one.
	/// </summary>
	public class SharedTask
	{
		private readonly object sync = new object();
		private Task task;

		public SharedTask(bool Retry = false)
		{
			this.Retry = Retry;
		}

		public bool Retry { get; }

		public bool IsRunning
		{
			get { lock (sync) { return task != null && !task.IsCompleted; } }
		}

		public Task RunTask(Func<Task> run)
		{
			lock (sync)
			{
				if (task == null || (task.IsCompleted && !(Retry && task.Status == TaskStatus.RanToCompletion)))
				{
					task = Start(run);
				}
				return task;
			}
		}

		private static Task Start(Func<Task> run)
		{
			try
			{
				return run() ?? Task.CompletedTask;
			}
			catch (Exception e)
			{
				return Task.FromException(e);
			}
		}
	}

	/// <summary>
	/// SharedTask whose run gives a result; all callers of one run get the same result.
	/// </summary>
	public class SharedTask<T>
	{
		private readonly object sync = new object();
		private Task<T> task;

		public SharedTask(bool Retry = false)
		{
			this.Retry = Retry;
		}

		public bool Retry { get; }

		public bool IsRunning
		{
			get { lock (sync) { return task != null && !task.IsCompleted; } }
		}

		public Task<T> RunTask(Func<Task<T>> run)
		{
			lock (sync)
			{
				if (task == null || (task.IsCompleted && !(Retry && task.Status == TaskStatus.RanToCompletion)))
				{
					task = Start(run);
				}
				return task;
			}
		}

		private static Task<T> Start(Func<Task<T>> run)
		{
			try
			{
				return run() ?? Task.FromResult(default(T));
			}
			catch (Exception e)
			{
				return Task.FromException<T>(e);
			}
		}
	}
}
