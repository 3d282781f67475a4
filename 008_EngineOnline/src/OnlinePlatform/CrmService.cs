/*
 * Keeps one Crm per credential, so repeated lookups for the same credential return the same
 * object, built on this service's session the first time it is asked for.
 */
namespace EngineOnline.OnlinePlatform
{
    using System.Collections.Generic;

    public class CrmService : Service
    {
        private Dictionary<Credential, Crm> configurations = new Dictionary<Credential, Crm>();

        // <summary>
        // Returns the `Crm` object for the current credential.
        // </summary>
        public Crm GetCRM()
        {
            return GetCRM(Credential.Me);
        }

        public Crm GetCRM(Credential credential)
        {
            // A miss creates and stores the Crm; later calls reuse it.
            if (!configurations.ContainsKey(credential))
            {
                configurations[credential] = new Crm(Session, credential);
            }

            return configurations[credential];
        }
    }
}
