using System;

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// Schedules and cancels notification requests.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// Schedule using a NotificationArgs
        /// 
        /// Supports:
        ///     - Any Local notification, using Key and Date1 - Date2
        ///     - Remote notification, using a specific device target (having ID and Endpoint)
        /// </summary>
        /// <param name="ns">The <see cref="T:NotificationArgs"/></param>
        /// <param name="cancelPrevious">Whether or not to cancel any previous notifications scheduled with the same key</param>
        void Schedule(NotificationArgs ns, bool cancelPrevious = true);

        /// <summary>
        /// Schedule a notification
        /// </summary>
        /// <param name="cfgKey">The key of the config</param>
        /// <param name="eventDate">The date at which the event occurs. Based on <paramref name="placement"/> different parts of it are considered (day, day with time, ...).</param>
        /// <param name="displayDate">If set, this will be used an exact date for displaying the notification and the <paramref name="placement"/> will be ignored.</param>
        /// <param name="defaultMsg">A fallback message to be displayed if the config is not found.</param>
        void Schedule(string cfgKey, DateTime? eventDate = null, DateTime? displayDate = null, string defaultMsg = null);

        /// <summary>
        /// Cancel a schedule notification request using its key
        /// </summary>
        /// <param name="cfgKey">config key = notification key</param>
        /// <param name="forceOnMainContext">run on Unity main thread or sync contexts based on runOnCurrentThread</param>
        void Cancel(string cfgKey, bool forceOnMainContext = true);        

        /// <summary>
        /// Cancel all schedule notification requests
        /// </summary>
        /// <param name="forceOnMainContext">run on Unity main thread or sync contexts based on runOnCurrentThread</param>
        void CancelAll(bool forceOnMainContext = true);

        /// <summary>
        /// A random time range between Start and End in which a notification would be scheduled when using <see cref="SchedulingPlacement.At"/>
        /// </summary>
        TimeSpanRange TimeRange { get; set; }

        /// <summary>
        /// Whether or not the manager should schedule any notifications, if any before the call schedule notification was Paused
        /// </summary>
        bool ReadyToSchedule { get; set; }

        /// <summary>
        /// Whether or not to schedule a notification if the event time is in the past,
        /// or to simply silently ignore the notification.
        /// </summary>
        bool AlwaysScheduleIfInPast { get; set; }

        /// <summary>
        /// Enable verbose loggign
        /// </summary>
        bool Verbose { get; set; }
    }
}
