/*
 * Runs native watchdog timers that report a timeout back into managed code. OnCreate registers a
 * static callback and creates the network and game loop timers with ids 0 and 1, both set to 660
 * seconds. It starts the watchdog only when the Watchdog launch argument is set. Each frame,
 * OnUpdate forwards the delta and keeps the game loop timer alive. KeepAlive calls reach native
 * code only while Started is true. A timeout arrives through a static callback, which finds the
 * live Watchdog system, logs a fatal message and raises OnWatchdogTimedOut with the timer id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public class Watchdog : ISystem, IDisposable, INativeReference
	{
		public delegate void OnWatchdogTimedOutDelegate(int id);
		public event OnWatchdogTimedOutDelegate OnWatchdogTimedOut;

		public delegate void OnWatchdogTimedOutFunction(int id);

		// the delegate needs to be static variable
		// in order for the GC not to collect it during the DllImport
		static OnWatchdogTimedOutFunction WatchdogTimedOutDelegate = new OnWatchdogTimedOutFunction(WatchdogTimedOut);

		public bool Started { get; private set; }

		public WatchdogTimer NetworkTimer { get; private set; }
		public WatchdogTimer GameLoopTimer { get; private set; }

		/// <summary>
		/// Both timers use 660 seconds, which is 11 minutes, before native code reports a timeout.
		/// </summary>
		const int DefaultNetworkTimerSeconds = 660;
		const int DefaultGameLoopTimerSeconds = 660;

		List<WatchdogTimer> timers = new List<WatchdogTimer>();

		public class WatchdogTimer
		{
			/// <summary>
			/// Looks the Watchdog up from the application's systems, so a timer built before that
			/// system is registered gets whatever GetSystem returns.
			/// </summary>
			public WatchdogTimer(int id)
			{
				this.Id = id;
				this.watchdog = GameApplication.Instance.GetSystem<Watchdog>();
			}

            public void KeepAlive()
            {
				watchdog.KeepAlive(this);
            }

			public int Id { get; private set; }
			Watchdog watchdog;
		}


		/// <summary>
		/// This is static, with the callback attribute, so native code can call it; it reaches
		/// instance state through GameApplication.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnWatchdogTimedOutFunction))]
		static void WatchdogTimedOut(int id)
		{
			GameApplication.Instance.GetSystem<Watchdog>().RaiseWatchdogTimedOut(id);
		}

		void RaiseWatchdogTimedOut(int id)
		{
			// The fatal log is written before subscribers run, so it appears even when no handler
			// is attached.
			Ixtarex.Log.Fatal("Killed by watchdog");
			OnWatchdogTimedOut?.Invoke(id);
		}

		void Start()
		{
			// The Started flag makes Start and Stop idempotent, so native start and stop are each
			// called at most once per transition.
			if (!Started)
			{
				Start_private();
				Started = true;
			}
		}

		void Stop()
		{
			if (Started)
			{
				Stop_private();
				Started = false;
			}
		}

		WatchdogTimer CreateTimer(int timeoutSeconds)
		{
			// The id is the current count, so ids run 0, 1, 2 in creation order and also match
			// each timer's index in the list.
			int id = timers.Count;
			CreateTimer_private(id, timeoutSeconds);

			var timer = new WatchdogTimer(id);
			timers.Add(timer);

			return timer;
		}

		public void KeepAlive(WatchdogTimer timer)
        {
            // While the watchdog is stopped, keep-alives are dropped rather than queued, so a
            // later Start does not receive earlier pings.
            if (Started)
            {
				KeepAlive_private(timer.Id);
            }
		}

		[Ixtarex.Util.Preserve]
		public Watchdog()
		{
			ConstructNative();
		}


		void ISystem.OnCreate()
		{
			// The callback is registered before any timer is created or the watchdog is started.
			SetWatchdogTimedOutCallback_private(WatchdogTimedOutDelegate);
			NetworkTimer = CreateTimer(DefaultNetworkTimerSeconds);
			GameLoopTimer = CreateTimer(DefaultGameLoopTimerSeconds);
			
			// Timers are created whether or not the argument is set; only the native start depends
			// on it.
			if (GameApplication.Instance.Args.Watchdog)
			{
				Start();
			}
		}

		void ISystem.OnUpdate(double dt)
		{
			Update_private((float)dt);

			// Only the game loop timer is refreshed here; NetworkTimer has to be kept alive by its
			// users.
			GameLoopTimer.KeepAlive();
		}

		void ISystem.OnDestroy()
		{
			// Stop checks Started itself, so this outer check adds no behavior. The native object
			// is not destroyed here; that happens only through Dispose.
			if (Started)
			{
				Stop();
			}
		}

		// disposable implementation
		private bool disposed;

		[Ixtarex.Templates.TemplateIgnore(true)]
		System.IntPtr INativeReference.Self
		{
			get
			{
				if (self == System.IntPtr.Zero) throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		protected event System.Action Disposing;

		protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				System.GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if (self != System.IntPtr.Zero && autoDestroy)
			{
				Watchdog_Destruct(self);
				// Zeroing the pointer makes later Self reads throw ObjectDisposedException,
				// including from KeepAlive while Started is still true.
				self = System.IntPtr.Zero;
			}
		}

		void System.IDisposable.Dispose()
		{
			Dispose2(true);
			System.GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((System.IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (Disposing != null)
					{
						Disposing();
					}
				}

				CloseHandle();
				disposed = true;
			}
		}

		~Watchdog()
		{
			System.Console.WriteLine("WARNING: Object of type Watchdog was not disposed");
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_Destruct(System.IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_Update_private(System.IntPtr self, float dt);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.IntPtr Watchdog_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_CreateTimer_private(System.IntPtr self, int id, int timeoutSeconds);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_Start_private(System.IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_Stop_private(System.IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_KeepAlive_private(System.IntPtr self, int id);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Watchdog_SetWatchdogTimedOutCallback_private(System.IntPtr self, OnWatchdogTimedOutFunction callback);

		bool autoDestroy = true;

		[Ixtarex.Templates.TemplateIgnore(true)] private System.IntPtr self = System.IntPtr.Zero;

		protected void Update_private(float dt)
		{
			Watchdog_Update_private(((INativeReference)this).Self,  dt);
		}

		protected virtual void ConstructNative()
		{
			InitSelf(Watchdog_Construct());
		}

		protected void CreateTimer_private(int id, int timeoutSeconds)
		{
			Watchdog_CreateTimer_private(((INativeReference)this).Self,  id, timeoutSeconds);
		}

		protected void Start_private()
		{
			Watchdog_Start_private(((INativeReference)this).Self);
		}

		protected void Stop_private()
		{
			Watchdog_Stop_private(((INativeReference)this).Self);
		}

		protected void KeepAlive_private(int id)
		{
			Watchdog_KeepAlive_private(((INativeReference)this).Self,  id);
		}

		protected void SetWatchdogTimedOutCallback_private(OnWatchdogTimedOutFunction callback)
		{
			Watchdog_SetWatchdogTimedOutCallback_private(((INativeReference)this).Self,  callback);
		}
	}
}
