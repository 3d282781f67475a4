/*
 * Waits for a SemaphoreSlim slot, then returns a holder whose Dispose releases that slot, so a
 * using block frees it when the block ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	public class SemaphoreHolder : IDisposable
	{
		private SemaphoreSlim semaphore;

		private SemaphoreHolder(SemaphoreSlim semaphore)
		{
			this.semaphore = semaphore;
		}

		public static async Task<SemaphoreHolder> Create(SemaphoreSlim semaphore, CancellationToken ct)
		{
			await semaphore.WaitAsync(ct);
			return new SemaphoreHolder(semaphore);
		}

		public void Dispose()
		{
			semaphore?.Release();
		}
	}
}
