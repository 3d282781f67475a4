/*
 * Wraps the NativeAtlas compliance functions: restrictions by age, gender and country,
 * registration, parental consent request and check, and identity lookup. Each public entry method
 * saves the caller's callback in a static slot, one for restrictions and one for identity, then
 * passes a fixed internal delegate to native code. When native code responds, the
 * MonoPInvokeCallback-marked static method forwards the result to whatever callback the slot holds
 * at that moment. The nested Restrictions and Identity classes give shapes for parsing the JSON
 * strings delivered to those callbacks with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using MonoTouch;

namespace atlas
{
	public class Compliancy
	{

		/// <summary>
		/// Returned synchronously by each native call and also passed to the callbacks. Zero is
		/// success.
		/// </summary>
		public enum CompliancyErrors
		{
			OPERATION_SUCCESS = 0,
			OPERATION_ALREADY_IN_PROGRESS = 1,
			INTERNAL_LIB_ERROR = 2,
			JANUS_SERVER_ERROR = 3,
			ECOM_SERVER_ERROR = 4,
			PARENT_CONSENT_PARAM_ISSUE = 5,
			PARENT_CONSENT_WRONG_PARENT_INFO = 6,
			NO_CALLBACK = 7,
			INVALID_GAIA_POINTER = 8,
			INVALID_COUNTRY_CODE = 9,
			INVALID_AGE = 10,
			INVALID_USER_NAME = 11,
			INVALID_USER_PHONE = 12,
			INVALID_USER_NATIONALID = 13,
			INVALID_PARENT_NAME = 14,
			INVALID_PARENT_PHONE = 15,
		};

		/// <summary>
		/// Passed to ATLAS_CompliancyRequestRestrictions as its enum value, so the explicit numbers
		/// must match the native side.
		/// </summary>
		public enum GENDER
		{
			UNSPECIFIED = 0,
			DECLINED = 1,
			MALE = 2,
			FEMALE = 3
		};

		/// <summary>
		/// UNKNOWN and MIN share -1, so Enum.ToString and Enum.Parse cannot tell them apart.
		/// </summary>
		public enum AGE
		{
			UNKNOWN = -1,
			NOT_COMPLIANT = 0,
			MAX = 200,
			MIN = -1
		};

		/// <summary>
		/// Values run consecutively from 0 to 22. Nothing in this class maps the string name of a
		/// Restriction onto these members.
		/// </summary>
		public enum RESTRICTIONS_ENUM
		{
			REQUIRE_AGE_GATE = 0,
			REQUIRE_AGE_DISCLAIMER = 1,
			FORBID_ACCESS = 2,
			FORBID_REMOTE_NOTIFICATIONS = 3,
			FORBID_LOCAL_NOTIFICATIONS = 4,
			FORBID_PURCHASE_INCENTIVES = 5,
			FORBID_MEMBERSHIP_PURCHASE = 6,
			FORBID_PERCENT_FREE_IAP = 7,
			REQUIRE_CURRENCY_TUTORIAL = 8,
			FORBID_PUBLIC_PERSONAL_INFO = 9,
			FORBID_CHAT = 10,
			FORBID_SOCIAL_FEATURES = 11,
			FORBID_PERSONAL_DATA_TRACKING = 12,
			REQUIRE_REAL_ID_REGISTRATION = 13,
			FORBID_UNREGISTERED_ACCESS_AFTER_PERIOD = 14,
			FORBID_UNREGISTERED_IAP = 15,
			REQUIRE_PARENTAL_APPROVAL = 16,
			CHECK_PARENTAL_CONSENT = 17,
			STANDARD_PARENTAL_INFO = 18,
			SPECIFIC_PARENTAL_INFO = 19,
			FORBID_GATCHA_DIRECT_SALE = 20,
			FORBID_SHOP_PROMOS = 21,
			UNKNOWN_RESTRICTION = 22
		};

		/// <summary>
		/// Json.NET fills text and name from matching JSON keys; a missing key leaves the property
		/// null.
		/// </summary>
		[Serializable()]
		public class Restriction
		{
			public string text { get; set; }

			public string name { get; set; }
		};

		[Serializable()]
		public class Restrictions
		{
			// Use JsonConvert.DeserializeObject<Restrictions>(json_string); to deserialize a string to a Restrictions object
			public Restriction[] restrictions;
			public static Restrictions CreateFromJSON(string json)
			{
				// Throws JsonReaderException on malformed JSON. It returns null when the input is
				// the JSON literal null.
				return JsonConvert.DeserializeObject<Restrictions>(json);
			}
		};

		/// <summary>
		/// Filled from JSON keys of the same names. A missing int or bool key leaves 0 or false,
		/// and the dates stay as unparsed strings.
		/// </summary>
		[Serializable()]
		public class Identity
		{
			public string name { get; set; }

			public string mobile { get; set; }

			public string country { get; set; }

			public string language { get; set; }

			public string first_login { get; set; }

			public bool registered { get; set; }

			public bool parent_consent { get; set; }

			public int parent_consent_ext { get; set; }

			public string birthDate { get; set; }

			public int age { get; set; }
		};

		/// <summary>
		/// restrictionsJson is the form Restrictions.CreateFromJSON reads; rawResponse carries the
		/// unprocessed native reply.
		/// </summary>
		public delegate void Compliancy_RestrictionsCallback(CompliancyErrors resultCode, string restrictionsJson, string rawResponse);

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern CompliancyErrors ATLAS_CompliancyRequestRestrictions(int age, GENDER gender, string country, Compliancy_RestrictionsCallback cb);

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern CompliancyErrors ATLAS_CompliancyRegistration(string name, string phone, string nationalID, Compliancy_RestrictionsCallback cb);	

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern CompliancyErrors ATLAS_CompliancyRequestParentalConsent(string parentName, string parentPhone, Compliancy_RestrictionsCallback cb);

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern CompliancyErrors ATLAS_CompliancyCheckParentalConsent(Compliancy_RestrictionsCallback cb);

		public delegate void Compliancy_IdentityCallback(CompliancyErrors resultCode, string identity);

		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		static extern CompliancyErrors ATLAS_CompliancyGetIdentity(Compliancy_IdentityCallback cb);

		/// <summary>
		/// Saves cb, then routes the native response through the shared internal delegate, which
		/// forwards to the saved cb.
		/// </summary>
		public static CompliancyErrors RequestRestrictions(int age, GENDER gender, string country, Compliancy_RestrictionsCallback cb)
		{
			s_delegate_Restrictions = cb;
			return CompliancyRequestRestrictions(age, gender, country, s_compliancyInternalCallback);
		}

		public static CompliancyErrors Registration(string name, string phone, string nationalID, Compliancy_RestrictionsCallback cb)
		{
			s_delegate_Restrictions = cb;
			Marshal.StringToHGlobalUni(name);
			return CompliancyRegistration(name, phone, nationalID, s_compliancyInternalCallback);
		}

		/// <summary>
		/// Uses the same restrictions slot as the other three restriction calls.
		/// </summary>
		public static CompliancyErrors RequestParentalConsent(string parentName, string parentPhone, Compliancy_RestrictionsCallback cb)
		{
			s_delegate_Restrictions = cb;
			Marshal.StringToHGlobalUni(parentName);
			return CompliancyRequestParentalConsent(parentName, parentPhone, s_compliancyInternalCallback);
		}

		public static CompliancyErrors CheckParentalConsent(Compliancy_RestrictionsCallback cb)
		{
			s_delegate_Restrictions = cb;
			return CompliancyCheckParentalConsent(s_compliancyInternalCallback);
		}

		public static CompliancyErrors GetIdentity(Compliancy_IdentityCallback cb)
		{
			s_delegate_Identity = cb;
			// One static delegate is passed on every call, so it stays referenced while native
			// code holds its pointer.
			return CompliancyGetIdentity(s_compliancyInternalIdentityCallback);
		}

		/// <summary>
		/// Created once at type initialization and passed on every restrictions call, so native
		/// code always receives the same delegate.
		/// </summary>
		private static Compliancy_RestrictionsCallback s_compliancyInternalCallback = new Compliancy_RestrictionsCallback(CompliancyInternalCallback);

		private static Compliancy_IdentityCallback s_compliancyInternalIdentityCallback = new Compliancy_IdentityCallback(CompliancyInternalIdentityCallback);

		/// <summary>
		/// Shared by RequestRestrictions, Registration, RequestParentalConsent and
		/// CheckParentalConsent. If a second call starts before the first response arrives, both
		/// responses reach the second caller's callback.
		/// </summary>
		internal static Compliancy_RestrictionsCallback s_delegate_Restrictions = null;

		internal static Compliancy_IdentityCallback s_delegate_Identity = null;

		/// <summary>
		/// Callable directly with any delegate, bypassing the forwarding slot; the field keeps that
		/// delegate referenced for native code.
		/// </summary>
		public static CompliancyErrors CompliancyRequestRestrictions (int age, GENDER gender, string country, Compliancy_RestrictionsCallback cb)
		{
			s_CompliancyRequestRestrictionsDelegate = cb;
			return ATLAS_CompliancyRequestRestrictions(age, gender, country, cb);
		}

		public static CompliancyErrors CompliancyRegistration(string name, string phone, string nationalID, Compliancy_RestrictionsCallback cb)
		{
			s_CompliancyRegistrationDelegate = cb;
			return ATLAS_CompliancyRegistration(name, phone, nationalID, cb);
		}

		public static CompliancyErrors CompliancyRequestParentalConsent(string parentName, string parentPhone, Compliancy_RestrictionsCallback cb)
		{
			s_CompliancyRequestParentalConsentDelegate = cb;
			return ATLAS_CompliancyRequestParentalConsent(parentName, parentPhone, cb);
		}

		public static CompliancyErrors CompliancyCheckParentalConsent(Compliancy_RestrictionsCallback cb)
		{
			s_CompliancyCheckParentalConsentDelegate = cb;
			return ATLAS_CompliancyCheckParentalConsent(cb);
		}

		public static CompliancyErrors CompliancyGetIdentity(Compliancy_IdentityCallback cb)
		{
			s_CompliancyGetIdentityDelegate = cb;
			return ATLAS_CompliancyGetIdentity(cb);
		}

		/// <summary>
		/// MonoPInvokeCallback lets the ahead-of-time compiled runtime expose this static method to
		/// native code. A public entry method must have set s_delegate_Restrictions first, or the
		/// call throws NullReferenceException.
		/// </summary>
		[MonoPInvokeCallback(typeof(Compliancy_RestrictionsCallback))]
		public static void CompliancyInternalCallback(CompliancyErrors responseCode, string restrictionsJson, string rawResponse)
		{
			s_delegate_Restrictions(responseCode, restrictionsJson, rawResponse);
		}

		[MonoPInvokeCallback(typeof(Compliancy_IdentityCallback))]
		public static void CompliancyInternalIdentityCallback(CompliancyErrors resultCode, string identity)
		{
			// Needs GetIdentity to have set s_delegate_Identity before native code responds.
			s_delegate_Identity(resultCode, identity);
		}

		/// <summary>
		/// Each holds the last delegate passed to its matching Compliancy* method; they are written
		/// but never read.
		/// </summary>
		static Compliancy_RestrictionsCallback s_CompliancyRequestRestrictionsDelegate = null;
		static Compliancy_RestrictionsCallback s_CompliancyRegistrationDelegate = null;
		static Compliancy_RestrictionsCallback s_CompliancyRequestParentalConsentDelegate = null;
		static Compliancy_RestrictionsCallback s_CompliancyCheckParentalConsentDelegate = null;
		static Compliancy_IdentityCallback s_CompliancyGetIdentityDelegate = null;
	}
}
