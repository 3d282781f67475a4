/*
 * Reports notification capabilities: whether icon badges are available, plus the key and endpoint
 * formats.
 */
namespace Ixtarex.Engine.Notifications
{
    public interface INotificationSystemContext
    {
        bool IconBadgeAvailable { get; }
        NotificationKeyFormat KeyFormat { get; }
        NotificationEndpointFormat EndpointFormat { get; }
    }
}
