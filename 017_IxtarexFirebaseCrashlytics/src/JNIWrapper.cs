/*
 * Creates one process-wide native JNI wrapper and gives it three callbacks, which native code uses
 * to attach and detach a Java environment and to look up Java classes. Each callback forwards to
 * JNIUtils. The native object is built on the first access to Instance and follows the same
 * dispose rules as the other native references.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Runtime.InteropServices;
using MonoTouch;

namespace Ixtarex.Firebase.Crashlytics
{
	public class JNIWrapper : IDisposable, INativeReference

	{
		/// <summary>
		/// Lazy delays construction until every static initializer has run; static fields
		/// initialize in textual order, so building eagerly here would pass the delegate fields
		/// declared below while they are still null.
		/// </summary>
		private static readonly Lazy<JNIWrapper> instance = new Lazy<JNIWrapper>(() => new JNIWrapper());

		public static JNIWrapper Instance
		{
			get { return instance.Value; }
		}


		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void JNIWrapper_Destruct(IntPtr self);

		[DllImport(NativeFirebaseCrashlytics.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr JNIWrapper_Construct([MarshalAs(UnmanagedType.FunctionPtr)] OnAttachEnv onAttachEnvCallback,[MarshalAs(UnmanagedType.FunctionPtr)] OnDetachEnv onDetachEnvCallback,[MarshalAs(UnmanagedType.FunctionPtr)] OnGetClass onGetClassCallback);


		[TemplateIgnore(true)]
		private IntPtr self;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); } return self; }
		}


		// ---- End INativeReference API ---- //

		private bool disposed = false;
		private bool autoDestroy = true;

		// Dispose delegate
		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			// Set self
			self = _self;
			this.autoDestroy = autoDestroy;
			
			// Suppress unmanaged resource cleanup
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				JNIWrapper_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{	
			// Clean managed resources
			Dispose(true);

			// Suppress unmanaged resource cleanup
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{	
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose(bool disposing)
		{
			// Clean only once
			if (!disposed)
			{
				if (disposing)
				{
					// Call dispose delegate
					var handler = Disposing;
					if (handler != null)
						handler();
				}

				// Clean unmanaged resources
				CloseHandle();

				// mark disposed
				disposed = true;
			}
		}

		~JNIWrapper()
		{
			Console.WriteLine("WARNING: Object of type JNIWrapper was not disposed");
		}

		/// <summary>
		/// autoDestroy stays true, so Dispose destroys the native wrapper, and after that Instance
		/// holds an object whose Self throws.
		/// </summary>
		protected virtual void ConstructNative(OnAttachEnv onAttachEnvCallback,OnDetachEnv onDetachEnvCallback,OnGetClass onGetClassCallback)
		{
			var __ret = JNIWrapper_Construct(onAttachEnvCallback,onDetachEnvCallback,onGetClassCallback);
			InitSelf(__ret);

		}

		private JNIWrapper() : base()
		{
			ConstructNative(OnAttachEnvDelegate,OnDetachEnvDelegate,OnGetClassDelegate);

		}

		/// <summary>
		/// MonoPInvokeCallback marks this static method as callable from native code, which
		/// ahead-of-time compiled Mono targets need.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnAttachEnv))]
		private static bool AttachEnv(IntPtr env)
		{
			return JNIUtils.AttachEnv(env);
		}

		/// <summary>
		/// The delegates are kept in static fields so they stay reachable while native code holds
		/// the function pointers made from them.
		/// </summary>
		private static OnAttachEnv OnAttachEnvDelegate = AttachEnv;
		[MonoPInvokeCallback(typeof(OnDetachEnv))]
		private static void DetachEnv()
		{
			JNIUtils.DetachEnv();
		}

		private static OnDetachEnv OnDetachEnvDelegate = DetachEnv;
		[MonoPInvokeCallback(typeof(OnGetClass))]
		private static IntPtr GetClass(string className)
		{
			return JNIUtils.GetClass(className);
		}

		private static OnGetClass OnGetClassDelegate = GetClass;
		/// <summary>
		/// The bool result crosses as a single byte instead of the default four-byte BOOL.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool OnAttachEnv(IntPtr env);
		public delegate void OnDetachEnv();
		public delegate IntPtr OnGetClass(string className);
	}
}
