/*
 * Adds a ReadAsStreamAsync overload that takes a CancellationToken, applying WithCancellation to
 * the parameterless read; AlertListener.Listen uses it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	public static class MoreHttpContent
	{
		public async static Task<System.IO.Stream> ReadAsStreamAsync(this HttpContent httpContent, CancellationToken ct)
		{
			return await httpContent.ReadAsStreamAsync().WithCancellation(false, ct);
		}
	}
}
