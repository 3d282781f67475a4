using Ixtarex.Logs;
using System;
using System.Runtime.InteropServices;
using System.Linq;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// This represents a notification
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// The type of the notification.
        /// - local
        /// - push
        /// </summary>
        public NotificationType      Type { get; }
        
        /// <summary>
        /// The message of the notification
        /// </summary>
        public string Message { get; }
        
        /// <summary>
        /// Optional user data in the form of a json.
        /// Must be a JSON object or consider using <see cref="DataAsString"/>
        /// </summary>
        [Obsolete("Use Data or DataAsString instead.", false)]
        public string UserData => DataAsString;

        /// <summary>
        /// If the notification sheet was launched through a notification tray
        /// </summary>
        public bool WasAppLaunchedFromNotification { get; }
        
        /// <summary>
        /// If the app was in background before the notification was shown.
        /// </summary>
        public bool WasInBackground { get; }

        /// <summary>
        /// Optional params in the form of a JSON object with many more possible types then previously possible with User data values.
        /// Consider using the helper function GetDataValue
        /// </summary>
        [Obsolete("Use Data instead.")]
        public JObject Params => Data;

        /// <summary>
        /// Optional parameters in the form of a JSON object with many more possible types then previously possible with User data values.
        /// Consider using the helper function GetDataValue
        /// </summary>
        public JObject Data { get; private set; }
        
        /// <summary>
        /// The scheduleKey of the notification.
        /// A key is automatically included when the notification is scheduled or shown
        /// When a notification schedule of the same type exist it overrides the notification using this key as identifier
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// If the notification was scheduled without a key
        /// </summary>
        public bool IsAnonymous => string.IsNullOrEmpty(Key);

        /// <summary>
        /// The value of the data value 'action'
        /// 
        /// This string value is meant to be custom defined in the notification scheduling.
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// Get the data of this notification as a string. This is the best way to get data you've passed in through push or local notification
        /// </summary>
        public string DataAsString => Data?.ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>
        /// A reserved field used internally to specify the scheduleKey
        ///
        /// It should not be changed by user code
        /// </summary>
        public static readonly string ScheduleKeyField = "@key";

        /// <summary>
        /// A reserved field used internally to specify the action.
        ///
        /// It should not be changed by user code
        /// </summary>
        public static readonly string ActionField = "@action";

        /// <summary>
        /// Create a notification
        /// </summary>
        /// <param name="type">The type of the notification</param>
        /// <param name="body">The message of the notification</param>
        /// <param name="userData">any json serializable object</param>
        /// <param name="wasAppLaunchedFromNotification">If the app was open through a notification sheet</param>
        /// <param name="wasInBackground">If the app was in background before the notification was shown</param>
        [Obsolete]
        public Notification(NotificationType type, string body, bool wasAppLaunchedFromNotification, bool wasInBackground, string data = null)
        {
            // The key and action are read from the reserved "@key" and "@action" fields of the
            // parsed data, so Data must be assigned before either lookup.
            Type                             = type;
            Message                          = body;
            WasAppLaunchedFromNotification   = wasAppLaunchedFromNotification;
            WasInBackground                  = wasInBackground;
            // Data that is null, malformed or not a JSON object leaves Data null; key and action
            // then stay null as well.
            var jsonData = LoadData(data);
            Data = jsonData;
            
            Key = GetDataValue<string>(ScheduleKeyField);
            Action = GetDataValue<string>(ActionField);
        }

        /// <summary>
        /// Create a notification
        /// </summary>
        /// <param name="type">The type of the notification</param>
        /// <param name="body">The message of the notification</param>
        /// <param name="params">any json serializable object</param>
        /// <param name="wasAppLaunchedFromNotification">If the app was open through a notification sheet</param>
        /// <param name="wasInBackground">If the app was in background before the notification was shown</param>
        [Obsolete]
        public Notification(string key, NotificationType type, string body, bool wasAppLaunchedFromNotification, bool wasInBackground, string data)
            : this(key, type, body, wasAppLaunchedFromNotification, wasInBackground, (JObject)null)
        {
            // Data starts out null in the chained constructor, so the action read there is always
            // null; this step parses the string and reads the action again.
            var jsonData = LoadData(data);

            Data = jsonData;
            // Key keeps the value passed in and is never read from "@key" here, so an explicit key
            // wins over one in the data.
            Action = GetDataValue<string>(ActionField);
        }

        /// <summary>
        /// Create a notification
        /// </summary>
        /// <param name="type">The type of the notification</param>
        /// <param name="body">The message of the notification</param>
        /// <param name="params">any json serializable object</param>
        /// <param name="wasAppLaunchedFromNotification">If the app was open through a notification sheet</param>
        /// <param name="wasInBackground">If the app was in background before the notification was shown</param>
        [Obsolete]
        public Notification(string key, NotificationType type, string body, bool wasAppLaunchedFromNotification, bool wasInBackground, JObject data = null)
        {
            // Key is taken as given; the "@key" field in data is ignored and is not decoded.
            Key                              = key;
            Type                             = type;
            Message                          = body;
            WasAppLaunchedFromNotification   = wasAppLaunchedFromNotification;
            WasInBackground                  = wasInBackground;
            Data                             = data;

            Action = GetDataValue<string>(ActionField);
        }

        internal Notification(MarshalledNotification notif, INotificationSystemContext context)
        {
            // Only this constructor decodes the key with the context's key format; the public
            // constructors store it as it was read or given.
            Type                             = notif.Type;
            Message                          = notif.Text;
            WasAppLaunchedFromNotification   = notif.WasAppLaunchedFromNotification;
            WasInBackground                  = notif.WasInBackground;
            Data = LoadData(notif.UserData);

            Key = GetDataValue<string>(ScheduleKeyField);
            Action = GetDataValue<string>(ActionField);
            // Anonymous notifications have no "@key" field, so decoding is skipped and IsAnonymous
            // stays true.
            if (Key != null)
            {
                Key = NotificationKeyCodec.Decode(Key, context.KeyFormat);
            }
            
        }

        /// <summary>
        /// A parse failure is swallowed, so callers cannot tell bad JSON from absent data; both
        /// give a null Data.
        /// </summary>
        private JObject LoadData(string jsonData)
        {
            JObject jsonObject;
            if (TryParseUserData(jsonData, out jsonObject))
            {
                return jsonObject;
            }

            return null;
        }

        private bool TryParseUserData(string rawData, out JObject data)
        {
            try
            {
                // A null string counts as a successful parse yielding null. JObject.Parse throws
                // on text that is not a single JSON object, for example an array or a bare string.
                data = rawData == null ? null : JObject.Parse(rawData);
                return true;
            }
            catch (Exception)
            {
                data = null;
            }

            return false;
        }

        /// <summary>
        /// IAP specific helper
        /// 
        /// <para>Get IGP code from push notification
        ///
        /// Server generated notification from the notification manager contains special IAP data that's easily accessible using this helper function.
        /// </para>
        /// </summary>
        /// <returns></returns>
        public bool TryGetIgpCode(out string igpCode)
        {
            // The out value is the empty string, not null, whenever false is returned.
            igpCode = "";
            if (Data == null)
            {
                return false;
            }

            try
            {
                // The code is read from the "type" property of the data.
                var typeToken = Data.Property("type");
                if (typeToken == null)
                {
                    return false;
                }

                // The cast throws when the value is an object or array; the catch turns that into
                // a false result.
                igpCode = (string)typeToken.Value;
                return true;
            }
            catch (Exception)
            {
            }

            return false;
            
        }

        /// <summary>
        /// Shorthand extension to easily get a specific value from data bag.
        /// </summary>
        /// <param name="field">Name of the value you wish to extract</param>
        /// <typeparam name="T">Value type. Be careful to use a type that is « castable »</typeparam>
        /// <returns>Parsed value or default if value not found</returns>
        public T GetDataValue<T>(string field)
        {
            // Both lookups return default(T) rather than throwing when Data is null or the field
            // is missing. A value that cannot convert to T still throws from Value<T>.
            if (Data == null)
            {
                return default;
            }
            
            if (Data.TryGetValue(field, out var p))
            {
                return p.Value<T>();
            }

            return default;
            
        }

        /// <summary>
        /// Shorthand extension to easily get a specific value from data bag.
        /// </summary>
        /// <param name="field">Name of the value you wish to extract</param>
        /// <typeparam name="T">Value type. Be careful to use a type that is « castable »</typeparam>
        /// <returns>Parsed value or default if value not found</returns>
        public T GetParamValue<T>(string field, T defaultValue = default)
        {
            // Same rules as GetDataValue, except the caller chooses the fallback for missing data
            // or a missing field.
            if (Data == null)
            {
                return defaultValue;
            }
            
            if (Data.TryGetValue(field, out var p))
            {
                return p.Value<T>();
            }

            return defaultValue;
            
        }
    }
}
