/*
 * Lets any thread schedule work on one target thread and await its completion. Each Invoke
 * overload wraps the work in a Handle whose TaskCompletionSource serves as both promise and
 * awaiter; RegisterInvoke runs it at once on the target thread and queues it otherwise. Queued
 * work waits until the target thread calls ExecuteInvokes. Task-returning work resolves its handle
 * in a continuation when the task ends, and failure or cancellation resolves with no value or
 * default(T), so waiters are released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Allows you to manually execute tasks to be executed from another thread and the target of this one.
	/// </summary>
	public class ThreadInvoker
	{
		public ThreadInvoker(Thread targetThread)
		{
			TargetThread = targetThread;
		}

		public Thread TargetThread { get; protected set; }
		public virtual bool InvokeRequired => Thread.CurrentThread != TargetThread;
		public virtual bool CanExecuteInvokes => Thread.CurrentThread == TargetThread;

		public void ExecuteInvokes(CancellationToken ct)
		{
			if (InvokeRequired)
			{
				throw new InvalidOperationException("ExecuteInvokes can only be executed on the target thread.");
			}
			// The lock is held while every action runs, so other threads calling Invoke block
			// until the drain ends; an action throwing anything but OperationCanceledException
			// ends the loop and leaves the rest queued.
			lock (ActionsToInvoke)
			{
				while (ActionsToInvoke.Count > 0)
				{
					// Queued actions run with this ct, not the waitToken given to Invoke; if ct is
					// already cancelled the handle is dropped unrun and unresolved, so only its
					// own wait token releases its waiter.
					ActionsToInvoke.Dequeue().Run(ct);
				}
			}
		}

		public async Task InvokeAndWait(Action action, CancellationToken waitToken)
		{
			// The same waitToken goes to Invoke and to the wait; it becomes the execution token
			// only when the work runs inline on the target thread.
			await Invoke(action, waitToken).WaitForExecution(waitToken);
		}
		public async Task InvokeAndWait(Action<CancellationToken> action, CancellationToken waitToken)
		{
			await Invoke(action, waitToken).WaitForExecution(waitToken);
		}
		public async Task InvokeAndWait(Func<Task> task, CancellationToken waitToken)
		{
			await Invoke(task, waitToken).WaitForExecution(waitToken);
		}
		public async Task InvokeAndWait(Func<CancellationToken, Task> task, CancellationToken waitToken)
		{
			await Invoke(task, waitToken).WaitForExecution(waitToken);
		}

		
		public IAwaiter Invoke(Action action, CancellationToken waitToken)
		{
			// The promise resolves only after action returns; if action throws, Handle.Run
			// resolves it and rethrows.
			return RegisterInvoke((promise, execToken) =>
			{
				action();
				promise.Resolve();
			}, waitToken);
		}
		public IAwaiter Invoke(Action<CancellationToken> action, CancellationToken waitToken)
		{
			return RegisterInvoke((promise, execToken) =>
			{
				action(execToken);
				promise.Resolve();
			}, waitToken);
		}
		public IAwaiter Invoke(Func<Task> task, CancellationToken waitToken)
		{
			return RegisterInvoke((promise, execToken) =>
			{
				// Returns once the task has started; the handle stays pending until HandleTask's
				// continuation resolves it.
				HandleTask(task, promise, execToken);
			}, waitToken);
		}
		public IAwaiter Invoke(Func<CancellationToken, Task> task, CancellationToken waitToken)
		{
			return RegisterInvoke((promise, execToken) =>
			{
				HandleTask(task, promise, execToken);
			}, waitToken);
		}

		/// <summary>
		/// The Invoke overloads don't pass the caller-info arguments, so they record the Invoke
		/// overload inside this class, not the outside caller.
		/// </summary>
		Handle RegisterInvoke(Action<IPromise, CancellationToken> action, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			if (action == null)
			{
				throw new ArgumentNullException("ThreadInvoker > RegisterInvoke : Task cannot be null.");
			}

			var handle = new Handle(action, file, member, line);

			// On the target thread the handle runs inline with the given token, so a target-thread
			// caller never waits on an ExecuteInvokes it would have to make itself.
			if (InvokeRequired)
			{
				lock (ActionsToInvoke)
				{
					ActionsToInvoke.Enqueue(handle);
				}
			}
			else
			{
				handle.Run(ct);
			}

			return handle;
		}

		Queue<IHandle> ActionsToInvoke = new Queue<IHandle>();

		void HandleTask(Func<CancellationToken, Task> task, IPromise promise, CancellationToken token)
		{
			try
			{
				// The continuation resolves however the task ended, so a faulted or cancelled task
				// still releases waiters; it does not inspect the task's exception.
				task(token).ContinueWith(t =>
				{
					promise.Resolve();
				}).FireAndForgetTask();
			}
			catch (Exception)
			{
				// Reached when task throws before returning a Task; resolving releases waiters,
				// and the rethrow still reaches Handle.Run.
				promise.Resolve();
				throw;
			}
		}
		void HandleTask(Func<Task> task, IPromise promise, CancellationToken token)
		{
			try
			{
				task().ContinueWith(t =>
				{
					promise.Resolve();
				}).FireAndForgetTask();
			}
			catch (Exception)
			{
				promise.Resolve();
				throw;
			}
		}

		public async Task<T> InvokeAndWait<T>(Func<CancellationToken, Task<T>> task, CancellationToken waitToken)
		{
			return await Invoke(task, waitToken).WaitForExecution(waitToken);
		}
		public async Task<T> InvokeAndWait<T>(Func<Task<T>> task, CancellationToken waitToken)
		{
			return await Invoke(task, waitToken).WaitForExecution(waitToken);
		}
		public async Task<T> InvokeAndWait<T>(Func<CancellationToken, T> func, CancellationToken waitToken)
		{
			return await Invoke(func, waitToken).WaitForExecution(waitToken);
		}
		public async Task<T> InvokeAndWait<T>(Func<T> func, CancellationToken waitToken)
		{
			return await Invoke(func, waitToken).WaitForExecution(waitToken);
		}
		public async Task<T> InvokeAndWait<T>(Action<IPromise<T>, CancellationToken> action, CancellationToken waitToken)
		{
			return await Invoke(action, waitToken).WaitForExecution(waitToken);
		}
		public async Task<T> InvokeAndWait<T>(Action<IPromise<T>> action, CancellationToken waitToken)
		{
			return await Invoke(action, waitToken).WaitForExecution(waitToken);
		}

		public IAwaiter<T> Invoke<T>(Func<CancellationToken, Task<T>> task, CancellationToken waitToken)
		{
			return RegisterInvoke<T>((promise, execToken) =>
			{
				HandleTask(task, promise, execToken);
			}, waitToken);
		}
		public IAwaiter<T> Invoke<T>(Func<Task<T>> task, CancellationToken waitToken)
		{
			return RegisterInvoke<T>((promise, execToken) =>
			{
				HandleTask(task, promise, execToken);
			}, waitToken);
		}
		public IAwaiter<T> Invoke<T>(Func<CancellationToken, T> func, CancellationToken waitToken)
		{
			return RegisterInvoke<T>((promise, execTask) =>
			{
				T result = func(execTask);
				promise.Resolve(result);
			}, waitToken);
		}
		public IAwaiter<T> Invoke<T>(Func<T> func, CancellationToken waitToken)
		{
			return RegisterInvoke<T>((promise, execTask) =>
			{
				T result = func();
				promise.Resolve(result);
			}, waitToken);
		}
		public IAwaiter<T> Invoke<T>(Action<IPromise<T>, CancellationToken> action, CancellationToken waitToken)
		{
			return RegisterInvoke<T>((promise, execToken) =>
			{
				action(promise, execToken);

				// A promise the action leaves unresolved gets default(T) as soon as the action
				// returns, so a real result must be resolved before returning.
				if (!promise.IsResolved)
				{
					promise.Resolve(default(T));
				}
			}, waitToken);
		}
		public IAwaiter<T> Invoke<T>(Action<IPromise<T>> action, CancellationToken waitToken)
		{
			return RegisterInvoke<T>((promise, execToken) =>
			{
				action(promise);

				if (!promise.IsResolved)
				{
					promise.Resolve(default(T));
				}
			}, waitToken);
		}

		void HandleTask<T>(Func<CancellationToken, Task<T>> taskExecutionFunc, IPromise<T> promise, CancellationToken token)
		{
			try
			{
				taskExecutionFunc(token).ContinueWith(t =>
				{
					// Only a task that ran to completion supplies Result; a faulted or cancelled
					// one gives default(T), avoiding the exception reading Result would raise.
					promise.Resolve(t.Status == TaskStatus.RanToCompletion ? t.Result : default(T));
				}).FireAndForgetTask();
			}
			catch (Exception)
			{
				promise.Resolve(default(T));
				throw;
			}
		}
		void HandleTask<T>(Func<Task<T>> taskExecutionFunc, IPromise<T> promise, CancellationToken token)
		{
			try
			{
				taskExecutionFunc().ContinueWith(t =>
				{
					promise.Resolve(t.Status == TaskStatus.RanToCompletion ? t.Result : default(T));
				}).FireAndForgetTask();
			}
			catch (Exception)
			{
				promise.Resolve(default(T));
				throw;
			}
		}

		Handle<T> RegisterInvoke<T>(Action<IPromise<T>, CancellationToken> action, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			if (action == null)
			{
				throw new ArgumentNullException("ThreadInvoker > RegisterInvoke : Task cannot be null.");
			}

			var handle = new Handle<T>(action, file, member, line);

			if (InvokeRequired)
			{
				lock (ActionsToInvoke)
				{
					ActionsToInvoke.Enqueue(handle);
				}
			}
			else
			{
				handle.Run(ct);
			}

			return handle;
		}

		public interface IPromise
		{
			void Resolve();
			bool IsResolved { get; }
		}

		public interface IPromise<T>
		{
			void Resolve(T result);
			T Result { get; }
			bool IsResolved { get; }
		}

		public interface IAwaiter
		{
			Task WaitForExecution(CancellationToken ct);
			Task WaitForExecution();
		}

		public interface IAwaiter<T>
		{
			Task<T> WaitForExecution(CancellationToken ct);
		}

		private interface IHandle
		{
			void Run(CancellationToken ct);
		}

		/// <summary>
		/// IsResolved is the completion of WaitSource's task, Resolve completes it, and
		/// WaitForExecution awaits it.
		/// </summary>
		protected class Handle : IPromise, IAwaiter, IHandle
		{
			public Handle(Action<IPromise, CancellationToken> action, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			{
				InnerAction = action;
				File = file;
				Member = member;
				Line = line;
			}

			public async Task WaitForExecution(CancellationToken ct)
			{
				if (IsResolved)
					return;

				await WaitSource.Task.WithCancellation(false, ct);
			}
			public async Task WaitForExecution()
			{
				if (IsResolved)
					return;

				await WaitSource.Task;
			}

			public void Run(CancellationToken ct)
			{
				// A resolved handle never runs its action again.
				if (IsResolved)
					return;

				if (!ct.IsCancellationRequested)
				{
					try
					{
						InnerAction(this, ct);
					}
					catch (OperationCanceledException)
					{
						// Cancellation inside the action counts as completion: waiters are
						// released and nothing propagates.
						Resolve();
					}
					catch (Exception)
					{
						// Other exceptions resolve first so waiters aren't stranded, then
						// propagate to the caller of Run, ExecuteInvokes or RegisterInvoke.
						Resolve();
						throw;
					}
				}
			}
			public void Resolve()
			{
				if (!IsResolved)
				{
					// The check plus TrySetResult make later Resolve calls no-ops; the first
					// result wins.
					WaitSource.TrySetResult(true);
				}
			}

			public bool IsResolved => WaitSource.Task.IsCompleted;

			public Action<IPromise, CancellationToken> InnerAction { get; private set; }

			TaskCompletionSource<bool> WaitSource = new TaskCompletionSource<bool>();

			string File;
			string Member;
			int Line;
		}

		protected class Handle<T> : IPromise<T>, IAwaiter<T>, IHandle
		{
			public Handle(Action<IPromise<T>, CancellationToken> action, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			{
				InnerAction = action;
				File = file;
				Member = member;
				Line = line;
			}

			public async Task<T> WaitForExecution(CancellationToken ct)
			{
				if (IsResolved)
					return Result;

				return await WaitSource.Task.WithCancellation(false, ct);
			}
			public async Task<T> WaitForExecution()
			{
				if (IsResolved)
					return Result;

				return await WaitSource.Task;
			}

			public void Run(CancellationToken ct)
			{
				if (IsResolved)
					return;

				if (!ct.IsCancellationRequested)
				{
					try
					{
						InnerAction(this, ct);
					}
					catch (OperationCanceledException)
					{
						Resolve(default(T));
					}
					catch (Exception)
					{
						Resolve(default(T));
						throw;
					}
				}
			}
			public void Resolve(T result)
			{
				if (!IsResolved)
				{
					WaitSource.TrySetResult(result);
				}
			}

			public bool IsResolved => WaitSource.Task.IsCompleted;
			/// <summary>
			/// Reading Result before resolution blocks the calling thread until it is set;
			/// WaitForExecution reads it only once resolved.
			/// </summary>
			public T Result => WaitSource.Task.Result;

			public Action<IPromise<T>, CancellationToken> InnerAction { get; private set; }

			TaskCompletionSource<T> WaitSource = new TaskCompletionSource<T>();

			string File;
			string Member;
			int Line;
		}
	}

	public class MainThreadInvoker : ThreadInvoker
	{
		/// <summary>
		/// Captures GameApplication.Instance's GameApplicationThread at construction, so that
		/// instance must already exist and later changes are not followed.
		/// </summary>
		public MainThreadInvoker() : base(GameApplication.Instance.GameApplicationThread)
		{

		}
	}

	public class UnresolvedPromiseException : Exception
	{
		public UnresolvedPromiseException() : base("A promise must be resolved after its task execution.")
		{
		}
	}
}
