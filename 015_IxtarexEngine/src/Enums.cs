namespace Ixtarex.Engine
{
    /// <summary>
    /// The different types of notifications supported.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Local notification
        /// </summary>
        Local,

        /// <summary>
        /// Remote notification
        /// </summary>
        Remote
    }

    /// <summary>
    /// Enumeration that determines the identification capabilities of the system.
    /// This is a feature that determines what kind of information is used to identify an incoming notification.
    /// The standard is the notification's key, however some platforms also allow using the notification's payload.
    /// </summary>
    public enum NotificationIdentification
    {
        /// <summary>
        /// No means against identification are supported.
        /// </summary>
        None,

        /// <summary>
        /// Means against identification using the notification's payload are supported.
        /// Note that this doesn't typically override the key. See the specific notification system implementation for details.
        /// </summary>
        Payload,

        /// <summary>
        /// The notification's key is always utilized with no means against identification.
        /// </summary>
        Supported
    }

    /// <summary>
    /// Defines expected notification key format.
    /// </summary>
    public enum NotificationKeyFormat
    {
        /// <summary>
        /// Plain ASCII alpha numeric
        /// </summary>
        None
    }

    /// <summary>
    /// Defines expected notification end point format.
    /// </summary>
    public enum NotificationEndpointFormat
    {
        /// <summary>
        /// Registration token format
        /// </summary>
        Token,
        
        /// <summary>
        /// End point URI format
        /// </summary>
        URI
    }
}

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// Enum that defines the allowed placements of a Schedule Notification request.
    /// </summary>
    public enum SchedulingPlacement
    {
        /// <summary>
        /// After means that any schedule date/time after the given day (can be at any time) will result in the notification being scheduled.
        /// See <see cref="IScheduler.Schedule(string, System.DateTime?, System.DateTime?, string)"/>. 
        /// As a result a day and time where after would mean, the clock striked 00:00:00 on the next day. 
        /// Can only be used with <see cref="IScheduler.Schedule(string, System.DateTime?, System.DateTime?, string)"/> where the eventDate is a DATE and not DATETIME.
        /// </summary>
        After,

        /// <summary>
        /// The notification will be scheduled at the provided eventDate day and the time will be picked randomly from <see cref="IScheduler.TimeRange"/>.
        /// Can only be used with <see cref="IScheduler.Schedule(string, System.DateTime?, System.DateTime?, string)"/> where the eventDate is a DATE and not DATETIME.
        /// </summary>
        At,

        /// <summary>
        /// The notification will be scheduled at the provided eventDate day and the time will be picked randomly from <see cref="IScheduler.TimeRange.Start"/>
        /// to <paramref name="eventDate"/>.
        /// Can only be used with <see cref="IScheduler.Schedule(string, System.DateTime?, System.DateTime?, string)"/> where the eventDate is a DATE and not DATETIME.
        /// </summary>
        Before,

        /// <summary>
        /// The notification will be scheduled precisely at <paramref name="eventDate"/>, which can include time as well. Only day and time will be considered.
        /// Can only be used with <see cref="IScheduler.Schedule(string, System.DateTime?, System.DateTime?, string)"/> where the eventDate is a DATETIME and not DATE.
        /// </summary>
        ExactlyAt,

    }
}
