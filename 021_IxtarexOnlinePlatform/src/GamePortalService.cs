using System.Threading;
using System.Threading.Tasks;

using EngineOnline.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
	public class GamePortalService : Service
	{
		/// <summary>
		/// Sends a request
		/// </summary>
		/// <returns>The request response.</returns>
		/// <param name="request">The request.</param>
		/// <param name="parameters">The arguments.</param>
		/// <param name="ct">Ct.</param>
		public async Task<JsonResponse> SendRequest(string request, RequestParameters parameters, CancellationToken ct)
		{
			// An auth-scoped access token is fetched before every call; the request uses it
			// instead of the session's default credentials.
			string accessToken = await Session.GetAccessToken(new[] { "auth" }, true, null, ct);

			using( var fedRequest = GamePortalApi.SendRequest(Session, request, accessToken, parameters) )
				return await JsonRequest(fedRequest, ct);
		}
	}
}
