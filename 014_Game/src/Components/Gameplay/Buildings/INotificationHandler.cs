/*
 * Contract for objects showing notification assets for new and completed states, with a type and
 * setup and teardown calls.
 */
using Ixtarex.Util;

namespace Game.Components.Gameplay.Buildings
{
    interface INotificationHandler
    {
        NotificationType NotifType { get; set; }

        [FileName("NotificationPath", "*.tx;*.bdae")]
        string NotifPathNew { get; set; }

        [FileName("NotificationPath", "*.tx;*.bdae")]
        string NotifPathComplete { get; set; }

        void SetupNotification();
        void UnSetupNotification();
    }

    public enum NotificationType
    {
        Undefined,
        New,
        Completed
    }
}
