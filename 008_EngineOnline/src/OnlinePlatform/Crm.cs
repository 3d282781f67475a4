/*
 * Holds the session and credential for CRM access and owns one StandardCrm section.
 * GetStandardConfiguration loads that section on first request and reuses it afterwards.
 */
using Ixtarex.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public class Crm
    {
        StandardCrm standardConfiguration;

        public Session Session { get; private set; }

        public Credential Credential { get; private set; }

        internal Crm(Session session, Credential credential)
        {
            Session = session;
            Credential = credential;
            standardConfiguration = new StandardCrm(this);
        }

        public async Task<StandardCrm> GetStandardConfiguration(CancellationToken ct)
        {
            return await GetStandardConfiguration(false, ct);
        }

        public async Task<StandardCrm> GetStandardConfiguration(bool reload, CancellationToken ct)
        {
            // Loads when the section is not loaded yet or when reload is true. Otherwise the
            // cached section is returned without a request.
            if (!standardConfiguration.IsLoaded | reload)
            {
                await standardConfiguration.Load(ct);
            }

            return standardConfiguration;
        }
    }
}
