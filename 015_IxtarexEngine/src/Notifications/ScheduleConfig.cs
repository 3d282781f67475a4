using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// A configuration for scheduled wakeup actions.
    /// </summary>
    public class ScheduleConfig
    {
        public delegate void PropertyChangedDelegate(ScheduleConfig sender, string propName);
        public event PropertyChangedDelegate PropertyChanged;


        /// <summary>
        /// New configs default to After placement, unlike MakeConfig, which defaults to At.
        /// </summary>
        public ScheduleConfig(string key, string regex = null)
        {
            Key = key;
            Regex = regex;
            MenuRedirection = null;
            Delay = 0;
            Timeout = -1;
            LocalizedMessageId = null;
            Enabled = true;
            Placement = SchedulingPlacement.After;
            IsMessageTimeAbsolute = false;
        }

        /// <summary>
        /// A raw way to set a value and notify to the scheduler
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="variable"></param>
        /// <param name="value"></param>
        /// <param name="propCallerName"></param>
        /// <returns></returns>
        protected void SetAndNotify<T>(out T variable, T value, [CallerMemberName]string propCallerName = "")
        {
            variable = value;
            // CallerMemberName fills propName with the property being set, e.g. "Delay"; handlers
            // fire even when the value is unchanged.
            PropertyChanged?.Invoke(this, propCallerName);
        }

        public string GetLocalizedMessage(string notFoundValue = null, DateTime? date = null)
        {
            // Reads localization from the running world; note the other overload takes date before
            // notFoundValue.
            return GetLocalizedMessage(GameApplication.Instance.World.GetLocalization(), date, notFoundValue);
        }

        public virtual string GetLocalizedMessage(LocalizationComponent localization, DateTime? date = null, string notFoundValue = null)
        {
            if (localization == null || LocalizedMessageId == null)
                return notFoundValue;

            string result;
            if (date != null)
            {
                long hours = 0;
                long days = 0;
                long minutes = 0;

                var now = DateTime.Now;
                if (IsMessageTimeAbsolute)
                {
                    // Absolute mode formats the target's own clock fields, with days being the day
                    // of the month.
                    hours = date.Value.Hour;
                    days = date.Value.Day;
                    minutes = date.Value.Minute;
                }
                else
                {
                    // Relative mode uses the absolute distance from now, and each unit is a full
                    // total, not a remainder: 26h30m gives days 1, hours 26, minutes 1590.
                    var delta = (date.Value - now).Duration();
                    hours = (long)delta.TotalHours;
                    days = (long)delta.TotalDays;
                    minutes = (long)delta.TotalMinutes;
                }
                result = localization.FormatString((LocId)LocalizedMessageId, new Dictionary<string, object>
                {
                    {"hours", hours },
                    {"days", days },
                    {"minutes", minutes },
                }) ?? notFoundValue;
            }
            else
                result = localization.FormatString((LocId)LocalizedMessageId) ?? notFoundValue;

            // Strings still marked "[LOCALIZE ME]" count as untranslated, so the fallback is
            // returned instead.
            if (result != null && result.StartsWith("[LOCALIZE ME]"))
                return notFoundValue;

            return result;
        }

        public static ScheduleConfig MakeConfig(string key, string redirectPath = null, long delay = 0, long timeout = -1, string regex = null, bool enabled = true, SchedulingPlacement placement = SchedulingPlacement.At)
        {
            // The localization id is derived from the key, e.g. key "Energy" gives "PN.Energy".
            return MakeConfig(key, "PN." + key, redirectPath, delay, timeout, regex, enabled, placement);
        }
        public static ScheduleConfig MakeConfig(string key, string localiztionID, string redirectPath = null, long delay = 0, long timeout = -1, string regex = null, bool enabled = true, SchedulingPlacement placement = SchedulingPlacement.At)
        {
            return new ScheduleConfig(key, regex)
            {
                MenuRedirection = redirectPath,
                Delay = delay,
                Timeout = timeout,
                LocalizedMessageId = localiztionID,
                Placement = placement,
                Enabled = enabled
            };
        }

        /// <summary>
        /// Unique identifier for this notification
        /// </summary>
        public string Key { get { return _Key; } private set => SetAndNotify(out _Key, value); }
        string _Key;

        /// <summary>
        /// A regular expression.
        /// </summary>
        public string Regex { get { return _Regex; } private set => SetAndNotify(out _Regex, value); }
        string _Regex;

        public string MenuRedirection { get { return _MenuRedirection; } set => SetAndNotify(out _MenuRedirection, value); }
        string _MenuRedirection;

        public long Delay { get { return _Delay; } set => SetAndNotify(out _Delay, value); }
        long _Delay;
        public long Timeout { get { return _Timeout; } set => SetAndNotify(out _Timeout, value); }
        long _Timeout;

        public string LocalizedMessageId { get { return _LocalizedMessageId; } set => SetAndNotify(out _LocalizedMessageId, value); }
        string _LocalizedMessageId;

        /// <summary>
        /// The placement rule for the given notification.
        /// default is <c>Placement.At</c>.
        /// "Placement" properties drives the usage of the <c>Delay</c> property for scheduling (mainly a second offset). <br/>
        /// A value of <c>At</c>or <c>Ignored</c> tells the scheduler to ignore the delay property, and instead wait for the scheduling date to reach. <br/>
        /// A value of <c>After</c> tells the scheduler to wait for the scheduling date, then adds the specified delay before scheduling the notification. <br/>
        /// A value of <c>Before</c> tells the scheduler to schedule the notification, and substract the delay. Notification scheduled with this placement will
        /// always be triggered before the expected date, which is useful for notifications such as when energy reaches the maximum.
        /// </summary>
        public SchedulingPlacement Placement { get { return _Placement; } set => SetAndNotify(out _Placement, value); }
        SchedulingPlacement _Placement;

        /// <summary>
        /// Is the given notification expected to happen at a fixed time ?
        /// In such case, cancelling/rescheduling notification with time as a delay (like energy end) is illogical. 
        /// We assume that if a notification is rescheduled at a time (now = 12h), then expected date is not (now + 24h) but (now=12h)+24H.
        /// This should be setted at TRUE for example for the "daily reward" notification.
        /// </summary>
        public bool IsMessageTimeAbsolute { get { return _IsMessageTimeAbsolute; } set => SetAndNotify(out _IsMessageTimeAbsolute, value); }
        bool _IsMessageTimeAbsolute;

        /// <summary>
        /// If false, such notification is not scheduled when requested
        /// </summary>
        public bool Enabled { get { return _Enabled; } set => SetAndNotify(out _Enabled, value); }
        bool _Enabled;
    }
}
