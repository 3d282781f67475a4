/*
 * Hands out a new AlertListener bound to the service's session on every call.
 */
namespace EngineOnline.OnlinePlatform
{
    using System.Net.WebSockets;

    public class AlertService : Service
    {
        public AlertListener GetAlert()
        {
            return new AlertListener(Session);
        }
    }
}
