using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	public static class MoreAsync
	{
		/// <summary>
		/// Lets a task run on without being awaited; its failure is logged instead of going
		/// unobserved. Cancellation is not a failure.
		/// </summary>
		public static void FireAndForgetTask(this Task task, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			if (task == null)
			{
				return;
			}
			task.ContinueWith(t =>
			{
				var e = t.Exception?.GetBaseException();
				if (!(e is OperationCanceledException))
				{
					Log.Error($"Fire and forget task failed: {e?.Message}", exception: e, file: file, member: member, line: line);
				}
			}, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>
		/// Cancels the source, disposes it and clears the reference.
		/// </summary>
		public static void CancelAndDispose(ref CancellationTokenSource source)
		{
			var old = Interlocked.Exchange(ref source, null);
			if (old == null)
			{
				return;
			}
			try
			{
				old.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
			old.Dispose();
		}

		/// <summary>
		/// Puts a fresh source in place and cancels the old one, so work started under the old
		/// token stops while new work gets a live token.
		/// </summary>
		public static void CancelAndRenew(ref CancellationTokenSource source)
		{
			var old = Interlocked.Exchange(ref source, new CancellationTokenSource());
			CancelAndDispose(ref old);
		}

		/// <summary>
		/// As CancelAndRenew, with the old source cancelled after the given delay.
		/// </summary>
		public static void CancelAndRenew(ref CancellationTokenSource source, TimeSpan delay)
		{
			if (delay <= TimeSpan.Zero)
			{
				CancelAndRenew(ref source);
				return;
			}
			var old = Interlocked.Exchange(ref source, new CancellationTokenSource());
			old?.CancelAfter(delay);
		}

		/// <summary>
		/// Blocks the calling thread until the task ends, calling idle in between.
		/// </summary>
		public static void BusyWait(Task task, Action idle)
		{
			while (!task.IsCompleted)
			{
				idle();
			}
		}

		public static Task WithCancellation(this Task task, CancellationToken cancellationToken)
			=> task.WithCancellation(true, cancellationToken);

		public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
			=> task.WithCancellation(true, cancellationToken);

		/// <summary>
		/// Waits for the task or for the token, whichever comes first; on cancellation the wait
		/// throws OperationCanceledException and the task itself runs on. move: whether the
		/// waiter moves back to the caller's context when the wait ends.
		/// </summary>
		public static async Task WithCancellation(this Task task, bool move, CancellationToken cancellationToken)
		{
			if (!task.IsCompleted && cancellationToken.CanBeCanceled)
			{
				var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
				{
					if (await Task.WhenAny(task, cancelled.Task).ConfigureAwait(move) != task)
					{
						ObserveLater(task);
						throw new OperationCanceledException(cancellationToken);
					}
				}
			}
			await task.ConfigureAwait(move);
		}

		public static async Task<T> WithCancellation<T>(this Task<T> task, bool move, CancellationToken cancellationToken)
		{
			await ((Task)task).WithCancellation(move, cancellationToken).ConfigureAwait(move);
			return task.Result;
		}

		private static void ObserveLater(Task task)
		{
			task.ContinueWith(t => { var ignored = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
		}
	}
}
