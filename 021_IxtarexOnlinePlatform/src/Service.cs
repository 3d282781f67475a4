using System.Threading.Tasks;
using System.Threading;

namespace Ixtarex.OnlinePlatform
{

	/// <summary>
	/// Base class representing any service that can be consumed through the Federation
	/// </summary>
	public abstract class Service
	{
		/// <summary>
		/// The session in which this service belongs
		/// </summary>
		public Session Session { get; internal set; }

		/// <value>The federation</value>
		protected Federation Federation { get { return Session.Federation; } }
		/// <value>The cancellation token of the session</value>
		protected CancellationToken CancellationToken { get { return Session.CancellationToken; } }

		/// <summary>
		/// Generic request method to serve for those services that don't need extra logic
		/// </summary>
		/// <param name="request"></param>
		protected Task<JsonResponse> JsonRequest(FedRequestMessage request, CancellationToken ct)
		{
			// Goes through the session, so requests share its handling; the explicit token is
			// passed rather than the session's CancellationToken.
			return Session.JsonRequest(request, ct);
		}
	}
}
