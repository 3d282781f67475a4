/*
 * Async waiting helpers: one polls a condition, the other awaits a TaskCompletionSource that a
 * token can cancel.
 */
using System;
using System.Threading.Tasks;

namespace Game.Utils
{    
    public static class MiscUtils
    {
        public static async Task WaitFor(Func<bool> predicate, int intervalMs = 1, System.Threading.CancellationToken ct = default)
        {
            // A null predicate ends at once; cancelling ct makes Task.Delay throw instead of
            // returning.
            while (predicate != null && !predicate())
            {
                await Task.Delay(intervalMs, ct);
            }
        }

        public static async Task<TResult> WaitFor<TResult>(this System.Threading.Tasks.TaskCompletionSource<TResult> tcs, System.Threading.CancellationToken ct)
        {
            using (ct.Register(() => tcs.TrySetCanceled()))
            {
                return await tcs.Task;
            }
        }        
    }
}
