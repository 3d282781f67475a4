/*
 * Wraps the NativeAtlas library's in-app purchase entry points as static methods, and declares the
 * JSON data classes and the numeric code enums that go with them. Each public method forwards to a
 * Cdecl P/Invoke import and returns the native result as is. There are two exceptions: GetIAPData
 * re-marshals the text it receives, and GetAppVersion copies a native string. Native code calls
 * back through the delegates given to the two Register methods, and each of those methods also
 * keeps its delegate in a static field. Item data arrives as JSON and is turned into the nested
 * classes by ItemsData.CreateFromJSON. The enums only name integer values; nothing in this class
 * converts results into them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Ixtarex.Engine;

namespace atlas {
	public class IAPManager {
		/// <summary>
		/// Has the same parameter list as IAP_TransactionCompletedCallback, except that its first
		/// string is explicitly marshalled as an ANSI char pointer; the registration methods here
		/// use IAP_TransactionCompletedCallback, not this type.
		/// </summary>
		public delegate void CallbackDelegate_TransactionCompleted([MarshalAs(UnmanagedType.LPStr)] string items, int result, string resultMessage, string transactionJson, string userJson);
		public delegate void IAP_StoreRefreshedCallback(bool status);
		public delegate void IAP_TransactionCompletedCallback(string storeItemsJson, int transactionResult, string transactionMessage, string transactionJson, string userJson);

		internal static IAP_TransactionCompletedCallback s_transactionCompletedCallback;

		/// <summary>
		/// The static reference keeps the delegate reachable, so the garbage collector cannot
		/// reclaim it while native code still holds the function pointer the marshaller made for
		/// it; each new registration replaces the stored delegate.
		/// </summary>
		private static IAP_TransactionCompletedCallback s_RegisterTransactionCompletedCallbackDelegate;
		/// <summary>
		/// Plays the same rooting role as the field above, for the store-refreshed callback.
		/// </summary>
		private static IAP_StoreRefreshedCallback s_RegisterStoreRefreshedCallbackDelegate;

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterTransactionCompletedCallback(IAP_TransactionCompletedCallback cb);
		/// <summary>
		/// Stores cb before the native call so it is already rooted if the native side invokes it
		/// right away; a null cb is stored as null and forwarded as a null pointer.
		/// </summary>
		public static ResponseValue RegisterTransactionCompletedCallback(IAP_TransactionCompletedCallback cb) {
			s_RegisterTransactionCompletedCallbackDelegate = cb;
			return ATLAS_RegisterTransactionCompletedCallback(cb);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterStoreRefreshedCallback(IAP_StoreRefreshedCallback cb);
		public static ResponseValue RegisterStoreRefreshedCallback(IAP_StoreRefreshedCallback cb) {
			s_RegisterStoreRefreshedCallbackDelegate = cb;
			return ATLAS_RegisterStoreRefreshedCallback(cb);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ATLAS_ComputeAndGetIAPDataSize();
		/// <summary>
		/// Passes the native int back as is, with no mapping to ErrorsCodes.
		/// </summary>
		public static int ComputeAndGetIAPDataSize() {
			return ATLAS_ComputeAndGetIAPDataSize();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ATLAS_GetIAPData([MarshalAs(UnmanagedType.LPStr)] StringBuilder data, uint size);
		/// <summary>
		/// Fills data through the native call, then rewrites its text through a second marshalling
		/// step, so data ends up holding only the re-read string. The int from the native call is
		/// returned untouched, so the caller must read status from the return value and text from
		/// data.
		/// </summary>
		public static int GetIAPData([MarshalAs(UnmanagedType.LPStr)] StringBuilder data, uint size) {
			var returnValue = ATLAS_GetIAPData(data, size);

			// The builder's text arrived through LPStr marshalling; writing it back as ANSI bytes
			// into unmanaged memory gives the marshaler below a native string pointer to read
			// again.
			var string_ptr = Marshal.StringToHGlobalAnsi(data.ToString());
			// Clearing before Append leaves the builder holding the re-read text alone, rather
			// than the raw text followed by it.
			data.Clear();
			// Passes "empty" as the cookie to GetInstance; the cast assumes MarshalNativeToManaged
			// yields a string.
			data.Append((string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(string_ptr));

			return returnValue;
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_SetIAPFakeDataPath(string sb);
		/// <summary>
		/// The path goes to native code as a char pointer under default ANSI string marshalling.
		/// </summary>
		public static ResponseValue SetIAPFakeDataPath(string sb) {
			return ATLAS_SetIAPFakeDataPath(sb);
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ATLAS_IAPBuy(string id, string userJson);
		/// <summary>
		/// id and userJson are marshalled as ANSI strings; the int result is returned exactly as
		/// native code produced it.
		/// </summary>
		public static int IAPBuy(string id, string userJson) {
			return ATLAS_IAPBuy(id, userJson);
		}
		
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ATLAS_RestorePurchases();
		public static int RestorePurchases() {
			return ATLAS_RestorePurchases();
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ATLAS_GetAppVersion();
		/// <summary>
		/// PtrToStringAnsi copies the characters into a new managed string, or returns null if the
		/// pointer is zero; nothing here releases the native buffer.
		/// </summary>
		public static string GetAppVersion() {
			return Marshal.PtrToStringAnsi(ATLAS_GetAppVersion());
		}

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ATLAS_CheckIfLimitationsActive();
		/// <summary>
		/// The U1 return attribute on the import reads the native result as a single byte, where
		/// default bool marshalling would read four bytes.
		/// </summary>
		public static bool CheckIfLimitationsActive() {
			return ATLAS_CheckIfLimitationsActive();
		}

		#region Classes from 'IAPManager/Utils/IAPManager.cs'
		#region Classes from 'IAPManager/Utils/Dto.cs'
		/// <summary>
		/// Root of the item-list JSON; Newtonsoft fills the items array with Item objects by
		/// matching JSON property names to the public field names.
		/// </summary>
		[Serializable]
		public class ItemsData {
		    public Item[] items;
		    
		    /// <summary>
		    /// Returns null when json is the literal null and throws on malformed text; JSON
		    /// properties with no matching field are ignored.
		    /// </summary>
		    public static ItemsData CreateFromJSON(string json){
		        return Newtonsoft.Json.JsonConvert.DeserializeObject<ItemsData>(json);
		    }
		}
		
		/// <summary>
		/// Deserialization target for a transaction object; any field absent from the JSON keeps
		/// its default, that is null, 0 or false.
		/// </summary>
		[Serializable]
		public class Transaction {
		    public string app_receipt;
		    public int error;
		    public string error_message;
		    /// <summary>
		    /// item holds a whole nested Item object while item_id is a separate string, and JSON
		    /// can fill either one without the other.
		    /// </summary>
		    public Item item;
		    public string item_id;
		    public string original_transaction_identifier;
		    public string transaction_identifier;
		    public int transaction_state;
		    public int payment_state;
		    public int process_count;
		    public bool redeem;
		    public bool restore;
		    public string store_certificate;
		    public bool subscription;
		    public string timestamp;
		    public string transaction_date;
		    public string transaction_id;
		    public string transaction_receipt;
		}
		
		/// <summary>
		/// This class's string field named item is distinct from Transaction.item, which is an
		/// Item. bundle holds BundleItem entries and billing_methods holds BillingMethod entries.
		/// </summary>
		[Serializable]
		public class Item {
		    public BillingMethod[] billing_methods;
		    public string _id;
		    public int cid;
		    public string description;
		    public string entry_id;
		    public string group;
		    public bool hidden;
		    public string icon;
		    public string item;
		    public string locale;
		    public string name;
		    public int sku;
		    public string tier;
		    public int quantity;
		    public int replaced_quantity;
		    /// <summary>
		    /// Stays null when the JSON has no bundle key, so callers should check before
		    /// iterating.
		    /// </summary>
		    public BundleItem[] bundle;
		}
		
		[Serializable]
		public class BundleItem {
		    public string item;
		    public int replaced_quantity;
		    public int quantity;
		}
		
		/// <summary>
		/// price and replaced_price are doubles, while display_price and replaced_display_price are
		/// separate strings; nothing here keeps the numeric and display forms consistent.
		/// </summary>
		[Serializable]
		public class BillingMethod {
		    public string content_id;
		    public string currency;
		    public string currency_symbol;
		    public string display_price;
		    public string replaced_display_price;
		    public string name;
		    public double price;
		    public double replaced_price;
		    public string type;
		}
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/Utils/IAPDefines.h'
		/// <summary>
		/// Values are grouped by base: 500 starts one family and 1000 another, and each operation
		/// is numbered just after its base, as OP_IAPW8UTILS_INITIALIZE is 501. The entries from
		/// 1008 to 1014 continue the numbering of the 1000 family.
		/// </summary>
		public enum OpCodes {
			UNKNOWN_OPERATION						= -1,
			OP_UNDEFINED							= 0,
			
			IAPW8UTILS_OPERATION					= 500,
			OP_IAPW8UTILS_INITIALIZE				= 501,
			OP_IAPW8UTILS_GET_SERVER_TIMESTAMP		= 502,
			
			CC_OPERATION							= 1000,
			OP_CC_LOGIN								= 1001,
			OP_CC_USER_BILL							= 1002,
			OP_CC_NEW_USER_BILL						= 1003,
			OP_CC_SINGLE_BILL						= 1004,
			OP_CC_FORGOTPW							= 1005,
			OP_CC_CHECKEMAIL						= 1006,
			OP_CC_ADD_CARD_BILL						= 1007,
			
			OP_RESTORE_TRANSACTION					= 1008, 
			OP_GET_SERVER_TIME						= 1009, 
			OP_WAP_VALIDATION						= 1010, 
			OP_GET_SMS_CHECK_PURCHASE   			= 1011,
			OP_GET_SMS_CONFIRM_BILLING    			= 1012,
			OP_GET_SIM_COUNTRY_OPERATOR				= 1013,
			OP_GET_SUPPORT_PSMS_COUNTRY				= 1014,								
		}
		
		/// <summary>
		/// FAILED_TO_ENCODE_DATA and INITIALIZE_ALREADY_RUNNING both equal -21, so a raw -21 cannot
		/// be told apart by casting and Enum.ToString returns only one of the two names. The list
		/// is not sorted, so search it for clashes before adding a value.
		/// </summary>
		public enum ErrorsCodes {
			OPERATION_SUCCESSFULL					= 0,
			FAILED_TO_INIT_SERVICE					= -1,
			BAD_SERVICE_NAME						= -3,
			SERVICE_REQUEST_CANCELED				= 606,
			URLREQUEST_ENDED_SUCCESFULLY			= 200,
			RESOURCE_NOT_FOUND						= 404,
			REQUEST_TIMEOUT							= 408,
			FAILED_TO_ENCODE_DATA					= -21,
			FAILED_TO_DECODE_DATA					= -22,
			THREAD_ALREADY_RUNNING					= -12,
			COULD_NOT_ACCESS_FILE					= -13,
			FILE_RENAME_FAILED						= -14,
			ETAG_DOESNT_MATCH						= 412,
			ETAG_NOT_FOUND							= 413,
			RESOURCE_NOT_MODIFIED					= 304,
			CRC_CHECK_FAILED						= -15,
			FAILED_TO_CREATE_THREAD					= -18,
			IAP_NOT_INITIALIZED						= -19,
			BAD_PARAMETERS_IN_FUNCTION_CALL			= -20,
			INITIALIZE_ALREADY_RUNNING				= -21,
			UNKNOWN_CONNECTION_ERROR				= -220,
			SERVER_INTERNAL_ERROR 					= 500,
			
			CC_NO_CREDIT_CARD_BILLING_AVAILABLE		= 900,
			CC_SERVER_RESULT_FAILURE				= 901,
			CC_SERVER_RESULT_BAD_RESPONSE			= 902,
			CC_INVALID_EMAIL_PASSWORD				= 903,
			CC_USER_LOGGED_BUT_NO_CC_FOUND			= 904,
			CC_EMAIL_ALREADY_REGISTERED 			= 905,
			CC_USER_NAME_TAKEN						= 906,
			CC_PASSWORD_INVALID						= 907,
			CC_MALFORMED_EMAIL_ADDRESS				= 908,
			CC_MSISDN_OR_EMAIL_NOT_DEFINED			= 909,
			CC_INVALID_COUNTRY						= 910,
			CC_INVALID_NICKNAME						= 911,
			CC_INVALID_CC_NUMBER					= 912,
			CC_INVALID_CC_EXP_DATE					= 913,
			CC_INVALID_CC_SEC_CODE					= 914,
			CC_EMAIL_EXIST_WITH_CC_ADDED			= 915,
			CC_EMAIL_EXIST_WITH_NO_CC_ADDED			= 916,
			CC_USER_INFO_CANNOT_BE_FOUND			= 917,
			
			/// <summary>
			/// These 1000 to 1006 values match IAPW8Utils.ErrorCodes name for name, but this enum
			/// has no 1007.
			/// </summary>
			CP_SECURITY_CHECK_FAILED 				= 1000,
			CP_UNKNOWN_REQUEST						= 1001,
			CP_OBB_NOTIFICATION_FAILED 				= 1002,
			CP_GGI_MISSING							= 1003,
			CP_ACCOUNT_NUMBER_MISSING 				= 1004,
			CP_INVALID_CONTENT						= 1005,
			CP_VERIFICATION_FAILED					= 1006
		}
		
		public enum STEAM_ERRORS {
			STEAM_USER_CANCELED_PURCHASE			= -7000,
			NOT_STEAM_BILLING_SERVICE				= -7001,
			INVALID_ORDER_ID						= -7002,
			INVALID_TRANSACTION_ID					= -7003,
			CALLBACK_PURCHASE_ERROR					= -7004,
			INVALID_VALIDATION						= -7005,
		}
		
		public enum STEAM_CALLBACK_RESPONSE {
			USER_CANCELED_PURCHASE					= 0,
			USER_AUTORIZE_PURCHASE					= 1,
		}
		
		public enum CancelRequestType {
			CURRENT_REQUEST							= 0,
			ALL_REQUESTS							= 1
		}
		
		public enum BillingTypes {
			WS_BILLING_TYPE							= 0,
			WAP_OTHER_BILLING_TYPE					= 1,
			WAP_BILLING_TYPE						= 2,
			SMS_BILLING_TYPE						= 3,
			XBL_BILLING_TYPE						= 4
		}
		
		/// <summary>
		/// With no explicit values, FATAL is 0 and VERBOSE is 5, which makes IAP_LOG_TYPE_NUM equal
		/// to 6, the number of real levels.
		/// </summary>
		public enum IAPLogLevelType {
		  IAP_LOG_TYPE_FATAL,
		  IAP_LOG_TYPE_ERROR,
		  IAP_LOG_TYPE_WARNING,
		  IAP_LOG_TYPE_INFO,
		  IAP_LOG_TYPE_DEBUG,
		  IAP_LOG_TYPE_VERBOSE,
		  IAP_LOG_TYPE_NUM
		}

		/// <summary>
		/// Numbering starts at 1, so SEND through INFO run from 1 to 4 and IAP_LOG_STATUS_NUM is 5,
		/// one more than the number of statuses.
		/// </summary>
		public enum IAPLogStatus {
			IAP_LOG_STATUS_SEND = 1,
			IAP_LOG_STATUS_RECEIVE,
			IAP_LOG_STATUS_ERROR,
			IAP_LOG_STATUS_INFO,
			IAP_LOG_STATUS_NUM
		}
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/Utils/IAPW8Utils.h'	
		/// <summary>
		/// ErrorCodes repeats several ErrorsCodes values under the same names but is a separate
		/// type, so converting between the two needs a cast through int; OPERATION_PENDING = 1007
		/// has no counterpart in ErrorsCodes.
		/// </summary>
		public class IAPW8Utils {
			public enum ErrorCodes
			{
				CRC_CHECK_FAILED = -15,
				OPERATION_SUCCESSFULL = 0,
				CC_SERVER_RESULT_FAILURE = 901,
				CC_SERVER_RESULT_BAD_RESPONSE = 902,
				CP_SECURITY_CHECK_FAILED = 1000,
				CP_UNKNOWN_REQUEST = 1001,
				CP_OBB_NOTIFICATION_FAILED = 1002,
				CP_GGI_MISSING = 1003,
				CP_ACCOUNT_NUMBER_MISSING = 1004,
				CP_INVALID_CONTENT = 1005,
				CP_VERIFICATION_FAILED = 1006,
				OPERATION_PENDING = 1007
			}
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/Utils/ItemManager.h'
		/// <summary>
		/// ItemManager.State and TransactionManager.State use identical numbers from -1 to 2 but
		/// are distinct types, so one cannot be assigned to the other without a cast.
		/// </summary>
		public class ItemManager {
			public enum State {
				S_ERROR				= -1,
				S_IDLE				= 0,
				S_PROCESSING		= 1,
				S_DONE				= 2
			};
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/Utils/TransactionManager.h'
		public class TransactionManager {
			public enum State {
				S_ERROR				= -1,
				S_IDLE				= 0,
				S_PROCESSING		= 1,
				S_DONE				= 2
			};
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/gl/GLShop.h'
		public class WindowsGLShop
		{
			public enum GL_STATES
			{
				INIT,
				PURCHASING_WAP_OTHER,
				PURCHASING_WAP,
				PURCHASE_WAP_OTHER_SUCCESS,
				PURCHASE_WAP_OTHER_FAILED,
				PURCHASE_WAP_CANCELED,
				PURCHASE_SMS,
				PURCHASE_SMS_SUCCESS,
				PURCHASE_SMS_REQUEST_SIM_DATA,
				PURCHASE_SMS_STARTED,
				PURCHASE_SMS_GET_TOKEN_REQUEST,
				PURCHASE_SMS_GET_TOKEN_RESPONSE,
				PURCHASE_SMS_SEND_MO,
				PURCHASE_SMS_INPUT_UNLOCK_CODE,
				PURCHASE_SMS_SEND_CONFIRMATION,
				PURCHASE_SMS_WAIT_CONFIRMATION,
				PURCHASE_SMS_PENDING,
				PURCHASE_SMS_PENDING_DIALOG,
				PURCHASE_SMS_DELETE_PENDING_DIALOG,
				PURCHASE_SMS_SEND_BILLING_CONFIRMATION,
				PURCHASE_SMS_WAIT_BILLING_CONFIRMATION,
				PURCHASE_SMS_FAILED,
				PURCHASE_SMS_FAILED_DIALOG,
				PURCHASE_SMS_CANCELED
			}
	
			/// <summary>
			/// Two numbering schemes share this enum and overlap. The REGISTER_MO values run from 1
			/// to 29 with gaps, while the CHECKBILLING values restart at 0 and count up implicitly.
			/// So CHECKBILLING_NO_SMS_INFO_FOUND_IN_DB is 1, like REGISTER_MO_INVALID_IGP_CODE.
			/// After the jump to 9, CHECKBILLING_ERROR_CONNECTION lands on 13, equal to
			/// REGISTER_MO_DUPLICATE_REQUEST.
			/// </summary>
			public enum GL_ERROR_CODES
			{
				REGISTER_MO_INVALID_IGP_CODE = 1,
				REGISTER_MO_INVALID_GENERATED_CODE = 2,
				REGISTER_MO_INVALID_CONTENT_ID = 3,
				REGISTER_MO_INVALID_PRICE = 4,
				REGISTER_MO_INVALID_MONEY = 5,
				REGISTER_MO_INVALID_PROFILE_ID = 6,
				REGISTER_MO_INVALID_PLATFORM_ID = 7,
				REGISTER_MO_INVALID_LANGUAGE_ID = 8,
				REGISTER_MO_INVALID_GGI = 9,
				REGISTER_MO_INVALID_GL_ACNUM = 10,
				REGISTER_MO_INVALID_DOWNLOAD_CODE = 11,
				REGISTER_MO_INVALID_IMEI = 12,
				REGISTER_MO_DUPLICATE_REQUEST = 13,
				REGISTER_MO_HOURLY_AMMOUNT_LIMIT = 21,
				REGISTER_MO_HOURLY_SUM_LIMIT = 22,
				REGISTER_MO_DIALY_AMOUNT_LIMIT = 23,
				REGISTER_MO_DIALY_SUM_LIMIT = 24,
				REGISTER_MO_WEEKLY_AMOUNT_LIMIT = 25,
				REGISTER_MO_WEEKLY_SUM_LIMIT = 26,
				REGISTER_MO_MONTLY_AMOUNT_LIMIT = 27,
				REGISTER_MO_MONTLY_SUM_LIMIT = 28,
				REGISTER_MO_ERROR_CONNECTION = 29,
		
				CHECKBILLING_UNKNOWN_GENERIC_ERROR = 0,
				CHECKBILLING_NO_SMS_INFO_FOUND_IN_DB,
				CHECKBILLING_PROFILE_NOT_FOUND_IN_DB,
				CHECKBILLING_BILLING_FILE_NOT_SET_IN_PROFILE,
				CHECKBILLING_BILLING_FILE_NOT_FOUND_IN_SERVER,
				CHECKBILLING_SILENT_BILLING_NOT_FOUND_IN_SERVER,
				CHECKBILLING_GGI_NOT_SET_IN_HEADERS = 9,
				CHECKBILLING_ACNUM_NOT_FOUND_IN_HEADERS,
				CHECKBILLING_MSISDN_NOT_FOUND_IN_DB,
				CHECKBILLING_PROFILE_IF_NOT_FOUND_IN_DB,
				CHECKBILLING_ERROR_CONNECTION,
		
				/// <summary>
				/// These negative values sit apart from both positive ranges above.
				/// </summary>
				CANCELED = -4003,
				PSMS_PURCHASE_PENDING = -4200,
				PSMS_MAX_PENDING_TIME_REACHED = -4201,
				PSMS_USER_CANCELED_PENDING = -4202
			}
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/wp8/WP8ShopManager.h'
		public class WP8ShopManager
		{
			/// <summary>
			/// Numbered implicitly from 0, so IAB_STATE_FINALIZE is 12; inserting a member shifts
			/// every later value.
			/// </summary>
			public enum ShopStates
			{
				IAB_STATE_INITIALIZE = 0,
				IAB_STATE_SELECT_OPERATOR,
				IAB_STATE_CHOSSE_PAYMENT,
				IAB_CHANGE_PAYMENT_CONFIRMATION,
				IAB_CHANGE_PAYMENT,
				IAB_STATE_PRE_BUY,
				IAB_STATE_WAP_BILLING,
				IAB_STATE_XLIVE_BILLING,
				IAB_STATE_WS_BILLING,
				IAB_STATE_SMS_BILLING,
				IAB_STATE_PENDING_PURCHASE,
				IAB_STATE_WAITING_FOR_PSMS,
				IAB_STATE_FINALIZE
			}
	
			public enum ShopErrorCodes
			{
				/// <summary>
				/// UKNOWKN shares -6000 with WindowsStoreShop.WS_ERRORS.UNKNOWN.
				/// </summary>
				UKNOWKN = -6000,
				CANCELED = -6010
			}
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/win_store/WindowsStoreGetAppReceipt.h'
		public class WindowsStoreGetAppReceipt
		{
			public enum RECEIPT_STATE
			{
				WAITTING	= -1,
				SUCCESS		= 0
			}
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/win_store/WindowsStoreGetUserWToken.h'
		public class WindowsStoreGetUserWToken
		{
			public enum W_STATE
			{
				WAITTING	= -1,
				SUCCESS		= 0
			}
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'IAPManager/win_store/WindowsStoreShop.h'
		public class WindowsStoreShop
		{
			/// <summary>
			/// INIT is 0 and the later members count up implicitly, ending with RESTORED at 6.
			/// </summary>
			public enum WS_STATES
			{
				INIT = 0,
				GET_MARKET_DATA,
				PURCHASING,
				PURCHASE_SUCCESS,
				PURCHASE_FAILED,
				PURCHASE_CANCELED,
				RESTORED,
			}
	
			public enum WS_ERRORS
			{
				UNKNOWN = -6000,
				ALREADYPURCHASED = -6001,
				NOTFULFILLED = -6002,
				NOTPURCHASED = -6003,
				EMPTY_OR_INVALID_RECEIPT = -6004,
				RECEIPT_HAS_MISSING_PRODUCT_ID = -6005,
				NETWORK_ERROR = -6006,
				SERVER_ERROR = -6007,
				INVALID_ID_ITEM = -6008
			}
		};
		#endregion
		#region Classes/Enums/Interfaces/Structs from 'net-core/IAPManager/BaseServiceManager.h'
		public class BaseServiceManager {
			/// <summary>
			/// Runs from 0 to 6 in the same order as the OP_CC_ entries of OpCodes, whose values
			/// are 1001 to 1007, so index n here and OpCodes 1001 + n carry matching names.
			/// </summary>
			public enum ApiFunctionsDetail
			{
				FUNCTION_CC_LOGIN = 0,
				FUNCTION_CC_USERBILL,
				FUNCTION_CC_NEWUSERBILL,
				FUNCTION_CC_SINGLEBILL,
				FUNCTION_CC_FORGOTPW,
				FUNCTION_CC_CHECKEMAIL,
				FUNCTION_CC_ADDCARDBILL
			};
			/// <summary>
			/// Unlike ItemManager.State, S_ERROR here is 3 rather than -1, because all five members
			/// are numbered implicitly from 0.
			/// </summary>
			public enum State
			{
				S_IDLE,
				S_RUNNING,
				S_DONE,
				S_ERROR,
				S_UNUSED
			};
		};
		#endregion
		#endregion
	}

}
