/*
 * Returns a new Messaging bound to the session and the given transport on every call, without
 * caching.
 */
using System.Collections.Generic;

namespace Ixtarex.OnlinePlatform
{
	public class MessagingService : Service
	{
		Dictionary<string, Messaging> messaging = new Dictionary<string, Messaging>();

		public Messaging GetMessaging(string transport)
		{
			return new Messaging(Session, transport);
		}
	}
}
