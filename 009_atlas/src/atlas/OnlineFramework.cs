/*
 * Wraps the native customer care link calls in public static methods and gathers the shared types
 * of the online framework layer: a privacy policy record, callback delegate types and many status
 * and code enums. The string overload of GetCustomerCareLink allocates its own buffer and hands it
 * to the three-argument overload, which goes straight to native code. Several enums fix their
 * integer values explicitly rather than by order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;

namespace atlas {
	public class OnlineFramework
	{
		/// <summary>
		/// userIsBanned is marshaled as a one-byte value instead of the default four-byte BOOL, and
		/// result goes out as an ANSI char buffer that native code fills, with size giving its
		/// length.
		/// </summary>
		[DllImport ("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_GetCustomerCareLink([MarshalAs(UnmanagedType.U1)] bool userIsBanned, [MarshalAs (UnmanagedType.LPStr)] StringBuilder result, uint size);

		[DllImport ("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ATLAS_ComputeAndGetCustomerLinkSize(); 

		public static ResponseValue GetCustomerCareLink([MarshalAs(UnmanagedType.U1)] bool userIsBanned, [MarshalAs (UnmanagedType.LPStr)]StringBuilder result, uint size)  
		{ return ATLAS_GetCustomerCareLink (userIsBanned, result, size); }
		
		public static int ComputeAndGetCustomerLinkSize()  
		{ return ATLAS_ComputeAndGetCustomerLinkSize(); }

		/// <summary>
		/// Allocates a 2048-character StringBuilder, passes 2048 as its size and returns whatever
		/// text native code left in it. The ResponseValue is not passed on, so a caller that needs
		/// the status uses the three-argument overload with its own buffer.
		/// </summary>
		public static string GetCustomerCareLink(bool userIsBanned)
		{
			Bridge.PrintLog("OnlineFramework: In function GetCustomerCareLink from OF api.");
			var _msg = new StringBuilder (2048);
			OnlineFramework.GetCustomerCareLink(userIsBanned, _msg, 2048u);
			return _msg.ToString();
		}


		/// <summary>
		/// Sequential layout keeps the fields in declaration order when an instance is marshaled.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential)]
		public class PrivacyPolicyData
		{
			public bool isCached;
			public uint age;
			public string country;
			public string privacyPolicyRawAnswer;
			public bool isBeforeGDPRUser;
		}

		/// <summary>
		/// A delegate held in this static field stays reachable for the garbage collector until the
		/// field is overwritten or cleared.
		/// </summary>
		internal static OnlineFramework.OF_GetPrivacyPolicyCallback s_delegate_GetPrivacyPolicy;

		public delegate void OF_GetPrivacyPolicyCallback(int responseCode, OnlineFramework.PrivacyPolicyData responseData);

		public delegate void OF_PrivacyPolicyCallback(int status, string privacyData);
		
		public enum Error
		{
			E_SUCCESS = 0,
			E_NOT_INITIALIZED,
			E_ALREADY_INITIALIZED,
			E_ALREADY_RESUMED,
			E_ALREADY_PAUSED
		}
		
		public enum ConnectivityStatus
		{
			SUCCESS,
			FAIL,
			DEV
		};

		public enum ConnectivityType
		{
			LOGIN_TRACKER,
			SINGLE_PLAYER_DISCONECTS,
			MULTIPLAYER_DISCONNECTS,
			CHAT,
			SHOP,
			MATCHMAKING,
			MATCHMAKING_TIME,
			CUSTOM_1,
			CUSTOM_2,
			/// <summary>
			/// Takes the value 9, one more than CUSTOM_2, which equals the count of members
			/// declared before it.
			/// </summary>
			NUMBER_OR_ELEMENTS
		};

		public enum DataVisibility
		{
			VISIBILITY_PRIVATE,
			VISIBILITY_PUBLIC_READ,
			VISIBILITY_PUBLIC_WRITE,
			VISIBILITY_RESTRICTED,
			VISIBILITY_NONE
		};

		/// <summary>
		/// Values are explicit, so comparisons must use these numbers rather than member positions;
		/// default(GENDER) is 0, which is UNSPECIFIED.
		/// </summary>
		public enum GENDER
		{
		   UNSPECIFIED = 0,
		   DECLINED = 214607,
		   MALE = 212301,
		   FEMALE = 212302
		}

		public enum GaiaModuleError
		{
		   OPERATION_SUCCESSFULL = 0,
		   COULD_NOT_GET_CONFIG = 1,
		   ENCRYPTION_FAILED = 2,
		   DECRYPTION_FAILED = 3,
		   MD5_CHECK_FAILED = 4,
		   FAILED_TO_READ_FILE = 5,
		   FAILED_TO_WRITE_FILE = 6,
		   NO_FILE = 7,
		   NO_CONFIG_CHANGES = 8,
		   UPDATED_CONFIGS = 9,
		   NO_CONFIG_TABLE = 10,
		   DOWNLOAD_DID_NOT_FINISH = 11,
		   NO_CONFIG = 12,
		   FAILED_TO_REFRESH_OFFLINE_ITEMS_LIB = 13,
		   COULD_NOT_INIT_LOCAL_DATA = 14,
		   JSON_PARSE_FAILED = 15,
		   FAILED_TO_GET_PLATFORM = 16,
		   GAIA_INSTANCE_EXPIRED = 17,
		   GLADS_INSTANCE_EXPIRED = 18,
		   GAIA_NOT_INITIALIZED = 19,
		   GAIA_CUSTOM_ERROR = 20,
		   INVALID_SERVER_TIME_STAMP = 21,
		   INVALID_TIME_STAMP = 22,
		   BAD_PARAMETERS_IN_FUNCTION_CALL = 23,
		   NOT_INITIALIZED = 24,
		   INSTANCE_EXPIRED = 25,
		   FAILED_TO_SET_PROFILE_FIELD = 26,
		   PROFILE_NOT_INITIALIZED = 27,
		   PROFILE_FIELD_NOT_FOUND = 28,
		   INVALID_FORMAT_SERVER_SAVE = 29,
		   AGE_NOT_SET = 30,
		   INVALID_FORMAT_FILE_SAVE = 31,
		   GENDER_NOT_SET = 32,
		   INVALID_PARAMETER = 33,
		   COULD_NOT_ACCESS_FILE = 34,
		   INVALID_JSON_DATA = 35,
		   FAILED_TO_PARSE_JSON = 36,
		   FAILED_TO_ENCRYPT_DATA = 37,
		   FAILED_TO_DECRYPT_DATA = 38,
		   FAILED_TO_ENCODE_DATA = 39,
		   FAILED_TO_DECODE_DATA = 40,
		   /// <summary>
		   /// Numbering runs 0 to 40 without gaps and then jumps to 304 and 305, so a range check
		   /// such as value &lt;= 40 misses the last two members.
		   /// </summary>
		   CLIENT_CONFIG_NOT_CHANGED = 304,
		   HESTIA_REACHED_NEVERENDING_CONFIG = 305
		}
		
		public enum InternalErrorCode
		{
			SUCCESS,
			ERROR_INTERACTING_WITH_FS,
			ERROR_PLATFORM_EXPIRED,
			ERROR_FILE_NOT_PRESENT,
			NOTIFICATION_STATUS_CHANGED,
			NOTIFICATION_STATUS_UNCHANGED,
			FEATURE_DISABLED,
		   	NOT_AVAILABLE_ON_PLATFORM
		};

		/// <summary>
		/// Only the first and last members are explicit, and the two between them follow by
		/// increment: LOCAL_NOTIFICATIONS is 264306 and URL_INTERACTION is 264307. These values do
		/// not match the 0-based NotificationsBase.LaunchResumeType.
		/// </summary>
		public enum LaunchResumeType
		{
			ONLINE_NOTIFICATION = 264305,
			LOCAL_NOTIFICATIONS,
			URL_INTERACTION,
			SHORTCUT_NOTIFICATION = 360271
		}
		public enum PrivacyErrorCodes
		{
			OPERATION_SUCCESS,
			FAIL_WRITING_FILE,
			FAIL_READING_FILE,
			OPERATION_ALREADY_IN_PROGRESS,
			NO_REQUEST_PLACED,
			FAILED_REQUEST_LOCAL,
			FAILED_REQUEST_GAIA,
			FAILED_BAD_RESPONSE,
			MEMBER_NOT_FOUND,
			PLATFORM_POINTER_INVALID,
			OPERATION_CANCELED_EXITING,
			INVALID_COUNTRY_CODE
		};

		public enum TRAKING_EVENTS
		{
			EVENT_USER_DEMOGRAPHICS = 187101,
			EVENT_SEARCH_ADS = 258948
		}

		public class CreateTransferCodeStatus
		{
			public enum Statuses
			{
				SUCCESS,
				OPERATION_IN_PROGRESS,
				FAILURE,
				HANDOVER_CODE_DISABLED
			};
		}

		/// <summary>
		/// HANDOVER_CODE_DISABLED is 4 here but 3 in CreateTransferCodeStatus.Statuses, because
		/// EMPTY_TRANSFER_CODE sits before it, so the two enums cannot be cast into each other by
		/// number.
		/// </summary>
		public class UseTransfeCodeStatus
		{
			public enum Statuses
			{
				SUCCESS,
				OPERATION_IN_PROGRESS,
				FAILURE,
				EMPTY_TRANSFER_CODE,
				HANDOVER_CODE_DISABLED
			};
		}

		/// <summary>
		/// No member has the value 0, so default(hestiaConfigType), which is what an unset field of
		/// this type holds, names no member; CACHED_CONFIG follows DEFAULT_CONFIG as 2.
		/// </summary>
		public enum hestiaConfigType
		{
			CONFIG_UNDEFINED = -1,
			DEFAULT_CONFIG = 1,
			CACHED_CONFIG
		};

		/// <summary>
		/// Same numbering as hestiaConfigType: -1, then 1 and 2, leaving 0 unnamed.
		/// </summary>
		public enum refreshLocation
		{
			LOCATION_UNDEFINED = -1,
			REFRESH_FROM_INIT = 1,
			REFRESH_FROM_DISPATCH
		};
	}
}
