/*
 * Provides static wrappers over NativeAtlas calls that show various browser pages, open a given
 * URL, quit the browser and deal with an unread news count. Each method forwards its arguments to
 * a Cdecl import and returns the native result unchanged. The count can be read on demand with
 * GetUnreadNewsNumber or delivered through the delegate registered with
 * RegisterIGBUnreadNewsChangedCallback, and RefreshUnreadNewsNumber is a separate call that does
 * not return the count.
 */
using System.Runtime.InteropServices;

namespace atlas {
	public class InGameBrowser
	{
		public delegate void IGB_UnreadNewsCountChangedCallback(int stats);
		
		/// <summary>
		/// Kept static so the registered delegate stays reachable and is not collected while native
		/// code may still call through its function pointer; each registration overwrites it.
		/// </summary>
		private static IGB_UnreadNewsCountChangedCallback s_RegisterIGBUnreadNewsChangedCallbackDelegate;

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowPrivacyPolicy();
		public static ResponseValue ShowPrivacyPolicy() {
			return ATLAS_ShowPrivacyPolicy();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowEULA();
		public static ResponseValue ShowEULA() {
			return ATLAS_ShowEULA();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowTermsOfUse();
		public static ResponseValue ShowTermsOfUse() {
			return ATLAS_ShowTermsOfUse();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowCustomerCare();
		public static ResponseValue ShowCustomerCare() {
			return ATLAS_ShowCustomerCare();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowCustomerCareWithBANType(int banType);
		/// <summary>
		/// banType is passed as a plain int, and nothing here limits its range.
		/// </summary>
		public static ResponseValue ShowCustomerCareWithBANType(int banType) {
			return ATLAS_ShowCustomerCareWithBANType(banType);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowGameReview([MarshalAs(UnmanagedType.U1)] bool useExternalBrowser);
		/// <summary>
		/// The U1 attribute sends the bool to native code as a single byte holding 0 or 1, instead
		/// of the default four-byte form.
		/// </summary>
		public static ResponseValue ShowGameReview([MarshalAs(UnmanagedType.U1)] bool useExternalBrowser) {
			return ATLAS_ShowGameReview(useExternalBrowser);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowForum();
		public static ResponseValue ShowForum() {
			return ATLAS_ShowForum();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowFacebookPage();
		public static ResponseValue ShowFacebookPage() {
			return ATLAS_ShowFacebookPage();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowFacebookShare();
		public static ResponseValue ShowFacebookShare() {
			return ATLAS_ShowFacebookShare();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_ShowNews();
		public static ResponseValue ShowNews() {
			return ATLAS_ShowNews();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RefreshUnreadNewsNumber();
		public static ResponseValue RefreshUnreadNewsNumber() {
			return ATLAS_RefreshUnreadNewsNumber();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ATLAS_GetUnreadNewsNumber();
		/// <summary>
		/// Returns the native int directly; nothing here calls RefreshUnreadNewsNumber first.
		/// </summary>
		public static int GetUnreadNewsNumber() {
			return ATLAS_GetUnreadNewsNumber();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterIGBUnreadNewsChangedCallback(IGB_UnreadNewsCountChangedCallback callback);
		public static ResponseValue RegisterIGBUnreadNewsChangedCallback(IGB_UnreadNewsCountChangedCallback callback) {
			// The delegate is stored before the native registration, so it is already rooted when
			// the native side receives it.
			s_RegisterIGBUnreadNewsChangedCallbackDelegate = callback;
			return ATLAS_RegisterIGBUnreadNewsChangedCallback(callback);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_IGBOpenURL(string url, [MarshalAs(UnmanagedType.U1)] bool useExternalBrowser);
		/// <summary>
		/// url is marshalled as an ANSI string, so a null url reaches native code as a null
		/// pointer.
		/// </summary>
		public static ResponseValue IGBOpenURL(string url, [MarshalAs(UnmanagedType.U1)] bool useExternalBrowser) {
			return ATLAS_IGBOpenURL(url, useExternalBrowser);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_QuitIGB();
		public static ResponseValue QuitIGB() {
			return ATLAS_QuitIGB();
		}
	};
}
