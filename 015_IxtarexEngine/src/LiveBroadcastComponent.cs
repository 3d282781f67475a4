/*
 * Controls a native live broadcast through four static calls (start, pause, resume and stop) that
 * take no instance, so they work whether or not a wrapper exists. A wrapper instance can also own
 * a native component: ConstructNative builds one for an instance id and stores it through
 * InitSelf, Self hands it out while it is live, and Dispose destroys it once. The wrapper passes
 * the four calls through in whatever order they are made and keeps no broadcast state of its own.
 */
using System;
namespace Ixtarex.Engine
{
	public class LiveBroadcastComponent : IDisposable, INativeReference
	{
		#region Native imports
		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LiveBroadcastComponent_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void LiveBroadcastComponent_Destruct(IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LiveBroadcastComponent_Construct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr LiveBroadcastComponent_Construct(Int32 instanceId);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LiveBroadcastComponent_StartLiveBroadcast", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void LiveBroadcastComponent_StartLiveBroadcast();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LiveBroadcastComponent_PauseLiveBroadcast", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void LiveBroadcastComponent_PauseLiveBroadcast();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LiveBroadcastComponent_ResumeLiveBroadcast", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void LiveBroadcastComponent_ResumeLiveBroadcast();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LiveBroadcastComponent_StopLiveBroadcast", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void LiveBroadcastComponent_StopLiveBroadcast();

		#endregion
		#region Fields

		[Ixtarex.Templates.TemplateIgnore(true)]		// LiveBroadcastComponent* this-- Pointer to native data
		private IntPtr self;

		private bool disposed = false;

		IntPtr INativeReference.Self
		{
			[Ixtarex.Templates.TemplateIgnore(true)]
			get
			{
				// Before ConstructNative runs, self is still zero, so this also throws for an
				// object that was never constructed natively.
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		#endregion
		#region Constructors
		protected event Action Disposing = delegate {};
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		#endregion
		#region Destructors

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				LiveBroadcastComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Raised with no null check; the empty delegate assigned at declaration keeps
					// the invocation list non-empty.
					Disposing();
				}

				CloseHandle();

				disposed = true;
			}
		}

		// use C# destructor syntax for finalization code.
		~LiveBroadcastComponent()
		{
			// Logged when the object is finalized without Dispose; with autoDestroy false,
			// InitSelf has already suppressed finalization, so no warning appears.
			System.Console.WriteLine("WARNING: Object of type LiveBroadcastComponent was not disposed");
		}

		/// <summary>
		/// Constructor
		/// </summary>
		protected virtual void ConstructNative(Int32 instanceId)
		{
			// Uses the default autoDestroy true, so the native component is owned here and freed
			// by CloseHandle; being protected virtual lets a subclass replace how the pointer is
			// obtained.
			InitSelf(LiveBroadcastComponent_Construct(instanceId));
		}
		#endregion

		#region Static functions
		/// <summary>
		/// Independent of self: works even after Dispose, since no instance pointer is read.
		/// </summary>
		public static void StartLiveBroadcast()
		{
			LiveBroadcastComponent_StartLiveBroadcast();
		}

		public static void PauseLiveBroadcast()
		{
			LiveBroadcastComponent_PauseLiveBroadcast();
		}

		public static void ResumeLiveBroadcast()
		{
			LiveBroadcastComponent_ResumeLiveBroadcast();
		}

		public static void StopLiveBroadcast()
		{
			LiveBroadcastComponent_StopLiveBroadcast();
		}

		#endregion
		private bool autoDestroy = true;

	}
}
