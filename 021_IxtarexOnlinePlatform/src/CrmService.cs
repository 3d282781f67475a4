/*
 * Caches one Crm per credential, created with this service's Session on first request and reused
 * afterwards; the parameterless GetCRM uses Credential.Me.
 */
using System.Collections.Generic;

namespace Ixtarex.OnlinePlatform
{
	public class CrmService : Service
	{
		Dictionary<Credential, Crm> configurations = new Dictionary<Credential, Crm>();

		public Crm GetCRM()
		{
			return GetCRM(Credential.Me);
		}

		public Crm GetCRM(Credential credential)
		{
			if(!configurations.ContainsKey(credential))
			{
				configurations[credential] = new Crm(Session, credential);
			}
			return configurations[credential];
		}
	}
}
