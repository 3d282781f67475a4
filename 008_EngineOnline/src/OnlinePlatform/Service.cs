/*
 * Base class for session-bound services: it exposes the session's Federation and cancellation
 * token and forwards JSON requests to the session. Session is set internally, so these members
 * fail until it has been assigned.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public abstract class Service
    {
        public Session Session { get; internal set; }
        protected Federation Federation { get { return Session.Federation; } }

        protected CancellationToken CancellationToken { get { return Session.CancellationToken; } }

        protected Task<JsonResponse> JsonRequest(FedRequestMessage request, CancellationToken ct) 
        {
            return Session.JsonRequest(request, ct);
        }
    }
}
