using Ixtarex.Aspects;

[assembly: Dependency("Ixtarex.OnlinePlatform", typeof(EngineOnline.Engine.NotificationComponent), typeof(Ixtarex.Engine.NotificationComponent))]

namespace EngineOnline.Engine
{
    /// <summary>
    /// Registered as a dependency replacing Ixtarex.Engine.NotificationComponent. It adds
    /// IFastAccess and nothing else to the online component.
    /// </summary>
    [System.Obsolete("Use NativeNotificationComponent instead and implement online elements directly in your project.")]
    public class NotificationComponent : OnlineNotificationComponent, IFastAccess
    {
    }
     
    public static class OnlineNotificationExtensions
    {
        /// <summary>
        /// Returns null behaviour as GetGlobalComponent does when no NotificationComponent is
        /// attached.
        /// </summary>
        [System.Obsolete("Use GetNotification<T>() or GetDefaultNotification() instead (from NotificationExtensions).")]
        public static NotificationComponent GetNotification(this Ixtarex.Engine.World world)
        {
            return world.GetGlobalComponent<NotificationComponent>();
        }
    }
}
