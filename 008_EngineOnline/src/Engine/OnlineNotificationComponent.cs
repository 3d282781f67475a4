/*
 * A native notification component that picks the push transport for the running platform. On Apple
 * platforms, it passes each received device token on for endpoint registration.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    public class OnlineNotificationComponent : NativeNotificationComponent
    {
        public MessagingTransportType TransportType
        {
            get => GetPushNotificationTransport();
        }

        protected MessagingTransportType GetPushNotificationTransport()
        {
            // Windows Phone 8 maps to wns and Android to fcm. Every other platform, not only Apple
            // ones, falls back to apns.
            switch (GameApplication.Instance.PlatformId)
            {
                case PlatformId.WindowsPhone8: return MessagingTransportType.wns;
                case PlatformId.Android: return MessagingTransportType.fcm;
                default: return MessagingTransportType.apns;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnDeviceTokenReceived(string deviceToken)
        {
            base.OnDeviceTokenReceived(deviceToken);
            // The token is stored after the base handler runs, then registered only on tvOS and
            // iOS.
            DeviceToken = deviceToken;
            if (GameApplication.Instance.PlatformId == PlatformId.tvOS ||
                GameApplication.Instance.PlatformId == PlatformId.iOS)
            {
                atlas.OnlineLibsUtils.RegisterPNEndpoint(deviceToken);
            }
        }

        public override void OnStop()
        {
            base.OnStop();
        }
    }
}
