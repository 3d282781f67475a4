/*
 * Checks whether the internet is reachable by downloading a URL with HttpClient and reporting
 * whether the request completed. The overloads fill in a timeout of -1 and the environment
 * switcher URL as defaults. A caller's cancellation is rethrown, while a timeout or any other
 * failure yields false.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public static class Connectivity
	{
		// NOTE: Treat as having connectivity if we couldn't determine it, so the preloader works
		// Mostly targeted for the Editor
		public static bool HasConnectivity => atlas.OnlineLibsUtils.DeviceInfo.GetConnectivityType() != atlas.OnlineLibsUtils.DeviceInfo.ConnectivityType._NO_CONNECTIVITY;

		public static async Task<bool> IsInternetAvailable(CancellationToken ct)
		{
			return await IsInternetAvailable(-1, ct);
		}

		public static async Task<bool> IsInternetAvailable(int timeoutMs, CancellationToken ct)
		{
			return await IsInternetAvailable(timeoutMs, OnlineLibsSettingsComponent.EnvironmentSwitcherUrl, ct);
		}

		public static async Task<bool> IsInternetAvailable(string url, CancellationToken ct)
		{
			return await IsInternetAvailable(-1, url, ct);
		}

		public static async Task<bool> IsInternetAvailable(int timeoutMs, string url, CancellationToken ct)
		{
			try
			{
				using (var handler = new HttpClientHandler())
				using (var httpClient = new HttpClient(handler))
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
				using (var ctr = cts.Token.Register(httpClient.CancelPendingRequests))
				{
					// The timeout cancels the linked source, and the registration above then
					// aborts the pending request.
					cts.CancelAfter(new AsyncTimeout(timeoutMs));
					await httpClient.GetStringAsync(url);
				}
				return true;
			}
			catch (OperationCanceledException)
			{
				// Tells the caller's own cancellation, which propagates, apart from the internal
				// timeout, which counts as no connection.
				if (ct.IsCancellationRequested)
				{
					throw;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
