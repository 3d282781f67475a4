using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	/// <summary>
	/// Runs at most the given number of runs at a time; further calls wait their turn (or until
	/// their token is cancelled) and then run.
	/// </summary>
	public class NonConcurrentTask
	{
		private readonly SemaphoreSlim slots;

		public NonConcurrentTask(int maxConcurrent)
		{
			slots = new SemaphoreSlim(maxConcurrent, maxConcurrent);
		}

		public bool IsRunning => slots.CurrentCount == 0;

		public async Task RunTask(Func<Task> run, CancellationToken ct = default(CancellationToken))
		{
			await slots.WaitAsync(ct);
			try
			{
				await run();
			}
			finally
			{
				slots.Release();
			}
		}
	}

	public class NonConcurrentTask<T>
	{
		private readonly SemaphoreSlim slots;

		public NonConcurrentTask(int maxConcurrent)
		{
			slots = new SemaphoreSlim(maxConcurrent, maxConcurrent);
		}

		public bool IsRunning => slots.CurrentCount == 0;

		public async Task<T> RunTask(Func<Task<T>> run, CancellationToken ct = default(CancellationToken))
		{
			await slots.WaitAsync(ct);
			try
			{
				return await run();
			}
			finally
			{
				slots.Release();
			}
		}
	}
}
