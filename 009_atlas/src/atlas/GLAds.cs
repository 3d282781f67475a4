using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
#if UNITY_IPHONE
using MonoTouch;
#endif

namespace atlas
{

	public class GLAds
	{
		public enum AdNotDisplayReason
		{
			AD_NOT_DISPLAY_REASON_NONE = 0,               // Ad displayed successfully
			AD_NOT_DISPLAY_REASON_INVALID_FORMAT,         // Failed to display Ad: Invalid Format    
			AD_NOT_DISPLAY_REASON_TIMEOUT,				  // Failed to display Ad: Timeout
			AD_NOT_DISPLAY_REASON_NETWORK_ERROR,		  // Failed to display Ad: Network Error
			AD_NOT_DISPLAY_REASON_NO_AD_AVAILABLE,		  // Failed to display Ad: No Ad Available
			AD_NOT_DISPLAY_REASON_ALREADY_SHOWING,		  // Failed to display Ad: Ad is already displayed
			AD_NOT_DISPLAY_REASON_CANCELLED,			  // Failed to display Ad: Ad is cancelled
			AD_NOT_DISPLAY_REASON_LIB_NOT_INITIALIZED,	  //  Failed to display Ad: Ad library is not initialized yet
			AD_NOT_DISPLAY_REASON_WEBVIEW_CRASH,
		}

		public enum AdTag
		{
			TAG_BANNER = 0,									//!< Banner Ad Placement
			TAG_INTERSTITIAL,								//!< Interstitial Ad Placement
			TAG_NATIVEAD,									//!< Native Ad Placement
			TAG_INCENTIVIZED								//!< Incentivized Ad Placement
		}
		public enum AdType
		{
			BANNER = 0,
			FULLSCREEN,
			NATIVEAD,
			NR_AD_TYPES
		}

		public enum Align
		{
			ALIGN_TOP_LEFT = 0,
			ALIGN_TOP_CENTER,
			ALIGN_TOP_RIGHT,
			ALIGN_MIDDLE_LEFT,
			ALIGN_CENTER,
			ALIGN_MIDDLE_RIGHT,
			ALIGN_BOTTOM_LEFT,
			ALIGN_BOTTOM_CENTER,
			ALIGN_BOTTOM_RIGHT
		}

		public enum AutomationQuery
		{
			INIT = 0,
			CACHE_ASSETS_LIST,
			CACHE_ASSET_TEMPLATE,
			REQUEST_AD,
			APPCHECK,
			APPSTATUS
		};



		public enum AvailableStatus
		{
			AD_NOT_AVAILABLE = 0,       // No Ad is Available at the moment
			AD_CAPPING_REACHED,         // Ad is Available but the Capping Policy Triggered, and from user perspective Ad is not available
			AD_AVAILABLE,				// Ad is Available to Show
			AD_NOT_AVAILABLE_NETWORK_ERROR  //  Ad is not Available because there are internet problem (timeout, no connection)
		}

		private delegate void CB_GLAds_int(int p0);

		private delegate void CB_GLAds_void();


		public enum ControllerEvent
		{
			CONTROLLER_EVENT_UNDEFINED = 0,
			CONTROLLER_EVENT_LEFT_TRIGGER = 1,
			CONTROLLER_EVENT_RIGHT_TRIGGER = 2,
			CONTROLLER_EVENT_LEFT_STICK_X = 3,
			CONTROLLER_EVENT_LEFT_STICK_Y = 4,
			CONTROLLER_EVENT_RIGHT_STICK_X = 5,
			CONTROLLER_EVENT_RIGHT_STICK_Y = 6,
			CONTROLLER_EVENT_DPAD_UP = 7,
			CONTROLLER_EVENT_DPAD_DOWN = 8,
			CONTROLLER_EVENT_DPAD_LEFT = 9,
			CONTROLLER_EVENT_DPAD_RIGHT = 10,
			CONTROLLER_EVENT_LEFT_BUMPER = 11,
			CONTROLLER_EVENT_RIGHT_BUMPER = 12,
			CONTROLLER_EVENT_BUTTON_Y = 13,
			CONTROLLER_EVENT_BUTTON_A = 14,
			CONTROLLER_EVENT_BUTTON_X = 15,
			CONTROLLER_EVENT_BUTTON_B = 16,
			CONTROLLER_EVENT_BUTTON_START = 17,
			CONTROLLER_EVENT_BUTTON_SELECT = 18,
			CONTROLLER_EVENT_BUTTON_BACK = 19,
			CONTROLLER_EVENT_BUTTON_LEFT_STICK = 20,
			CONTROLLER_EVENT_BUTTON_RIGHT_STICK = 21,
		}

		public delegate void GLAds_OnAdPositionChangedAutomationCallback(AdType adType, int x, int y, int width, int height, int screenWidth, int screenHeight);

		public delegate void GLAds_OnJavaScriptEvaluatedAutomationCallback(AdType adType, string result, int scriptID);

		public delegate void GLAds_OnQueryServerAutomationCallback(AutomationQuery query, AdType adType, string rawParams);

		public delegate void GLAds_OnServerResponseAutomationCallback(AdType adType, string response);


		public enum Gender
		{
			GENDER_UNKNOWN = 0,
			GENDER_MALE = 1,
			GENDER_FEMALE = 2
		}

		public interface IAutomationListener
		{
			void OnQueryServer(AutomationQuery query, AdType adType, string rawParams);

			void OnServerResponse(AdType adType, string response);

			void OnJavaScriptEvaluated(AdType adType, string result, int scriptID);

			void OnAdPositionChanged(AdType adType, int x, int y, int width, int height, int screenWidth, int screenHeight);
		}
		private static HashSet<IAutomationListener> s_listeners = new HashSet<IAutomationListener>();

		private static object s_lock = new object();

		public static void RegisterAutomationListener(IAutomationListener listener)
		{
			lock (s_lock)
			{
				s_listeners.Add(listener);
			}
		}
		#if UNITY_IPHONE
		[MonoPInvokeCallback(typeof(GLAds_OnQueryServerAutomationCallback))]
		#endif
		private static void OnQueryServer(AutomationQuery query, AdType adType, string rawParams)
		{
			lock (s_lock)
			{
				foreach (IAutomationListener listener in s_listeners)
				{
					listener.OnQueryServer(query, adType, rawParams);
				}
			}
		}

		#if UNITY_IPHONE
		[MonoPInvokeCallback(typeof(GLAds_OnServerResponseAutomationCallback))]
		#endif
		private static void OnServerResponse(AdType adType, string response)
		{
			lock (s_lock)
			{
				foreach (IAutomationListener listener in s_listeners)
				{
					listener.OnServerResponse(adType, response);
				}
			}
		}

		#if UNITY_IPHONE
		[MonoPInvokeCallback(typeof(GLAds_OnJavaScriptEvaluatedAutomationCallback))]
		#endif
		private static void OnJavaScriptEvaluation(AdType adType, string result, int scriptID)
		{
			lock (s_lock)
			{
				foreach (IAutomationListener listener in s_listeners)
				{
					listener.OnJavaScriptEvaluated(adType, result, scriptID);
				}
			}
		}

		#if UNITY_IPHONE
		[MonoPInvokeCallback(typeof(GLAds_OnAdPositionChangedAutomationCallback))]
		#endif
		private static void OnAdPositionChanged(AdType adType, int x, int y, int width, int height, int screenWidth, int screenHeight)
		{
			lock (s_lock)
			{
				foreach (IAutomationListener listener in s_listeners)
				{
					listener.OnAdPositionChanged(adType, x, y, width, height, screenWidth, screenHeight);
				}
			}
		}


		public static void RegisterAutomationCallbacks()
		{
			RegisterGLAdsOnQueryServerAutomationCallback(OnQueryServer);
			RegisterGLAdsOnServerResponseAutomationCallback(OnServerResponse);
			RegisterGLAdsOnJavaScriptEvaluateAutomationCallback(OnJavaScriptEvaluation);
			RegisterGLAdsOnAdPositionChangedAutomationCallback(OnAdPositionChanged);
		}
		public static void LockOrientation(int value) {
			OnlineLibsOrientationHelper.Orientation orientation;
			switch (value) {
			case 0:
				orientation = OnlineLibsOrientationHelper.Orientation.None;
				break;
			case 1:
				orientation = OnlineLibsOrientationHelper.Orientation.Portrait ;
				break;
			case 2:
				orientation = OnlineLibsOrientationHelper.Orientation.Landscape;
				break;
			default:
				orientation = OnlineLibsOrientationHelper.Orientation.None;
				break;
			}
			SetOrientation (orientation);
		}
		
		public static void RestoreOrientation() {
			SetOrientation (OnlineLibsOrientationHelper.Orientation.None);
		}

		public static bool OnBackPressed() {
			return GLAdsOnBackPressed () != 0;
		}

		public static bool IsBannerMRAIDExpanded() {
			return GLAdsIsBannerMRAIDExpanded() != 0;
		}

		public static ResponseValue OnControllerEvent(ControllerEvent controllerEvent, double value) {
			return GLAdsOnControllerEvent((uint) controllerEvent, value);
		}

		private static OnlineLibsOrientationHelper m_orientationHelper = null;
		private static void SetOrientation(OnlineLibsOrientationHelper.Orientation orientation) {
			if (m_orientationHelper == null) {
				m_orientationHelper = new OnlineLibsOrientationHelper ();
			}
			m_orientationHelper.LockOrientation (orientation);
		}

		internal static void RegisterCallbacks()
		{
		}





		#region PInvokes

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterGLAdsOnQueryServerAutomationCallback(GLAds_OnQueryServerAutomationCallback cb);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterGLAdsOnServerResponseAutomationCallback(GLAds_OnServerResponseAutomationCallback cb);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterGLAdsOnJavaScriptEvaluateAutomationCallback(GLAds_OnJavaScriptEvaluatedAutomationCallback cb);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterGLAdsOnAdPositionChangedAutomationCallback(GLAds_OnAdPositionChangedAutomationCallback cb);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr ATLAS_GetGLAdsCachedAssetPath(AdType adType);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_GLAdsEvaluateJavaScript(AdType adType, string script, int scriptID);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GLAdsOnBackPressed();


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GLAdsIsBannerMRAIDExpanded();


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_GLAdsOnControllerEvent(UInt32 controllerEvent, double value);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_GLAdsGetBannerSize(IntPtr width, IntPtr height, int renderWidth, int renderHeight);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GLAdsGetQueryTimeout(UInt32 adType);

		#endregion //PInvokes

		//Local containers for these callbacks
		//Delegates: so objects are 'reachable' from the Native harness.
		//Because they are sent without weak-reference, the GC might move these objects away from
        //reach of the native library
        //But when sent through P/Invoke it does not forward the reference to the method!
        //The workaround ensures we have a C# reference to the delegate object
		private static GLAds_OnQueryServerAutomationCallback
			s_RegisterGLAdsOnQueryServerAutomationCallbackDelegate = null;
		private static GLAds_OnServerResponseAutomationCallback 
			s_RegisterGLAdsOnServerResponseAutomationCallbackDelegate = null;
		private static GLAds_OnJavaScriptEvaluatedAutomationCallback 
			s_RegisterGLAdsOnJavaScriptEvaluateAutomationCallbackDelegate = null;
		private static GLAds_OnAdPositionChangedAutomationCallback 
			s_RegisterGLAdsOnAdPositionChangedAutomationCallbackDelegate = null;


		public static ResponseValue RegisterGLAdsOnQueryServerAutomationCallback(GLAds_OnQueryServerAutomationCallback cb)
		{
			s_RegisterGLAdsOnQueryServerAutomationCallbackDelegate = cb;
			return ATLAS_RegisterGLAdsOnQueryServerAutomationCallback(cb);
		}

		public static ResponseValue RegisterGLAdsOnServerResponseAutomationCallback(GLAds_OnServerResponseAutomationCallback cb)
		{
			s_RegisterGLAdsOnServerResponseAutomationCallbackDelegate = cb;
			return ATLAS_RegisterGLAdsOnServerResponseAutomationCallback(cb);
		}

		public static ResponseValue RegisterGLAdsOnJavaScriptEvaluateAutomationCallback(GLAds_OnJavaScriptEvaluatedAutomationCallback cb)
		{
			s_RegisterGLAdsOnJavaScriptEvaluateAutomationCallbackDelegate = cb;
			return ATLAS_RegisterGLAdsOnJavaScriptEvaluateAutomationCallback(cb);
		}

		public static ResponseValue RegisterGLAdsOnAdPositionChangedAutomationCallback(GLAds_OnAdPositionChangedAutomationCallback cb)
		{
			s_RegisterGLAdsOnAdPositionChangedAutomationCallbackDelegate = cb;
			return ATLAS_RegisterGLAdsOnAdPositionChangedAutomationCallback(cb);
		}

		public static System.String GetGLAdsCachedAssetPath(AdType adType)
		{
			return Marshal.PtrToStringAnsi(ATLAS_GetGLAdsCachedAssetPath(adType));
		}


		public static ResponseValue GLAdsEvaluateJavaScript(AdType adType, string script, int scriptID)
		{
			return ATLAS_GLAdsEvaluateJavaScript(adType, script, scriptID);
		}


		public static int GLAdsOnBackPressed()
		{
			return ATLAS_GLAdsOnBackPressed();
		}


		public static int GLAdsIsBannerMRAIDExpanded()
		{
			return ATLAS_GLAdsIsBannerMRAIDExpanded();
		}


		public static ResponseValue GLAdsOnControllerEvent(UInt32 controllerEvent, double value)
		{
			return ATLAS_GLAdsOnControllerEvent(controllerEvent, value);
		}


		public static ResponseValue GLAdsGetBannerSize(IntPtr width, IntPtr height, int renderWidth, int renderHeight)
		{
			return ATLAS_GLAdsGetBannerSize(width, height, renderWidth, renderHeight);
		}

		public static int GLAdsGetQueryTimeout(UInt32 adType)
		{
			return ATLAS_GLAdsGetQueryTimeout(adType);
		}


	}



}
