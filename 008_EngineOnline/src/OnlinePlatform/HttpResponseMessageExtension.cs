/*
 * Helpers for HTTP responses: log contexts, a success check tied to a FedRequestMessage, and
 * reading the body as text. EnsureSuccessStatusCode turns failures into
 * OnlineRequestFailedException, or UpgradeRequiredException for the environment service. In
 * exception messages, the URL is cut at "?", so query parameters such as tokens stay out. Both
 * body readers return an empty string on any error instead of throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Ixtarex;
using Ixtarex.Util;
using Newtonsoft.Json;
using Ixtarex.Logs;

namespace EngineOnline.OnlinePlatform
{
	public static class HttpResponseMessageExtension
	{
		public static LogContext GetLogContext(this HttpResponseMessage response)
		{
			return new LogContext("HttpResponse", new { IsSuccessStatusCode=response.IsSuccessStatusCode, StatusCode=response.StatusCode });
		}

		public static LogContext GetLogContext(this HttpResponseMessage response, string message)
		{
			return new LogContext("HttpResponse", new { IsSuccessStatusCode = response.IsSuccessStatusCode, StatusCode = response.StatusCode, Message=message });
		}

		public static HttpResponseMessage EnsureSuccessStatusCode(this HttpResponseMessage response, FedRequestMessage request, [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0)
		{
			if (response == null)
			{
				// A null response counts as a failure, and the request's URL is still reported.
				throw new OnlineRequestFailedException($"Request {request.RequestUri?.ToString().Split('?')[0]} failed", response, request);
			}

			// 302 and 304 count as success along with 2xx, so redirects and not-modified answers
			// pass through unchanged.
			if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.Found || response.StatusCode == HttpStatusCode.NotModified)
			{
				return response;
			}

			// A 403 from EnvironmentSwitcher is reported as an upgrade demand, not a generic
			// failure.
			if (request.Service == OnlineService.EnvironmentSwitcher && response.StatusCode == HttpStatusCode.Forbidden)
			{
				throw new UpgradeRequiredException("Upgrade Required", response, request);
			}
			string message = GetMessageSynchronously(response);
			throw new OnlineRequestFailedException($"Request {request.RequestUri?.ToString().Split('?')[0]} failed with code {response.StatusCode} {message}", response, request);
		}

		public static async Task<string> GetMessage(this HttpResponseMessage response)
		{
			try
			{
				if (response?.Content != null)
				{
					var content = await response.Content.ReadAsByteArrayAsync();
					if (content != null)
						return Encoding.UTF8.GetString(content, 0, content.Length);
				}
			}
			catch (Exception)
			{
				// ignore errors trying to get the message
			}
			return "";
		}

		/// <summary>
		/// The body as a stream read while it arrives (a listen stream); ct stops the wait for it.
		/// </summary>
		public static Task<System.IO.Stream> GetBinaryStreamSocket(this HttpResponseMessage response, System.Threading.CancellationToken ct)
		{
			return response.Content.ReadAsStreamAsync(ct);
		}

		public static string GetMessageSynchronously(this HttpResponseMessage response)
		{
			try
			{
				if (response?.Content != null)
				{
					var task = response.Content.ReadAsByteArrayAsync();
					// The read is never awaited: only a body already fully buffered is used;
					// otherwise the message is empty.
					var content = task.IsCompleted ? task.Result : null;
					if (content != null)
						return Encoding.UTF8.GetString(content, 0, content.Length);
				}
			}
			catch (Exception)
			{
				// ignore errors trying to get the message
			}
			return "";
		}
	}
}
