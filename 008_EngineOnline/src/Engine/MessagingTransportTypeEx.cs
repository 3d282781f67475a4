/*
 * Tells whether a messaging transport type is a push type (apns, mpns, wns, fcm);
 * InitMessageReceiver skips message fetching for these.
 */
using EngineOnline.OnlinePlatform;

namespace EngineOnline.Engine
{
    public static class MessagingTransportTypeEx
    {
        public static bool IsPushNotificationType(this MessagingTransportType type)
        {
            return type == MessagingTransportType.apns
                || type == MessagingTransportType.mpns
                || type == MessagingTransportType.wns
                || type == MessagingTransportType.fcm;
        }
    }
}
