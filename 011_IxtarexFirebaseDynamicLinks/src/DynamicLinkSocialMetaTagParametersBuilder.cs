/*
 * Owns a native dynamic-link social meta tag parameters builder, created in the constructor from a
 * caller-supplied pointer and destroyed by Dispose. Each native call goes through
 * INativeReference.Self, which throws once the handle is zero. The description, image URL and
 * title setters marshal their strings for the native setters. applyParameters forwards whichever
 * Parameters values are set, and BuildNative then passes the native builder to a native
 * dynamic-link builder.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
	public class DynamicLinkSocialMetaTagParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkSocialMetaTagParameters>, IDisposable, INativeReference
	{
		//Dispose code

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Zero means disposed or never constructed; throwing here keeps a null builder
				// pointer out of every native call.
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
			// Borrowed handles (autoDestroy false) are never destructed. Zeroing self afterwards
			// blocks a double destruct and makes later Self reads throw.
			if (self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkSocialMetaTagParametersBuilder_Destruct(self);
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
			// Repeated Dispose calls do nothing; Disposing subscribers run while the handle is
			// still valid.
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
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_Destruct(IntPtr self);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkSocialMetaTagParametersBuilder_Construct(IntPtr nativeSocialMetaTagParameters);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_SetDescription(IntPtr self, string description);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_SetImageUrl(IntPtr self, string imageUrl);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_SetTitle(IntPtr self, string title);
		//Fields
		public DynamicLinkSocialMetaTagParameters Parameters { get; private set; } = new DynamicLinkSocialMetaTagParameters();
		//Contructors
		public DynamicLinkSocialMetaTagParametersBuilder(IntPtr nativeSocialMetaTagBuilder)
		{
			// ConstructNative is virtual, so a subclass override runs here before the subclass
			// constructor body.
			ConstructNative(nativeSocialMetaTagBuilder);
		}

		//Destructor
		~DynamicLinkSocialMetaTagParametersBuilder()
		{
			// Only prints a warning; the native builder is released by Dispose, not by the
			// finalizer.
			System.Console.WriteLine("WARNING: Object of type DynamicLinkSocialMetaTagParametersBuilder was not disposed");
		}

		//Methods

		//construct native parameters
		private bool autoDestroy = true;
		protected virtual void ConstructNative(IntPtr nativeSocialMetaTagParameters)
		{
			InitSelf(DynamicLinkSocialMetaTagParametersBuilder_Construct(nativeSocialMetaTagParameters));
		}

		public void BuildNative(IntPtr nativeDynamicLinkBuilder)
		{
			DynamicLinkSocialMetaTagParametersBuilder_BuildNative(((INativeReference)this).Self, nativeDynamicLinkBuilder);
		}

		public void SetDescription(string description)
		{
			// Self is read first, so a disposed builder throws before any native buffer is
			// allocated.
			IntPtr nativeSelf = ((INativeReference)this).Self;
			// The string is round-tripped through the marshaler's native buffer and
			// PtrToStringAnsi, or passed unchanged if the marshaler returns zero. The buffer is
			// freed after the native setter returns. SetImageUrl and SetTitle use the same steps.
			IntPtr nativeDescription = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(description);
			description = nativeDescription == IntPtr.Zero ? description : Marshal.PtrToStringAnsi(nativeDescription);
			DynamicLinkSocialMetaTagParametersBuilder_SetDescription(nativeSelf, description);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeDescription);
		}

		public void SetImageUrl(string imageUrl)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeImageUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(imageUrl);
			imageUrl = nativeImageUrl == IntPtr.Zero ? imageUrl : Marshal.PtrToStringAnsi(nativeImageUrl);
			DynamicLinkSocialMetaTagParametersBuilder_SetImageUrl(nativeSelf, imageUrl);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeImageUrl);
		}

		public void SetTitle(string title)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeTitle = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(title);
			title = nativeTitle == IntPtr.Zero ? title : Marshal.PtrToStringAnsi(nativeTitle);
			DynamicLinkSocialMetaTagParametersBuilder_SetTitle(nativeSelf, title);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeTitle);
		}

		//apply parameters
		public void applyParameters()
		{
			// Each property is forwarded only when non-null, in this order: description, image
			// URL, title.
			if (Parameters.Description != null)
				SetDescription(Parameters.Description);

			// The image URL is sent as its AbsoluteUri string; a null image URL skips the call
			// entirely.
			if (Parameters.ImageUrl != null)
				SetImageUrl(Parameters.ImageUrl.AbsoluteUri);

			if (Parameters.Title != null)
				SetTitle(Parameters.Title);
		}
	}
}
