/*
 * Runs a dedicated render thread that holds the graphics context and executes work items of a
 * GameSynchronizationContext together with native tasks. The constructor starts the thread and
 * hooks surface events, so the thread stops before a surface is recreated and starts again
 * afterwards. The calling thread releases the graphics context before the worker grabs it, and
 * takes it back after the worker has stopped.
 */
using System;
using System.Threading;

namespace Ixtarex.Engine
{
    class RenderThread : IDisposable
    {
        public GameSynchronizationContext Context { get; private set; }

        CancellationTokenSource cancellation;
        Thread thread;

        public RenderThread(GameSynchronizationContext renderContext)
        {
            Context = renderContext;

            GameApplication.Instance.AppWillCreateSurface += GameApplication_AppWillCreateSurface;
			GameApplication.Instance.AppSurfaceCreated += GameApplication_AppSurfaceCreated;
			Start();
        }

		void Start()
		{
            // Start does nothing while a thread already exists.
            if (thread == null)
			{
				// Released here so the new thread can grab the context.
				GameApplication.Instance.ReleaseGraphicsContext();

				cancellation = new CancellationTokenSource();
				thread = new Thread(() =>
				{
					GameApplication.Instance.GrabGraphicsContext();
					Worker(cancellation.Token);
					GameApplication.Instance.ReleaseGraphicsContext();
				});

				// The heap setup below is posted and waited on, so it has run on the started
				// worker before Start returns.
				thread.Start();

				// init heaps
				Context.Run(() =>
				{
					Ixtarex.Engine.Graphics.ProcessBufferHeap.SetMaxSize(1048576);
					Ixtarex.Engine.Graphics.ProcessBufferHeap.SetSize(32768);
				}, SynchronizationContextRunOption.Post).Wait();
			}
        }

        public bool IsAlive => thread != null && thread.IsAlive;

		void DrainTasks()
		{
			// Blocks until an empty item sent through the context has run, letting the worker
			// handle pending work before Stop cancels it.
			Context.Run(() => { }, SynchronizationContextRunOption.Send).Wait();
        }

		void Stop()
		{
            if (thread != null)
			{
                DrainTasks();

				cancellation.Cancel();
				// After Join the worker has released the graphics context, so this thread takes it
				// back and runs any items left in the context.
				thread.Join();

				thread = null;
				cancellation.Dispose();
				cancellation = null;

				GameApplication.Instance.GrabGraphicsContext();
				Context.ExecuteItems();
			}
		}

        void GameApplication_AppWillCreateSurface()
		{
			Stop();
        }

        void GameApplication_AppSurfaceCreated()
		{
			Start();
        }

        public void Dispose()
		{
			Stop();

            GameApplication.Instance.AppWillCreateSurface -= GameApplication_AppWillCreateSurface;
			GameApplication.Instance.AppSurfaceCreated -= GameApplication_AppSurfaceCreated;
        }

		void Worker(CancellationToken ct)
		{
			var signal = new ManuelParentSlim();
			Action setSignal = () => signal.Set();

			GameApplication.Instance.NativeTaskAdded += setSignal;
			Context.WorkItemAdded += setSignal;

			try
			{
				while (true)
				{
					// Reset before executing, so an item or native task added meanwhile sets the
					// signal again and the wait below returns at once.
					signal.Reset();

					Context.ExecuteItems();

					bool result = true;
					// Repeats until ConsumeNativeTasks returns false, running context items after
					// each batch.
					while (result)
					{
						result = GameApplication.Instance.ConsumeNativeTasks();
						Context.ExecuteItems();
					}

					signal.Wait(ct);
					// Cancellation leaves the loop through OperationCanceledException, caught
					// below, and the finally block unhooks the signal.
					ct.ThrowIfCancellationRequested();
				}
			}
			catch (OperationCanceledException) // to stop the thread
			{
			}
			finally
			{
				GameApplication.Instance.NativeTaskAdded -= setSignal;
				Context.WorkItemAdded -= setSignal;
				signal.Dispose();
			}
		}
    }
}
