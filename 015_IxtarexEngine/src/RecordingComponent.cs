/*
 * Wraps a native recording component behind a pointer and exposes static calls that start and stop
 * recording in the native engine. An instance gets its handle through ConstructNative, which
 * passes the newly constructed pointer to InitSelf. Dispose then runs Dispose2 once, which raises
 * Disposing and lets CloseHandle destroy the native object. The recording calls are static and
 * need no handle.
 */
using Ixtarex.Templates;
using MonoTouch;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	public class RecordingComponent : IDisposable, INativeReference
	{
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		/// <summary>
		/// When false, CloseHandle leaves the native object alone, so ownership stays with the
		/// native side.
		/// </summary>
		private bool autoDestroy = true;

		[DllImport("nativeengine", EntryPoint = "RecordingComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RecordingComponent_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "RecordingComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr RecordingComponent_Construct(int instanceId);

		[DllImport("nativeengine", EntryPoint = "RecordingComponent_IsRecordingSupported", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool RecordingComponent_IsRecordingSupported();

		[DllImport("nativeengine", EntryPoint = "RecordingComponent_StartRecording", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RecordingComponent_StartRecording();

		[DllImport("nativeengine", EntryPoint = "RecordingComponent_StartRecordingWithMicrophone", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RecordingComponent_StartRecordingWithMicrophone();

		[DllImport("nativeengine", EntryPoint = "RecordingComponent_StopRecording", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RecordingComponent_StopRecording();

		public RecordingComponent()
		{
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Zero means either no handle was ever set or it has already been destroyed.
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// A handle that is not owned needs no finalization, so the finalizer's warning is
			// skipped for it.
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				RecordingComponent_Destruct(self);
				// Clearing the pointer makes Self throw afterwards and keeps a second CloseHandle
				// from destroying the same object again.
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
			// Repeated Dispose calls return here, so Disposing fires at most once.
			if (disposed)
				return;

			if (disposing)
				Disposing?.Invoke();

			CloseHandle();
			disposed = true;
		}

		/// <summary>
		/// This only logs; nothing here calls Dispose2, so an undisposed native object is not
		/// destroyed.
		/// </summary>
		~RecordingComponent()
		{
			Console.WriteLine("WARNING: Object of type RecordingComponent was not disposed");
		}

		protected virtual void ConstructNative(int instanceId)
		{
			// The new handle is owned, since autoDestroy defaults to true.
			InitSelf(RecordingComponent_Construct(instanceId));
		}
		public static bool IsRecordingSupported()
		{
			return RecordingComponent_IsRecordingSupported();
		}
		public static void StartRecording()
		{
			RecordingComponent_StartRecording();
		}
		public static void StartRecordingWithMicrophone()
		{
			RecordingComponent_StartRecordingWithMicrophone();
		}
		public static void StopRecording()
		{
			RecordingComponent_StopRecording();
		}
	}
}
