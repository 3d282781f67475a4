/*
 * Wraps an inner HTTP handler so that each outgoing FedRequestMessage is first resolved to a real
 * address through the Federation and then sent under its own timeout. SendAsync resolves the URI,
 * links the caller's token with a timer set from the request's Timeout, and sends through the
 * inner handler. On the web platform, a GET answered with 302 is sent once more to the Location
 * header. A cancellation becomes OnlineRequestTimeout only when the timer, not the caller, fired
 * it. A small extension decodes HttpContent as UTF-8 text.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using System.Diagnostics;
using System.Text;
using Ixtarex.Engine;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Fed request handler : decorates the inner request handler to send requests to fed server
	/// </summary>
	class FedRequestHandler : DelegatingHandler
	{
		Federation fed;

		public FedRequestHandler(HttpMessageHandler innerHandler, Federation fed) : base(innerHandler)
		{
			this.fed = fed;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken ct)
		{
			// A plain HttpRequestMessage is sent without URI resolution or a timer; only a
			// FedRequestMessage carries a service and a Timeout.
			FedRequestMessage fedRequest = request as FedRequestMessage;

			// try to resolve the url
			if (fedRequest != null)
			{
				await fedRequest.ResolveUri(fed, ct);
			}
			// This check sits outside the try, so a cancel during resolution surfaces as
			// OnlineRequestCanceledException, never as a timeout.
			ct.ThrowIfCancellationRequested(fedRequest);

			// merge the cancellation of the token in param with the request timeout
			using (System.Threading.CancellationTokenSource mergedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct))
			{
				if (fedRequest != null)
				{
					mergedCts.CancelAfter(fedRequest.Timeout);
				}

				try
				{
					// for debug purpose : measure the time
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();

					HttpResponseMessage response = await base.SendAsync(request, mergedCts.Token);

					if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.WEB)
					{
						if (request.Method == HttpMethod.Get && response.StatusCode == HttpStatusCode.Found)
						{
							request.RequestUri = response.Headers.Location;
							return await base.SendAsync(request, mergedCts.Token);
						}
					}

					mergedCts.Token.ThrowIfCancellationRequested();
					stopwatch.Stop();
					return response;
				}
				catch (OperationCanceledException e)
				{
					// The linked token fires on either source, so the caller's own token is
					// checked to tell a caller cancel (rethrown unchanged) from the CancelAfter
					// timer.
					if (ct.IsCancellationRequested)
					{
						throw;
					}
					else
					{
						throw new OnlineRequestTimeout(String.Format("SendAsync {0} timeout", fedRequest), request: fedRequest, innerException: e);
					}
				}
			}
		}
	}

	public static class FederationResponseExtensions
	{
		public static async Task<string> ToDebugString(this HttpContent content)
		{
			if (content == null)
				return "";
			var data = await content.ReadAsByteArrayAsync();
			return Encoding.UTF8.GetString(data, 0, data.Length);
		}
	}
}
