/*
 * Exposes a native analytics library to managed code through one lazily created instance. The
 * constructor takes the native handle and registers the static completion callback. It then fills
 * the event, parameter and user-property storages with defaults, naming each one by casting its
 * enum value to a single character. LogEvent and SetUserProperty count unique names under their
 * own locks. LogEvent also checks parameters against the registered definition before handing
 * strings to the native side. GetAppInstanceID parks a completion source under a fresh GUID in a
 * static dictionary, and the native callback completes it. Every native call reads the handle
 * through INativeReference.Self, which throws once the handle is zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Firebase;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Linq;
using Ixtarex.Firebase.App;
using Ixtarex.Templates;
using MonoTouch;

namespace Ixtarex.Firebase.Analytics
{
	/// <summary>
	/// Implements INativeReference so the native handle can be read through Self, and IDisposable
	/// so the native object can be destructed. The constructor is private, so Instance is the only
	/// way to obtain an object.
	/// </summary>
	public class FirebaseAnalytics : INativeReference, IDisposable
	{
		#region Constants
		/// <summary>
		/// Built-in event ids. InitDefaultEvents casts each value to char and registers that
		/// one-character string as the event name, so ADD_TO_CART (2) is registered under the
		/// string holding the single character with code 2. Changing a value changes the registered
		/// name, and values must stay distinct for the names to stay distinct.
		/// </summary>
		public enum E_DefaultEvents : sbyte
		{
			ADD_PAYMENT_INFO = 1,
			ADD_TO_CART = 2,
			ADD_TO_WISHLIST = 3,
			APP_OPEN = 4,
			BEGIN_CHECKOUT = 5,
			CAMPAIGN_DETAILS = 6,
			CHECKOUT_PROGRESS = 7,
			EARN_VIRTUAL_CURRENCY = 8,
			ECOMMERCE_PURCHASE = 9,
			GENERATE_LEAD = 10,
			JOIN_GROUP = 11,
			LEVEL_END = 12,
			LEVEL_START = 13,
			LEVEL_UP = 14,
			LOGIN = 15,
			POST_SCORE = 16,
			PRESENT_OFFER = 17,
			PURCHASE_REFUND = 18,
			REMOVE_FROM_CART = 19,
			SEARCH = 20,
			SELECT_CONTENT = 21,
			SET_CHECKOUT_OPTION = 22,
			SHARE = 23,
			SIGN_UP = 24,
			SPEND_VIRTUAL_CURRENCY = 25,
			TUTORIAL_BEGIN = 26,
			TUTORIAL_COMPLETE = 27,
			UNLOCK_ACHIEVEMENT = 28,
			VIEW_ITEM = 29,
			VIEW_ITEM_LIST = 30,
			VIEW_SEARCH_RESULTS = 31,
		}
		/// <summary>
		/// Built-in parameter ids, named the same way: PRICE (37) becomes the character with code
		/// 37. These codes overlap the event codes, so the same one-character string can be both an
		/// event name and a parameter name.
		/// </summary>
		public enum E_DefaultParameters : sbyte
		{
			ACHIEVEMENT_ID = 1,
			ACLID = 2,
			AFFILIATION = 3,
			CAMPAIGN = 4,
			CHARACTER = 5,
			CHECKOUT_OPTION = 6,
			CHECKOUT_STEP = 7,
			CONTENT = 8,
			CONTENT_TYPE = 9,
			COUPON = 10,
			CP1 = 11,
			CREATIVE_NAME = 12,
			CREATIVE_SLOT = 13,
			CURRENCY = 14,
			DESTINATION = 15,
			END_DATE = 16,
			EXTEND_SESSION = 17,
			FLIGHT_NUMBER = 18,
			GROUP_ID = 19,
			INDEX = 20,
			ITEM_BRAND = 21,
			ITEM_CATEGORY= 22,
			ITEM_ID = 23,
			ITEM_LIST = 24,
			ITEM_LOCATION_ID = 25,
			ITEM_NAME = 26,
			ITEM_VARIANT = 27,
			LEVEL = 28,
			LEVEL_NAME = 29,
			LOCATION = 30,
			MEDIUM = 31,
			METHOD= 32,
			NUMBER_OF_NIGHTS = 33,
			NUMBER_OF_PASSENGERS = 34,
			NUMBER_OF_ROOMS = 35,
			ORIGIN = 36,
			PRICE = 37,
			QUANTITY = 38,
			SCORE = 39,
			SEARCH_TERM = 40,
			SHIPPING = 41,
			SOURCE = 42,
			START_DATE = 43,
			SUCCESS = 44,
			TAX = 45,
			TERM = 46,
			TRANSACTION_ID = 47,
			TRAVEL_CLASS = 48,
			VALUE = 49,
			VIRTUAL_CURRENCY_NAME = 50,
		}

		/// <summary>
		/// User-property ids, registered by InitDefaultUserProperty as one-character names from
		/// codes 1 and 2.
		/// </summary>
		public enum E_DefaultUserProperties : sbyte
		{
			ALLOW_AD_PERSONALIZATION_SIGNALS = 1,
			SIGN_UP_METHOD = 2,
		}
		#endregion

		#region Singleton
		/// <summary>
		/// Guards eventLogged. Only the set update and its count check are locked; validation and
		/// the native call run outside the lock.
		/// </summary>
		private readonly object eventMutex = new object();
		/// <summary>
		/// Guards userPropertyLogged in SetUserProperty in the same way.
		/// </summary>
		private readonly object userPropertyMutex = new object();
		/// <summary>
		/// Lazy&lt;T&gt; built from a factory uses its thread-safe mode by default, so the private
		/// constructor runs once even when several threads read Instance for the first time
		/// together.
		/// </summary>
		private static Lazy<FirebaseAnalytics> instance = new Lazy<FirebaseAnalytics>(() => { return new FirebaseAnalytics(); });
		public static FirebaseAnalytics Instance
		{
			get { return instance.Value; }
		}
		#endregion

		#region Members
		/// <summary>
		/// Registry filled with the default parameter and event definitions at construction, and
		/// exposed through EventStorageObject.
		/// </summary>
		private EventStorage eventStorage;
		private UserPropertyStorage userPropertyStorage;

		/// <summary>
		/// Every distinct event name passed to LogEvent, kept to enforce the 500-name limit.
		/// Entries are only added, never removed.
		/// </summary>
		private HashSet<string> eventLogged;
		/// <summary>
		/// Distinct user-property names passed to SetUserProperty, kept for the 25-name limit.
		/// </summary>
		private HashSet<string> userPropertyLogged;
		#endregion

		#region Callback
		/// <summary>
		/// Signature the native side uses to report an app instance id, together with the GUID it
		/// was given.
		/// </summary>
		public delegate void OnGetAppInstanceIDCompleted(string taskGUID, string appInstanceID);
		#endregion

		#region TaskCompletion
		/// <summary>
		/// Pending GetAppInstanceID requests keyed by GUID string. The field is static so the
		/// static callback can reach it, but the instance constructor creates it, so it is null
		/// until Instance is first read.
		/// </summary>
		private static ConcurrentDictionary<string, TaskCompletionSource<string>> taskGuidDict;
		#endregion

		/// <summary>
		/// When false, CloseHandle leaves the native object alone; InitSelf overwrites this value.
		/// </summary>
		private bool autoDestroy = true;

		// PRIVATE ///////////////////////////////////////////////////////
		private FirebaseAnalytics()
		{
			// The native handle is stored first, because every later *_private wrapper reads it
			// through Self.
			InitSelf(GetNativeInstance());
			eventStorage = new EventStorage();
			userPropertyStorage = new UserPropertyStorage();
			eventLogged = new HashSet<string>();
			userPropertyLogged = new HashSet<string>();
			// This must exist before the callback is registered on the next line, because
			// GetAppInstanceIDCompleted looks requests up in it.
			taskGuidDict = new ConcurrentDictionary<string, TaskCompletionSource<string>>();
			SetOnGetAppInstanceIDCompleted(GetAppInstanceIDCompleted);

			// The two storages created above must already exist, since these three calls fill
			// them.
			InitDefaultParameters();
			InitDefaultEvents();
			InitDefaultUserProperty();
		}
		/// <summary>
		/// Starts the shared app manager only when it has no app instance yet. It does not touch
		/// this object's native handle, which the constructor already obtained.
		/// </summary>
		public void Init()
		{
			if (FirebaseAppManager.Instance.AppInstance == null)
			{
				FirebaseAppManager.Instance.Init();
			}
		}

		/// <summary>
		/// Enforces the parameter-count and unique-name limits, checks the parameters against the
		/// definition, then flattens them into one string array for the native call.
		/// </summary>
		public void LogEvent(EventDefinition definition, EventParameter[] parameters)
		{
			// A null array fails here with NullReferenceException; exactly 25 parameters are still
			// allowed.
			if (parameters.Length > 25)
			{
				throw new InvalidOperationException("An event can't have more than 25 unique parameters supplied.");
			}
			lock (eventMutex)
			{
				// The name is added before the check and stays in the set even when validation
				// below fails. Once the set holds 501 names, Count never drops, so every later
				// call throws, including calls that reuse a name already logged.
				eventLogged.Add(definition.Name);
				if (eventLogged.Count > 500)
				{
					throw new InvalidOperationException("Can't log more than 500 unique events per app.");
				}
			}

			// Throws on duplicate names, a missing required parameter or a parameter the
			// definition does not list, before anything reaches native code.
			ValidateParameters(definition, parameters);

			string[] parametersName = parameters.Select((p) => { return p.Name; }).ToArray();
			// Each value is prefixed with a one-character tag made by casting its ValueType to
			// char, so the type travels inside the value string.
			string[] parametersType = parameters.Select((p) => { return ((char)p.ValueType).ToString() + p.Value; }).ToArray();
			// Names and tagged values interleave. For parameters a and b the array is [a.Name,
			// tagA+a.Value, b.Name, tagB+b.Value], with length 4.
			string[] parameterNameValue = new string[parameters.Length * 2];
			for (int i = 0, c = parameters.Length; i < c; ++i)
			{
				parameterNameValue[i * 2] = parametersName[i];
				parameterNameValue[i * 2 + 1] = parametersType[i];
			}
			// The count passed is the number of pairs, not the array length; the 25 limit keeps it
			// well inside short.
			LogEvent_private(definition.Name, parameterNameValue, (short)parameters.Length);
		}
		/// <summary>
		/// Follows the LogEvent pattern: record the name under its own lock, then set the property
		/// natively with the name and value.
		/// </summary>
		public void SetUserProperty(UserProperty userProperty)
		{
			lock (userPropertyMutex)
			{
				userPropertyLogged.Add(userProperty.Name);
				// As with events, the 26th distinct name stays in the set, so from then on every
				// call throws.
				if (userPropertyLogged.Count > 25)
				{
					throw new InvalidOperationException("Can't log more than 25 unique user property per app.");
				}
			}

			SetUserProperty_private(userProperty.Name, userProperty.Value);
		}
		public void SetUserID(string id)
		{
			// A null id throws NullReferenceException here; exactly 256 characters is still
			// accepted.
			if (id.Length > 256)
			{
				throw new InvalidOperationException("UserID can't have more than 256 character !!");
			}
			SetUserId_private(id);
		}
		/// <summary>
		/// screenClassOverride defaults to null and is passed unchanged to the marshaling wrapper.
		/// </summary>
		public void SetCurrentScreen(string screenName, string screenClassOverride = null)
		{
			SetCurrentScreen_private(screenName, screenClassOverride);
		}
		/// <summary>
		/// The returned task completes only when the native callback reports back with the matching
		/// GUID. If it never does, the task stays pending and the entry stays in taskGuidDict.
		/// </summary>
		public Task<string> GetAppInstanceID()
		{
			TaskCompletionSource<string> taskCompletionSource = new TaskCompletionSource<string>();
			string taskGuidString = Guid.NewGuid().ToString();
			// Registered before the native request starts, so even a fast callback finds it.
			taskGuidDict[taskGuidString] = taskCompletionSource;
			// The native request runs on a separate task started with Task.Start. An exception
			// there, such as ObjectDisposedException from Self after Dispose, stays in that task,
			// and the returned task does not complete.
			Task task = new Task(() => { GetAppInstanceId_private(taskGuidString); });
			task.Start();

			return taskCompletionSource.Task;
		}

		/// <summary>
		/// Every needed parameter must be present, and every other supplied parameter must be
		/// optional. Example: ADD_TO_CART with ITEM_ID, ITEM_NAME, ITEM_CATEGORY, QUANTITY and
		/// PRICE passes, because the four needed names are removed and PRICE is optional. Adding
		/// SCORE makes it throw.
		/// </summary>
		private void ValidateParameters(EventDefinition definition, EventParameter[] parameters)
		{
			// ToDictionary throws ArgumentException when two parameters share a name, so
			// duplicates are rejected before any rule is checked.
			Dictionary<string, EventParameter> parameterDictionary = new Dictionary<string, EventParameter>(parameters.ToDictionary((e) => e.Name));

			foreach (string neededParameter in definition.NeededParameters)
			{
				if (!parameterDictionary.ContainsKey(neededParameter))
				{
					throw new InvalidOperationException("Parameter with name : " + neededParameter + " is not present but is required to log this event : " + definition.Name + ".");
				}
				// Removing each matched needed name leaves only the extras for the optional check
				// below.
				parameterDictionary.Remove(neededParameter);
			}
			foreach (string name in parameterDictionary.Keys)
			{
				if (!definition.OptionalParameters.Any((op) => op == name))
				{
					throw new InvalidOperationException("Parameter with name : " + name + " is not an optional parameter in this event : " + definition.Name + ".");
				}
			}
		}
		/// <summary>
		/// Events with no case below (ADD_PAYMENT_INFO, APP_OPEN, TUTORIAL_BEGIN,
		/// TUTORIAL_COMPLETE) are registered with both lists null, and several others set only one
		/// of the two lists.
		/// </summary>
		private void InitDefaultEvents()
		{
			//Default event do store needed parameters and optional parameters.
			foreach (E_DefaultEvents defaultEvent in typeof(E_DefaultEvents).GetEnumValues())
			{
				// Uses the same char-cast naming as the parameters, and the name arrays below are
				// built the same way so they match the names InitDefaultParameters registers.
				string declaredName = ((char)defaultEvent).ToString();
				string[] neededParameters = null;
				string[] optionalParameters = null;
				switch (defaultEvent)
				{
					case E_DefaultEvents.ADD_TO_CART:
						neededParameters = new string[]{
							((char)E_DefaultParameters.ITEM_ID).ToString(),
							((char)E_DefaultParameters.ITEM_NAME).ToString(),
							((char)E_DefaultParameters.ITEM_CATEGORY).ToString(),
							((char)E_DefaultParameters.QUANTITY).ToString()
						};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.PRICE).ToString(),
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.ORIGIN).ToString(),
							((char)E_DefaultParameters.ITEM_LOCATION_ID).ToString(),
							((char)E_DefaultParameters.DESTINATION).ToString(),
							((char)E_DefaultParameters.START_DATE).ToString(),
							((char)E_DefaultParameters.END_DATE).ToString()
						};
						break;
					case E_DefaultEvents.ADD_TO_WISHLIST:
						neededParameters = new string[]{
							((char)E_DefaultParameters.ITEM_ID).ToString(),
							((char)E_DefaultParameters.ITEM_NAME).ToString(),
							((char)E_DefaultParameters.ITEM_CATEGORY).ToString(),
							((char)E_DefaultParameters.QUANTITY).ToString()
						};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.PRICE).ToString(),
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.ITEM_LOCATION_ID).ToString()
						};
						break;
					case E_DefaultEvents.BEGIN_CHECKOUT:
						optionalParameters = new string[] {
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.TRANSACTION_ID).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_NIGHTS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_ROOMS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_PASSENGERS).ToString(),
							((char)E_DefaultParameters.ORIGIN).ToString(),
							((char)E_DefaultParameters.DESTINATION).ToString(),
							((char)E_DefaultParameters.START_DATE).ToString(),
							((char)E_DefaultParameters.END_DATE).ToString(),
							((char)E_DefaultParameters.TRAVEL_CLASS).ToString()
						};
						break;
					case E_DefaultEvents.CAMPAIGN_DETAILS:
						neededParameters = new string[] {
							((char)E_DefaultParameters.SOURCE).ToString(),
							((char)E_DefaultParameters.MEDIUM).ToString(),
							((char)E_DefaultParameters.CAMPAIGN).ToString()
						};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.TERM).ToString(),
							((char)E_DefaultParameters.CONTENT).ToString(),
							((char)E_DefaultParameters.ACLID).ToString(),
							((char)E_DefaultParameters.CP1).ToString()
						};
						break;
					case E_DefaultEvents.CHECKOUT_PROGRESS:
						neededParameters = new string[] {
							((char)E_DefaultParameters.CHECKOUT_STEP).ToString(),
							((char)E_DefaultParameters.CHECKOUT_OPTION).ToString()
						};
						break;
					case E_DefaultEvents.EARN_VIRTUAL_CURRENCY:
						neededParameters = new string[] {
							((char)E_DefaultParameters.VIRTUAL_CURRENCY_NAME).ToString(),
							((char)E_DefaultParameters.VALUE).ToString()
						};
						break;
					case E_DefaultEvents.ECOMMERCE_PURCHASE:
						optionalParameters = new string[] {
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.TRANSACTION_ID).ToString(),
							((char)E_DefaultParameters.TAX).ToString(),
							((char)E_DefaultParameters.SHIPPING).ToString(),
							((char)E_DefaultParameters.COUPON).ToString(),
							((char)E_DefaultParameters.LOCATION).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_NIGHTS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_ROOMS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_PASSENGERS).ToString(),
							((char)E_DefaultParameters.ORIGIN).ToString(),
							((char)E_DefaultParameters.DESTINATION).ToString(),
							((char)E_DefaultParameters.START_DATE).ToString(),
							((char)E_DefaultParameters.END_DATE).ToString(),
							((char)E_DefaultParameters.TRAVEL_CLASS).ToString()
						};
						break;
					case E_DefaultEvents.GENERATE_LEAD:
						optionalParameters = new string[] {
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.VALUE).ToString()
						};
						break;
					case E_DefaultEvents.JOIN_GROUP:
						neededParameters = new string[] { ((char)E_DefaultParameters.GROUP_ID).ToString() };
						break;
					case E_DefaultEvents.LEVEL_END:
						neededParameters = new string[] { ((char)E_DefaultParameters.LEVEL_NAME).ToString() };
						optionalParameters = new string[] { ((char)E_DefaultParameters.SUCCESS).ToString() };
						break;
					case E_DefaultEvents.LEVEL_START:
						neededParameters = new string[] { ((char)E_DefaultParameters.LEVEL_NAME).ToString() };
						break;
					case E_DefaultEvents.LEVEL_UP:
						neededParameters = new string[] { ((char)E_DefaultParameters.LEVEL).ToString() };
						optionalParameters = new string[] { ((char)E_DefaultParameters.CHARACTER).ToString() };
						break;
					case E_DefaultEvents.LOGIN:
						neededParameters = new string[] { ((char)E_DefaultParameters.METHOD).ToString() };
						break;
					case E_DefaultEvents.POST_SCORE:
						neededParameters = new string[] { ((char)E_DefaultParameters.SCORE).ToString() };
						optionalParameters = new string[] {
							((char)E_DefaultParameters.LEVEL).ToString(),
							((char)E_DefaultParameters.CHARACTER).ToString()
						};
						break;
					case E_DefaultEvents.PRESENT_OFFER:
						neededParameters = new string[]{
							((char)E_DefaultParameters.ITEM_ID).ToString(),
							((char)E_DefaultParameters.ITEM_NAME).ToString(),
							((char)E_DefaultParameters.ITEM_CATEGORY).ToString(),
							((char)E_DefaultParameters.QUANTITY).ToString()
						};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.PRICE).ToString(),
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.ITEM_LOCATION_ID).ToString()
						};
						break;
					case E_DefaultEvents.PURCHASE_REFUND:
						optionalParameters = new string[] {
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.TRANSACTION_ID).ToString()
						};
						break;
					case E_DefaultEvents.REMOVE_FROM_CART:
						neededParameters = new string[]{
							((char)E_DefaultParameters.ITEM_ID).ToString(),
							((char)E_DefaultParameters.ITEM_NAME).ToString(),
							((char)E_DefaultParameters.ITEM_CATEGORY).ToString(),
							((char)E_DefaultParameters.QUANTITY).ToString()
						};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.PRICE).ToString(),
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.ORIGIN).ToString(),
							((char)E_DefaultParameters.ITEM_LOCATION_ID).ToString(),
							((char)E_DefaultParameters.DESTINATION).ToString(),
							((char)E_DefaultParameters.START_DATE).ToString(),
							((char)E_DefaultParameters.END_DATE).ToString()
						};
						break;
					case E_DefaultEvents.SEARCH:
						neededParameters = new string[] { ((char)E_DefaultParameters.SEARCH_TERM).ToString()};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.NUMBER_OF_NIGHTS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_ROOMS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_PASSENGERS).ToString(),
							((char)E_DefaultParameters.ORIGIN).ToString(),
							((char)E_DefaultParameters.DESTINATION).ToString(),
							((char)E_DefaultParameters.START_DATE).ToString(),
							((char)E_DefaultParameters.END_DATE).ToString(),
							((char)E_DefaultParameters.TRAVEL_CLASS).ToString()
						};
						break;
					case E_DefaultEvents.SELECT_CONTENT:
						neededParameters = new string[] {
							((char)E_DefaultParameters.CONTENT_TYPE).ToString(),
							((char)E_DefaultParameters.ITEM_ID).ToString()
						};
						break;
					case E_DefaultEvents.SET_CHECKOUT_OPTION:
						neededParameters = new string[] {
							((char)E_DefaultParameters.CHECKOUT_STEP).ToString(),
							((char)E_DefaultParameters.CHECKOUT_OPTION).ToString()
						};
						break;
					case E_DefaultEvents.SHARE:
						neededParameters = new string[] {
							((char)E_DefaultParameters.CONTENT_TYPE).ToString(),
							((char)E_DefaultParameters.ITEM_ID).ToString(),
							((char)E_DefaultParameters.METHOD).ToString()
						};
						break;
					case E_DefaultEvents.SIGN_UP:
						neededParameters = new string[] {
							((char)E_DefaultParameters.METHOD).ToString()
						};
						break;
					case E_DefaultEvents.SPEND_VIRTUAL_CURRENCY:
						neededParameters = new string[] {
							((char)E_DefaultParameters.ITEM_NAME).ToString(),
							((char)E_DefaultParameters.VIRTUAL_CURRENCY_NAME).ToString(),
							((char)E_DefaultParameters.VALUE).ToString()
						};
						break;
					case E_DefaultEvents.UNLOCK_ACHIEVEMENT:
						neededParameters = new string[] { ((char)E_DefaultParameters.ACHIEVEMENT_ID).ToString() };
						break;
					case E_DefaultEvents.VIEW_ITEM:
						neededParameters = new string[] {
							((char)E_DefaultParameters.ITEM_ID).ToString(),
							((char)E_DefaultParameters.ITEM_NAME).ToString(),
							((char)E_DefaultParameters.ITEM_CATEGORY).ToString()
						};
						optionalParameters = new string[] {
							((char)E_DefaultParameters.ITEM_LOCATION_ID).ToString(),
							((char)E_DefaultParameters.PRICE).ToString(),
							((char)E_DefaultParameters.QUANTITY).ToString(),
							((char)E_DefaultParameters.CURRENCY).ToString(),
							((char)E_DefaultParameters.VALUE).ToString(),
							((char)E_DefaultParameters.FLIGHT_NUMBER).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_NIGHTS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_ROOMS).ToString(),
							((char)E_DefaultParameters.NUMBER_OF_PASSENGERS).ToString(),
							((char)E_DefaultParameters.ORIGIN).ToString(),
							((char)E_DefaultParameters.DESTINATION).ToString(),
							((char)E_DefaultParameters.START_DATE).ToString(),
							((char)E_DefaultParameters.END_DATE).ToString(),
							((char)E_DefaultParameters.SEARCH_TERM).ToString(),
							((char)E_DefaultParameters.TRAVEL_CLASS).ToString()
						};
						break;
					case E_DefaultEvents.VIEW_ITEM_LIST:
						neededParameters = new string[] { ((char)E_DefaultParameters.ITEM_CATEGORY).ToString() };
						break;
					case E_DefaultEvents.VIEW_SEARCH_RESULTS:
						neededParameters = new string[] { ((char)E_DefaultParameters.SEARCH_TERM).ToString() };
						break;
					default:
						break;
				}
				// Each definition is registered together with the enum value it came from.
				eventStorage.RegisterEventByEnum(new EventDefinition(declaredName, neededParameters, optionalParameters, true), defaultEvent);
			}
		}
		/// <summary>
		/// Every parameter defaults to STRING, and only the cases below pick LONG or DOUBLE. For
		/// example, PRICE (37) becomes DOUBLE while ITEM_ID (23) stays STRING.
		/// </summary>
		private void InitDefaultParameters()
		{
			foreach (E_DefaultParameters parameter in typeof(E_DefaultParameters).GetEnumValues())
			{
				string declaredName = ((char)parameter).ToString();
				EventParameter.E_Type type = EventParameter.E_Type.STRING;
				switch (parameter)
				{
					case E_DefaultParameters.EXTEND_SESSION:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.INDEX:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.LEVEL:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.NUMBER_OF_NIGHTS:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.NUMBER_OF_PASSENGERS:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.NUMBER_OF_ROOMS:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.PRICE:
						type = EventParameter.E_Type.DOUBLE;
						break;
					case E_DefaultParameters.QUANTITY:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.SCORE:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.SHIPPING:
						type = EventParameter.E_Type.DOUBLE;
						break;
					case E_DefaultParameters.SUCCESS:
						type = EventParameter.E_Type.LONG;
						break;
					case E_DefaultParameters.TAX:
						type = EventParameter.E_Type.DOUBLE;
						break;
					case E_DefaultParameters.VALUE:
						type = EventParameter.E_Type.DOUBLE;
						break;
					default:
						break;
				}
				// Registered under the same one-character name that the event definitions list.
				eventStorage.RegisterPamameterByEnum(new EventParameter(declaredName, type, true), parameter);
			}
		}
		/// <summary>
		/// User properties carry only a name at registration; the value comes from the UserProperty
		/// passed to each SetUserProperty call.
		/// </summary>
		private void InitDefaultUserProperty()
		{
			foreach (E_DefaultUserProperties parameter in typeof(E_DefaultUserProperties).GetEnumValues())
			{
				userPropertyStorage.RegisterUserPropertyByEnum(new UserProperty(((char)parameter).ToString()), parameter);
			}
		}
		/// <summary>
		/// Static and marked with MonoPInvokeCallback so Mono's ahead-of-time compilation can hand
		/// it to native code. It is the only place where a GetAppInstanceID task is completed.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnGetAppInstanceIDCompleted))]
		private static void GetAppInstanceIDCompleted(string taskGUID, string result)
		{
			TaskCompletionSource<string> taskSource;
			// TryRemove lets each GUID complete at most once; an unknown or repeated GUID leaves
			// taskSource null and is ignored.
			taskGuidDict.TryRemove(taskGUID, out taskSource);
			if (taskSource != null)
			{
				taskSource.SetResult(result);
			}
		}

		//native
		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetNativeInstance")]
		private static extern IntPtr GetNativeInstance();

		// GetNativeInstance
		// Returns the native instance of this object

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetOnGetAppInstanceIDCompleted")]
		private static extern void SetOnGetAppInstanceIDCompleted(OnGetAppInstanceIDCompleted callback);

		// SetOnGetAppInstanceIDCompleted
		// Sets a callback to be called when GetAppInstanceID returns.

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_Destruct(IntPtr self);

		// Dispose
		// Destructs the object.

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_GetAppInstanceId_private(IntPtr self, string taskGUID);

		// GetAppInstanceId
		// Begins a request for instance id. SetOnGetAppInstanceIDCompleted must have been called sometime before.

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_LogEvent_private(IntPtr self, string name, string[] parameters, short parameterCount);

		/// <summary>
		/// Reached through ResetAnalyticsData.
		/// </summary>
		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_ResetAnalyticsData(IntPtr self);

		/// <summary>
		/// The bool is marshaled as a single byte.
		/// </summary>
		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_SetAnalyticsCollectionEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool enabled);

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_SetCurrentScreen_private(IntPtr self, string screenName, string screenClassOverride);

		/// <summary>
		/// The duration is passed in milliseconds as an unsigned 64-bit value.
		/// </summary>
		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_SetSessionTimeoutDuration(IntPtr self, ulong milliseconds);

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_SetUserId_private(IntPtr self, string id);

		[DllImport("NativeFirebaseAnalytics", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseAnalytics_SetUserProperty_private(IntPtr self, string name, string value);

		#region IDisposable Support
		/// <summary>
		/// Raised only on explicit disposal, before the native object is destructed.
		/// </summary>
		protected event Action Disposing;
		/// <summary>
		/// With autoDestroy false, the finalizer is suppressed and CloseHandle will not destruct
		/// the native object, so ownership of that object stays outside this class.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		// Close native handle, if needed
		void CloseHandle()
		{
			// Destructs at most once: the handle is zeroed afterwards, which also makes Self throw
			// from then on.
			if (self != IntPtr.Zero && autoDestroy)
			{
				FirebaseAnalytics_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		/// <summary>
		/// Gives callers the event registry that was filled at construction.
		/// </summary>
		public EventStorage EventStorageObject
		{
			get
			{
				return eventStorage;
			}
		}
		public UserPropertyStorage UserPropertyStorageObject
		{
			get
			{
				return userPropertyStorage;
			}
		}

		/// <summary>
		/// Keeps Dispose(bool) from running its body twice.
		/// </summary>
		private bool disposed = false;
		[TemplateIgnore(true)]
		private IntPtr self = IntPtr.Zero;
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");

				return self;
			}
		}
		/// <summary>
		/// Explicit disposal also suppresses the finalizer, so its warning is not printed.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}
		/// <summary>
		/// Disposing fires only when this is called with true; CloseHandle runs either way.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (Disposing != null)
						Disposing();
				}
				CloseHandle();
				this.disposed = true;
			}
		}
		/// <summary>
		/// Only prints a warning and does not call Dispose(false), so the native object is
		/// destructed only through Dispose.
		/// </summary>
		~FirebaseAnalytics()
		{
			System.Console.WriteLine("WARNING: Object of type FirebaseAnalytics was not disposed");
		}
		/// <summary>
		/// Marshaling pattern shared by the *_private wrappers. UTF8StringMarshaler copies the
		/// string to a native buffer, PtrToStringAnsi reads it back, and P/Invoke marshals that
		/// managed copy again as ANSI. The buffer is freed only after the native call returns. If
		/// the marshaler returns zero, the original string is passed.
		/// </summary>
		protected void GetAppInstanceId_private(string taskGUID)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			IntPtr taskGUID_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(taskGUID);
			taskGUID = (taskGUID_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(taskGUID_native) : taskGUID;
			FirebaseAnalytics_GetAppInstanceId_private(self2_native, taskGUID);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(taskGUID_native);
		}
		/// <summary>
		/// Only the event name goes through the marshaler; P/Invoke marshals the interleaved
		/// parameter strings directly.
		/// </summary>
		protected void LogEvent_private(string name, string[] parameters, short parameterCount)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			IntPtr name_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = (name_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(name_native) : name;
			FirebaseAnalytics_LogEvent_private(self2_native, name, parameters, parameterCount);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(name_native);
		}
		/// <summary>
		/// Thin wrapper that throws ObjectDisposedException once the handle is zero.
		/// </summary>
		public void ResetAnalyticsData()
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			FirebaseAnalytics_ResetAnalyticsData(self2_native);
		}
		/// <summary>
		/// Thin wrapper; the flag reaches native code as one byte.
		/// </summary>
		public void SetAnalyticsCollectionEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			FirebaseAnalytics_SetAnalyticsCollectionEnabled(self2_native, enabled);
		}
		/// <summary>
		/// Each of the two strings gets its own native buffer, and both are freed after the call.
		/// </summary>
		protected void SetCurrentScreen_private(string screenName, string screenClassOverride)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			IntPtr screenName_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(screenName);
			screenName = (screenName_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(screenName_native) : screenName;
			IntPtr screenClassOverride_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(screenClassOverride);
			screenClassOverride = (screenClassOverride_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(screenClassOverride_native) : screenClassOverride;
			FirebaseAnalytics_SetCurrentScreen_private(self2_native, screenName, screenClassOverride);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(screenName_native);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(screenClassOverride_native);
		}
		/// <summary>
		/// Thin wrapper that passes the millisecond count straight through.
		/// </summary>
		public void SetSessionTimeoutDuration(ulong milliseconds)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			FirebaseAnalytics_SetSessionTimeoutDuration(self2_native, milliseconds);
		}
		/// <summary>
		/// SetUserID checks the length before this runs.
		/// </summary>
		protected void SetUserId_private(string id)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			IntPtr id_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(id);
			id = (id_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(id_native) : id;
			FirebaseAnalytics_SetUserId_private(self2_native, id);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(id_native);
		}
		/// <summary>
		/// Name and value get separate buffers, and both are freed after the native call.
		/// </summary>
		protected void SetUserProperty_private(string name, string value)
		{
			IntPtr self2_native = ((INativeReference)this).Self;
			IntPtr name_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = (name_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(name_native) : name;
			IntPtr value_native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
			value = (value_native != IntPtr.Zero) ? Marshal.PtrToStringAnsi(value_native) : value;
			FirebaseAnalytics_SetUserProperty_private(self2_native, name, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(name_native);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(value_native);
		}
		#endregion
	}
}
