/*
 * Exposes the native NativeAtlas CRM functions to managed code as static methods. Most wrappers
 * pass their arguments straight through. PushCrmConfig and CrmLaunchPopUp first convert their
 * string to a native UTF-8 buffer and pass its pointer. Each method that hands a delegate to
 * native code (RegisterTriggerPointcutCallback, RegisterConfigRefreshedCallback, GetCrmConfig)
 * also stores it in a static field, so the managed object stays reachable while native code holds
 * a pointer to it. The three native string functions take one location and three name/value pairs.
 */
using System;
using System.Runtime.InteropServices;
using MonoTouch;

namespace atlas
{
	public class CRM
	{


		/// <summary>
		/// Native code keeps this callback and calls it later, so the managed wrapper must keep the
		/// delegate referenced for as long as the registration lasts.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern ResponseValue ATLAS_RegisterTriggerPointcutCallback(CRM_TriggerPointcutCallback cb);

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern ResponseValue ATLAS_RegisterConfigRefreshedCallback(CRM_ConfigRefreshedCallback cb);

		/// <summary>
		/// The native status is returned unchanged as an int.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern int ATLAS_CrmRefreshConfigs();

		//native function: instead of sending a json string, it sends a pointer to a json string
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern int ATLAS_PushCrmConfig(System.IntPtr pConfig);

		//native function: instead of sending a json string, it sends a pointer to a json string
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern int ATLAS_CrmLaunchPopUp(System.IntPtr pData);
	
		/// <summary>
		/// Strings use default marshaling here, unlike the two pointer-based functions above.
		/// Unused name/value slots still take a position in the argument list.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern ResponseValue ATLAS_CrmTriggerPointcut(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value);

		/// <summary>
		/// The native function returns a one-byte boolean. U1 makes the marshaler read a single
		/// byte instead of the default four-byte BOOL.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool ATLAS_CrmCheckActionAvailable(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value);

		/// <summary>
		/// Native code calls this with a success flag and the response text for the selector passed
		/// to ATLAS_GetCrmConfig.
		/// </summary>
		public delegate void CRM_GetCrmConfigCallback(bool success, string responseString);

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern ResponseValue ATLAS_GetCrmConfig(string selector, CRM_GetCrmConfigCallback cb);

		/// <summary>
		/// Zero means success and failures are negative, from -32 to -52. Values are fixed
		/// explicitly, so renumbering would break agreement with the native side.
		/// </summary>
		public enum ErrorsCodes
		{
			OPERATION_SUCCESSFULL = 0,
			SERIALIZATION_ERROR = -32,
			DESERIALIZATION_ERROR = -33,
			INVALID_JSON_DATA = -34,
			COOLDOWN_NOT_READY = -35,
			FATIGUE_GROUPS_NOT_READY = -36,
			CONDITIONS_NOT_MET = -37,
			ACTION_NOT_AVAILABLE = -38,
			POPUP_NOT_AVAILABLE = -39,
			POINTCUT_DEFINITION_NOT_FOUND = -40,
			INVALID_POINTCUT_PARAMETERS = -41,
			CRM_INIT_ERRORS = -42,
			FAILED_TO_INIT_IAP_LIB = -43,
			FAILED_TO_INIT_CRM_MANAGER = -44,
			FAILED_TO_INIT_OFFLINE_ITEMS_LIB = -45,
			POINTCUT_ACTION_TRIGGERED = -46,
			NOT_INITIALIZED = -47,
			POINTCUTS_SECTION_MISSING = -48,
			CANNOT_PERFORM_ACTION = -49,
			ACTION_NOT_FOUND = -50,
			CRM_TIME_WAS_HACKED = -51,
			CRM_INVALID_PARAM = -52
		};

		/// <summary>
		/// Values are implicit and positional, from CRM_ACTION_POPUP = 0 up to CRM_ACTION_COUNT =
		/// 20, which equals the number of members before it. Inserting or reordering members shifts
		/// every later value the native callback sends.
		/// </summary>
		public enum CrmActionType
		{
			CRM_ACTION_POPUP,
			CRM_ACTION_GIFT,
			CRM_ACTION_GIFT_SECURED,
			CRM_ACTION_GIVE_BUNDLE,
			CRM_ACTION_GIVE_BUNDLE_SECURED,
			CRM_ACTION_LAUNCH_URL,
			CRM_ACTION_LAUNCH_STORE_ITEM,
			CRM_ACTION_NOTIFICATION_ICON,
			CRM_ACTION_NATIVE_POPUP,
			CRM_ACTION_LOCAL_NOTIFICATION,
			CRM_LISTENER_INITIALIZE_CRM,
			CRM_ACTION_GLADS_BANNER,
			CRM_ACTION_GLADS_INTERSTITIAL,
			CRM_ACTION_GLADS_INCENTIVIZED_VIDEO,
			CRM_ACTION_NATIVE_AD,
			CRM_ACTION_OFFERWALL_AD,
			CRM_LISTENER_DISPLAY_ADS_FAILED,
			CRM_LISTENER_DISPLAY_BANNER_FAILED,
			CRM_LISTENER_BANNER_STATE_CHANGE,
			CRM_LISTENER_FULLSCREEN_STATE_CHANGE,
			CRM_ACTION_COUNT
		};

		/// <summary>
		/// Values are set explicitly. The first seventeen are consecutive and
		/// CRM_POINTCUT_OPEN_POPUP stands apart, so a new member needs its own explicit value.
		/// </summary>
		public enum CrmActionPointcutName
		{
			CRM_POINTCUT_PAUSE = 194333,
			CRM_POINTCUT_ENTER_SECTION = 194334,
			CRM_POINTCUT_EXIT_SECTION = 194335,
			CRM_POINTCUT_LAUNCH = 194336,
			CRM_POINTCUT_PURCHASE = 194337,
			CRM_POINTCUT_LEVEL_UP = 194338,
			CRM_POINTCUT_USE = 194339,
			CRM_POINTCUT_ACQUIRE = 194340,
			CRM_POINTCUT_NOT_ENOUGH_RESOURCES = 194341,
			CRM_POINTCUT_RESOURCE_EMPTY = 194342,
			CRM_POINTCUT_FINISH_MISSION = 194343,
			CRM_POINTCUT_ABORT_MISSION = 194344,
			CRM_POINTCUT_START_MISSION = 194345,
			CRM_POINTCUT_SKIP_MISSION = 194346,
			CRM_POINTCUT_UNLOCK_MISSION = 194347,
			CRM_POINTCUT_UNLOCK_ACHIVEMENT = 194348,
			CRM_POINTCUT_CLOSE_POPUP = 194349,
			CRM_POINTCUT_OPEN_POPUP = 323799
		};

		/// <summary>
		/// Nested only to scope the DeliveryType enum; the class has no members of its own.
		/// </summary>
		public class CrmManager
		{
			public enum DeliveryType
			{
				PENDING_TRANSACTIONS,
				PROFILE_INVENTORY
			};
		};

		// signals script listeners a CRM config has been refreshed and may act upon this signal
		public delegate void CRM_ConfigRefreshedCallback();

		/// <summary>
		/// Native code calls this with the action type, a success flag and a config string, and
		/// reads back the int the handler returns.
		/// </summary>
		public delegate int CRM_TriggerPointcutCallback(CrmActionType crmActionType, bool success, string crmConfigString);

		/// <summary>
		/// Delegates to CrmCheckActionAvailable, so both public names give the same native result.
		/// </summary>
		public static bool CheckActionAvailable(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value)
		{
			return CrmCheckActionAvailable(location, param1Name, param1Value, param2Name, param2Value, param3Name, param3Value);
		}
		public static int LaunchPopUp(string data)
		{
			return CrmLaunchPopUp(data);
		}
		/// <summary>
		/// Storing the delegate before registering keeps it alive. A later call replaces the field,
		/// so only the latest delegate stays referenced.
		/// </summary>
		public static ResponseValue RegisterTriggerPointcutCallback(CRM_TriggerPointcutCallback cb)
		{
			s_RegisterTriggerPointcutCallbackDelegate = cb;
			return ATLAS_RegisterTriggerPointcutCallback(cb);
		}
		public static ResponseValue RegisterConfigRefreshedCallback(CRM_ConfigRefreshedCallback cb)
		{
			s_RegisterConfigRefreshedCallbackDelegate = cb;
			return ATLAS_RegisterConfigRefreshedCallback(cb);
		}
		public static int CrmRefreshConfigs()
		{
			return ATLAS_CrmRefreshConfigs();
		}
		public static int PushCrmConfig(string config)
		{
			// The marshaler instance converts the managed string to a UTF-8 native buffer, and
			// native code reads the config through that pointer.
			return ATLAS_PushCrmConfig(Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(config));
		}
		public static int CrmLaunchPopUp(string data)
		{
			// Converted to native UTF-8 the same way as PushCrmConfig; LaunchPopUp forwards here
			// too.
			return ATLAS_CrmLaunchPopUp(Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(data));
		}
		public static ResponseValue CrmTriggerPointcut(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value)
		{
			return ATLAS_CrmTriggerPointcut(location, param1Name, param1Value, param2Name, param2Value, param3Name, param3Value);
		}
		public static bool CrmCheckActionAvailable(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value)
		{
			return ATLAS_CrmCheckActionAvailable(location, param1Name, param1Value, param2Name, param2Value, param3Name, param3Value);
		}
		/// <summary>
		/// The field holds one delegate, so a second call replaces the reference to the first
		/// call's callback.
		/// </summary>
		public static ResponseValue GetCrmConfig(string selector, CRM_GetCrmConfigCallback cb)
		{
			s_GetCrmConfigDelegate = cb;
			return ATLAS_GetCrmConfig(selector, cb);
		}

		/// <summary>
		/// Written only by the registration methods and never read; they exist to hold the
		/// delegates handed to native code.
		/// </summary>
		static CRM_TriggerPointcutCallback s_RegisterTriggerPointcutCallbackDelegate;
		static CRM_ConfigRefreshedCallback s_RegisterConfigRefreshedCallbackDelegate;
		static CRM_GetCrmConfigCallback s_GetCrmConfigDelegate;
	}
}
