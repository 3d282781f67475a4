/*
 * Owns a native dynamic-link iTunes Connect analytics parameters builder, created in the
 * constructor from a caller-supplied pointer and stored in self. Every native call reads the
 * handle through INativeReference.Self, which throws once the object is disposed. The affiliate,
 * campaign and provider token setters marshal their strings for the native setters.
 * applyParameters copies whichever Parameters tokens are non-null, and BuildNative then hands the
 * builder to a native dynamic-link builder. Only Dispose destroys the native object.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
	public class DynamicLinkiTunesConnectAnalyticsParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkiTunesConnectAnalyticsParameters>, IDisposable, INativeReference
	{
		//Dispose code

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Zero means disposed or never constructed, so a null builder never reaches a
				// native call.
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
			// Passing autoDestroy false marks the handle as borrowed: CloseHandle then skips the
			// native destruct, and finalization is suppressed so no warning appears.
			// ConstructNative always uses the default true.
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// After destruction self is zeroed, which blocks a second destruct and makes Self
			// throw from then on.
			if (self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkiTunesConnectAnalyticsParametersBuilder_Destruct(self);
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
			// Repeated Dispose calls do nothing; Disposing subscribers run before the handle is
			// released.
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

		[TemplateIgnore(true)]
		private IntPtr self;

		private bool disposed = false;
		//NATIVE METHODS

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_Destruct(IntPtr self);

		/// <summary>
		/// Takes the caller's pointer and returns a new native builder handle for InitSelf to
		/// store.
		/// </summary>
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkiTunesConnectAnalyticsParametersBuilder_Construct(IntPtr nativeiTunesConnectAnalyticsParameters);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetAffiliateToken(IntPtr self, string affiliateToken);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetCampaignToken(IntPtr self, string campaignToken);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetProviderToken(IntPtr self, string providerToken);
		//Fields
		public DynamicLinkiTunesConnectAnalyticsParameters Parameters { get; private set; } = new DynamicLinkiTunesConnectAnalyticsParameters();
		//Contructors
		public DynamicLinkiTunesConnectAnalyticsParametersBuilder(IntPtr nativeITunesConnectAnalyticsBuilder)
		{
			// ConstructNative is virtual, so a subclass override runs here before the subclass
			// constructor body.
			ConstructNative(nativeITunesConnectAnalyticsBuilder);
		}

		//Destructor
		~DynamicLinkiTunesConnectAnalyticsParametersBuilder()
		{
			// Only logs; an undisposed object's native builder is not destructed by the finalizer.
			System.Console.WriteLine("WARNING: Object of type DynamicLinkiTunesConnectAnalyticsParametersBuilder was not disposed");
		}

		//Methods

		//construct native parameters
		private bool autoDestroy = true;

		protected virtual void ConstructNative(IntPtr nativeiTunesConnectAnalyticsParameters)
		{
			InitSelf(DynamicLinkiTunesConnectAnalyticsParametersBuilder_Construct(nativeiTunesConnectAnalyticsParameters));
		}

		public void BuildNative(IntPtr nativeDynamicLinkBuilder)
		{
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_BuildNative(((INativeReference)this).Self, nativeDynamicLinkBuilder);
		}

		public void SetAffiliateToken(string affiliateToken)
		{
			// Self is read first, so a disposed builder throws before any native buffer is
			// allocated.
			IntPtr nativeSelf = ((INativeReference)this).Self;
			// The token is round-tripped through the marshaler's native buffer and
			// PtrToStringAnsi, or passed unchanged if the marshaler returns zero. The buffer is
			// freed only after the native setter has used the string. The campaign and provider
			// setters repeat these steps.
			IntPtr nativeAffiliateToken = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(affiliateToken);
			affiliateToken = nativeAffiliateToken == IntPtr.Zero ? affiliateToken : Marshal.PtrToStringAnsi(nativeAffiliateToken);
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetAffiliateToken(nativeSelf, affiliateToken);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeAffiliateToken);
		}

		public void SetCampaignToken(string campaignToken)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeCampaignToken = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(campaignToken);
			campaignToken = nativeCampaignToken == IntPtr.Zero ? campaignToken : Marshal.PtrToStringAnsi(nativeCampaignToken);
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetCampaignToken(nativeSelf, campaignToken);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeCampaignToken);
		}

		public void SetProviderToken(string providerToken)
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			IntPtr nativeProviderToken = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(providerToken);
			providerToken = nativeProviderToken == IntPtr.Zero ? providerToken : Marshal.PtrToStringAnsi(nativeProviderToken);
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetProviderToken(nativeSelf, providerToken);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeProviderToken);
		}

		//apply parameters
		public void applyParameters()
		{
			// Null tokens are skipped, keeping the native builder's current value. With only
			// CampaignToken and ProviderToken set, exactly two calls run: SetCampaignToken, then
			// SetProviderToken.
			if (Parameters.AffiliateToken != null)
				SetAffiliateToken(Parameters.AffiliateToken);

			if (Parameters.CampaignToken != null)
				SetCampaignToken(Parameters.CampaignToken);

			if (Parameters.ProviderToken != null)
				SetProviderToken(Parameters.ProviderToken);
		}
	}
}
