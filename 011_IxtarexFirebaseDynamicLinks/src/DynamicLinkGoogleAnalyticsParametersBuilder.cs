/*
 * Wraps a native Firebase Dynamic Links Google Analytics parameters builder in a managed object
 * that owns the native pointer. The constructor asks the native library for a builder made from a
 * caller-supplied pointer and stores the handle in self. Every later native call reads that handle
 * through INativeReference.Self. Callers fill Parameters, call applyParameters to push each
 * non-null value through the string setters, then call BuildNative to hand the builder and a
 * native dynamic-link builder pointer to the library. Only Dispose destroys the native builder.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
	public class DynamicLinkGoogleAnalyticsParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkGoogleAnalyticsParameters>, IDisposable, INativeReference
	{
		//Dispose code

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// A zero handle means the object was disposed or never got a native builder, so
				// every native call made through Self stops here with ObjectDisposedException.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// With autoDestroy false the handle is borrowed: CloseHandle will not destruct it, and
		/// finalization is suppressed so no warning prints. ConstructNative always passes true.
		/// </summary>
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
			// Zeroing self after destruction makes later Self reads throw and prevents a second
			// destruct of the same native object.
			if (self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkGoogleAnalyticsParametersBuilder_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			// Suppressing finalization stops the not-disposed warning for an object that was
			// properly disposed.
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag makes repeated Dispose calls harmless. Disposing subscribers run
			// before the handle is released, so they can still use Self.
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
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_Destruct(IntPtr self);

		/// <summary>
		/// Takes the caller's pointer and returns the handle of a new native builder, which
		/// InitSelf stores.
		/// </summary>
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkGoogleAnalyticsParametersBuilder_Construct(IntPtr nativeGoogleAnalyticsParameters);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetCampaign(IntPtr self, string campaign);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetContent(IntPtr self, string content);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetMedium(IntPtr self, string medium);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetSource(IntPtr self, string source);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetTerm(IntPtr self, string term);
		//Fields
		public DynamicLinkGoogleAnalyticsParameters Parameters { get; private set; } = new DynamicLinkGoogleAnalyticsParameters();
		//Contructors
		public DynamicLinkGoogleAnalyticsParametersBuilder(IntPtr nativeGoogleAnalyticsBuilder)
		{
			// ConstructNative is virtual, so an override in a subclass runs here before that
			// subclass's constructor body.
			ConstructNative(nativeGoogleAnalyticsBuilder);
		}

		//Destructor
		~DynamicLinkGoogleAnalyticsParametersBuilder()
		{
			// Only logs; the finalizer does not call Dispose2, so an undisposed object's native
			// builder is not destructed here.
			System.Console.WriteLine("WARNING: Object of type DynamicLinkGoogleAnalyticsParametersBuilder was not disposed");
		}

		//Methods

		//construct native parameters
		private bool autoDestroy = true;

		protected virtual void ConstructNative(IntPtr nativeGoogleAnalyticsParameters)
		{
			InitSelf(DynamicLinkGoogleAnalyticsParametersBuilder_Construct(nativeGoogleAnalyticsParameters));
		}

		public void BuildNative(IntPtr nativeDynamicLinkBuilder)
		{
			DynamicLinkGoogleAnalyticsParametersBuilder_BuildNative(((INativeReference)this).Self, nativeDynamicLinkBuilder);
		}

		public void SetCampaign(string campaign)
		{
			// Self is read first, so a disposed builder throws before any native buffer is
			// allocated.
			IntPtr nativeSelf = ((INativeReference)this).Self;
			// The string goes through the marshaler's native buffer and is read back with
			// PtrToStringAnsi. If the marshaler returns zero, the original string is passed on
			// unchanged. The buffer is freed only after the native setter returns, and all five
			// setters follow this pattern.
			IntPtr nativeCampaign = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(campaign);
			campaign = nativeCampaign == IntPtr.Zero ? campaign : Marshal.PtrToStringAnsi(nativeCampaign);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetCampaign(nativeSelf, campaign);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeCampaign);
		}

		public void SetContent(string content)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeContent = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(content);
			content = nativeContent == IntPtr.Zero ? content : Marshal.PtrToStringAnsi(nativeContent);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetContent(nativeSelf, content);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeContent);
		}

		public void SetMedium(string medium)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeMedium = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(medium);
			medium = nativeMedium == IntPtr.Zero ? medium : Marshal.PtrToStringAnsi(nativeMedium);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetMedium(nativeSelf, medium);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeMedium);
		}

		public void SetSource(string source)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeSource = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(source);
			source = nativeSource == IntPtr.Zero ? source : Marshal.PtrToStringAnsi(nativeSource);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetSource(nativeSelf, source);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeSource);
		}

		public void SetTerm(string term)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeTerm = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(term);
			term = nativeTerm == IntPtr.Zero ? term : Marshal.PtrToStringAnsi(nativeTerm);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetTerm(nativeSelf, term);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeTerm);
		}

		//apply parameters
		public void applyParameters()
		{
			// Null properties are skipped, leaving the native builder's value as it was. With only
			// Medium and Term set, exactly two calls run: SetMedium, then SetTerm.
			if (Parameters.Campaign != null)
				SetCampaign(Parameters.Campaign);

			if (Parameters.Content != null)
				SetContent(Parameters.Content);

			if (Parameters.Medium != null)
				SetMedium(Parameters.Medium);

			if (Parameters.Source != null)
				SetSource(Parameters.Source);

			if (Parameters.Term != null)
				SetTerm(Parameters.Term);
		}
	}
}
