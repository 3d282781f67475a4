using EngineOnline.OnlinePlatform;
using System.Threading;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Cancellation token extensions.
	/// </summary>
	public static class CancellationTokenExtension
	{

		/// <summary>
		/// Throws an exception if cancellation request was issued
		/// </summary>
		/// <param name="token">Token to check</param>
		/// <param name="request">Request to present to User</param>
		public static void ThrowIfCancellationRequested(this CancellationToken token, FedRequestMessage request)
		{
			if (token.IsCancellationRequested)
			{
				// Throws the typed cancellation exception instead of a plain
				// OperationCanceledException, so callers get the request with it.
				throw new OnlineRequestCanceledException($"Request {request?.RequestUri?.ToString().Split('?')[0]} cancelled", request: request);
			}
		}
	}
}
