/*
 * Extension methods that fetch a notification component from a World's global components, either
 * by a requested subtype or as the base type.
 */
namespace Ixtarex.Engine
{
public static class NotificationExtensions
{
    public static T GetNotification<T>(this World world) where T : BaseNotificationComponent
    {
        return world.GetGlobalComponent<T>();
    }

    public static BaseNotificationComponent GetDefaultNotification(this World world)
    {
        return world.GetGlobalComponent<BaseNotificationComponent>();
    }
}
}
