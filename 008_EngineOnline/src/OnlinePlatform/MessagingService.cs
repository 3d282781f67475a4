/*
 * Builds a new Messaging bound to the session and the requested transport on every call.
 */
namespace EngineOnline.OnlinePlatform
{
    using System.Collections.Generic;

    public class MessagingService : Service
    {
        private Dictionary<string, Messaging> messaging = new Dictionary<string, Messaging>();

        public Messaging GetMessaging(string transport)
        {
            return new Messaging(Session, transport);
        }
    }
}
