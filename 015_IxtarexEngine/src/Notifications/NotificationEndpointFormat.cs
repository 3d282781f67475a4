/*
 * Notification endpoint formats: a token at 0 or a URI at 1.
 */
namespace Ixtarex.Engine.Notifications
{
    public enum NotificationEndpointFormat
    {
        Token = 0,
        URI = 1,
    }
}
