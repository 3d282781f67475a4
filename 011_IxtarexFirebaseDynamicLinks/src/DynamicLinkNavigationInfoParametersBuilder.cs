/*
 * Manages a native dynamic-link navigation-info parameters builder with the same handle ownership
 * as the other parameter builders. The constructor creates the native object from a
 * caller-supplied pointer, INativeReference.Self guards each native call, and Dispose destroys the
 * object. Its one setting is a forced-redirect flag, copied from Parameters by applyParameters
 * before BuildNative passes the builder to a native dynamic-link builder.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
	public class DynamicLinkNavigationInfoParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkNavigationInfoParameters>, IDisposable, INativeReference
	{
		//Dispose code

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Throws ObjectDisposedException when the handle is zero, so native calls never
				// receive a null builder.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// Borrowed handles (autoDestroy false) are left alone. After destruction self becomes
			// zero, so later Self reads throw.
			if (self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkNavigationInfoParametersBuilder_Destruct(self);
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
			// Repeated Dispose calls do nothing, and Disposing fires before the handle is closed.
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Native builder handle; zero before InitSelf and after CloseHandle.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;

		private bool disposed = false;
		//NATIVE METHODS

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkNavigationInfoParametersBuilder_Destruct(IntPtr self);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkNavigationInfoParametersBuilder_Construct(IntPtr nativeNavigationInfoParameters);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkNavigationInfoParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkNavigationInfoParametersBuilder_SetForcedRedirectEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool forcedRedirectEnabled);
		//Fields
		public DynamicLinkNavigationInfoParameters Parameters { get; private set; } = new DynamicLinkNavigationInfoParameters();
		//Contructors
		public DynamicLinkNavigationInfoParametersBuilder(IntPtr nativeNavigationInfoBuilder)
		{
			// ConstructNative is virtual, so a subclass override runs here before the subclass
			// constructor body.
			ConstructNative(nativeNavigationInfoBuilder);
		}

		//Destructor
		~DynamicLinkNavigationInfoParametersBuilder()
		{
			// Only prints a warning; the native builder is destroyed by Dispose, not here.
			System.Console.WriteLine("WARNING: Object of type DynamicLinkNavigationInfoParametersBuilder was not disposed");
		}

		//Methods

		//construct native parameters
		private bool autoDestroy = true;

		protected virtual void ConstructNative(IntPtr nativeNavigationInfoParameters)
		{
			InitSelf(DynamicLinkNavigationInfoParametersBuilder_Construct(nativeNavigationInfoParameters));
		}

		public void BuildNative(IntPtr nativeDynamicLinkBuilder)
		{
			DynamicLinkNavigationInfoParametersBuilder_BuildNative(((INativeReference)this).Self, nativeDynamicLinkBuilder);
		}

		public void SetForcedRedirectEnabled([MarshalAs(UnmanagedType.U1)] bool forcedRedirectEnabled)
		{
			// The extern declaration marshals the bool as a single byte (U1).
			DynamicLinkNavigationInfoParametersBuilder_SetForcedRedirectEnabled(((INativeReference)this).Self, forcedRedirectEnabled);
		}

		//apply parameters
		public void applyParameters()
		{
            // ForcedRedirectEnabled is nullable. With no value, the native setter is not called at
            // all and the native side keeps its current setting; true or false is forwarded as is.
            if(Parameters.ForcedRedirectEnabled.HasValue)
			    SetForcedRedirectEnabled((Boolean) Parameters.ForcedRedirectEnabled);
		}
	}
}
