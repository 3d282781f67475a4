/*
 * Checks names and values against Firebase Analytics naming rules using regular expressions, and
 * throws InvalidOperationException with a readable explanation whenever a pattern matches. A match
 * means the string breaks a rule, so every check passes when there is no match. The Check methods
 * call IsMatch directly, which throws for null, so callers test for null first.
 */
using System.Text.RegularExpressions;
using System;

namespace Ixtarex.Firebase.Analytics
{
    internal class RegexUtil
    {
        /// <summary>
        /// The pattern matches when a name starts with a long run of characters, starts with a
        /// reserved prefix, or starts with something other than an ASCII letter, or when it holds
        /// any non-word character anywhere. For example, "ga_score" is rejected for its prefix,
        /// "1st_win" for its first character and "level-up" for the hyphen, while "level_up"
        /// passes.
        /// </summary>
        private static Regex EventNameConformance = 
            new Regex( // See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Event & https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Param
                        @"(^(.{40,}|(firebase|google|ga)_|[^a-zA-Z]))|\W");
        /// <summary>
        /// The pattern is anchored only at the start, so only a reserved prefix or excess length
        /// causes rejection. For example, "google_play" is rejected but "play_google" passes, and
        /// other characters are allowed.
        /// </summary>
        private static Regex ParamValueConformance =
            new Regex( // See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Param
                     @"(^(.{100,}|(firebase|google|ga)_))"); // The 100-character limit applies only to values assigned to custom string parameters.        
        
        /// <summary>
        /// Used for both event names and parameter names, so both follow the same length, prefix
        /// and character rules.
        /// </summary>
        internal static void CheckEventNameConformance(string name)
        {
            if (EventNameConformance.IsMatch(name))
            {
                throw new InvalidOperationException(
                    name + " doesn't conform to specifications :" +
                    Environment.NewLine +
                    "- Maximum 40 character." + Environment.NewLine +
                    "- Can't have a 'firebase_' or 'google_' or 'ga_' prefix since they are reserved." + Environment.NewLine +
                    "- Must begin with an alphabetic character." + Environment.NewLine +
                    "- Should only contain Alphanumeric character and underscore." + Environment.NewLine +
                    "See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Event & https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Param for more informations");
            }
        }

        
        /// <summary>
        /// Applied only to string parameter values; EventParameter does not send double or long
        /// values here.
        /// </summary>
        internal static void CheckParameterValueConformance(string value)
        {
            if (ParamValueConformance.IsMatch(value))
            {
                throw new InvalidOperationException(
                    value + " doesn't conform to specifications :" +
                    Environment.NewLine +
                    "- Maximum 100 character." + Environment.NewLine +
                    "- Can't have a 'firebase_' or 'google_' or 'ga_' prefix since they are reserved." + Environment.NewLine +
                    "See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Param for more informations");
            }
        }
        
        /// <summary>
        /// Both ends are anchored, so only an exact name is reserved. "screen_view" is rejected,
        /// while "screen_view2" passes this check and is judged only by the format pattern.
        /// </summary>
        private static Regex ReservedEventName =
            new Regex( // See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Event
                     @"^(ad_activeview|ad_click|ad_exposure|ad_impression|ad_query|adunit_exposure|app_clear_data|app_uninstall|app_update|error|first_open|first_visit|in_app_purchase|notification_dismiss|notification_foreground|notification_open|notification_receive|os_update|screen_view|session_start|user_engagement)$");
        
        /// <summary>
        /// EventDefinition runs this before the format check, so a reserved name reports the
        /// reserved-name message first.
        /// </summary>
        internal static void CheckForReservedEventName(string value)
        {
            if (ReservedEventName.IsMatch(value))
            {
                throw new InvalidOperationException(
                    value + " doesn't conform to specifications and uses a reserved name." +
                    Environment.NewLine +
                    "See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Event for more informations");
            }
        }
        
        /// <summary>
        /// Same structure as the event-name pattern with a shorter length threshold. For example,
        /// "vip_tier" passes while "_tier" and "vip tier" are rejected.
        /// </summary>
        private static Regex UserPropertyNameConformance = 
            new Regex( // See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.UserProperty
                        @"(^(.{24,}|(firebase|google|ga)_|[^a-zA-Z]))|\W");
        /// <summary>
        /// Like the parameter-value pattern, this checks only length and a reserved prefix at the
        /// start of the value.
        /// </summary>
        private static Regex UserPropertyValueConformance =
            new Regex( // See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.UserProperty
                     @"(^(.{36,}|(firebase|google|ga)_))");
        
        /// <summary>
        /// UserProperty calls this after the reserved-name check, and only for non-predefined
        /// properties.
        /// </summary>
        internal static void CheckUserPropertyNameConformance(string name)
        {
            if (UserPropertyNameConformance.IsMatch(name))
            {
                throw new InvalidOperationException(
                    name + " doesn't conform to specifications :" +
                    Environment.NewLine +
                    "- Maximum 24 character." + Environment.NewLine +
                    "- Can't have a 'firebase_' or 'google_' or 'ga_' prefix since they are reserved." + Environment.NewLine +
                    "- Must begin with an alphabetic character." + Environment.NewLine +
                    "- Should only contain Alphanumeric character and underscore." + Environment.NewLine +
                    "See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.UserProperty for more informations");
            }
        }

        
        /// <summary>
        /// UserProperty's Value setter calls this for every non-null value, including values of
        /// predefined properties.
        /// </summary>
        internal static void CheckUserPropertyValueConformance(string value)
        {
            if (UserPropertyValueConformance.IsMatch(value))
            {
                throw new InvalidOperationException(
                    value + " doesn't conform to specifications :" +
                    Environment.NewLine +
                    "- Maximum 36 character." + Environment.NewLine +
                    "- Can't have a 'firebase_' or 'google_' or 'ga_' prefix since they are reserved." + Environment.NewLine +
                    "See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.UserProperty for more informations");
            }
        }
        
        /// <summary>
        /// Exact-match list: "user_id" is rejected, but "user_id_2" is not matched here.
        /// </summary>
        private static Regex ReservedUserPropertyName =
            new Regex( // See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.UserProperty
                     @"^(first_open_time|first_visit_time|last_deep_link_referrer|user_id|first_open_after_install)$");
        
        internal static void CheckForReservedUserPropertyName(string value)
        {
            if (ReservedUserPropertyName.IsMatch(value))
            {
                throw new InvalidOperationException(
                    value + " doesn't conform to specifications and uses a reserved name." +
                    Environment.NewLine +
                    "See https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.UserProperty for more informations");
            }
        }
    }
}
