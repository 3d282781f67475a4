/*
 * Exposes a failed online request's details: the request, its responses and a reason.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
	public interface IOnlineRequestException
	{
		FedRequestMessage FedRequest { get; }

		HttpResponseMessage Response { get; }

		List<HttpResponseMessage> Responses { get; }

		string Reason { get; }
	}
}
