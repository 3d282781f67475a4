using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Util;

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// Gives access to local notifications, push registration, and pausing the dispatch of
    /// notification events.
    /// </summary>
    public interface INotificationSystem
    {
        /* Local Notifications */

        /// <summary>
        /// Gets or sets the badge number displayed over the application icon.
        /// </summary>
        /// <value>The badge number.</value>
        int BadgeNumber { get; set; }

        /// <summary>
        /// Gets or sets the sound played when the notification it triggered while the application is running.
        /// </summary>
        /// <value>Name of sound played.</value>
        string SoundName { get; set; }

        /// <summary>
        /// Schedule a local notification.
        /// </summary>
        void ScheduleLocalNotification(NotificationArgs ns, bool cancelPrevious = true);

        /// <summary>
        /// key identifies the scheduled local notification to cancel.
        /// </summary>
        void CancelLocalNotification(string key);

        void CancelAllLocalNotifications();

        /* Push Notifications */

        /// <summary>
        /// Registers to the notification system, and hook an instance of PushNotificationClient to it.
        /// After Register() is complete, DeviceToken will be non-null, if the local device supports PushNotifications.
        /// </summary>
        void Register();

        // register asynchronously, if the system allows it.
        Task RegisterAsync(CancellationToken ct);

        /// <summary>
        /// Unregister from the notification system.
        /// </summary>
        void Unregister();

        /// <summary>
        /// Unregister from the notification system asynchronously, if the system allows it.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        Task UnregisterAsync(CancellationToken ct);

        /// <summary>
        /// Gets the device token to identify the current device to the push notification server.
        /// </summary>
        /// <value>The device token.</value>
        string DeviceToken { get; }

        /// <summary>
        /// Start the notification system, which means it will start dispatching events when Notifications are received.
        /// </summary>
        void Start();

        /// <summary>
        /// Pause the notification system, which means Notifications will not dispatch events when received, but will rather be added to a buffer in this class.
        /// </summary>
        void Pause();

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:Ixtarex.Engine.Notifications.INotificationSystem"/> is paused.
        /// </summary>
        /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
        bool IsPaused { get; }


        /* Events */

        /// <summary>
        /// Occurs when a device token is received.
        /// </summary>
        event EventHandler<string> DeviceTokenReceived;

        /// <summary>
        /// Occurs when a notification is received.
        /// If the notification system is paused, the event will be called for each object stored in LaunchNotifications when Start() is called.
        /// </summary>
        event EventHandler<Notification> NotificationReceived;

        /// <summary>
        /// The int argument is passed along when the user dismisses an alert.
        /// </summary>
        event EventHandler<int> AlertWasDismissed;

        /// <summary>
        /// Gets the associated notification contexts, which allow you to query the system's notification system's 
        /// features. For example, you can know the maximum size for a NotificationKey, or wether badges are 
        /// supported.
        /// </summary>
        /// <value>The context.</value>
        INotificationSystemContext Context { get; }


        /// <summary>
        /// Gets an enumerable collection of notifications received when the application was closed. If you use InitializeCrms(), the element is of class PushNotification.
        /// </summary>
        /// <value>The notificationsonce app running.</value>
        IEnumerable<Notification> LaunchNotifications { get;  }




    }
}
