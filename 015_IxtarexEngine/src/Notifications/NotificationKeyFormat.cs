/*
 * Notification key formats; only None, with value 0, is defined here.
 */
namespace Ixtarex.Engine.Notifications
{
    public enum NotificationKeyFormat
    {
        None = 0,
    }
}
