/*
 * Adds a token-taking ReadLineAsync, applying WithCancellation to the parameterless read;
 * AlertListener.Read calls it per line.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	public static class MoreStreamReader
	{
		public async static Task<string> ReadLineAsync(this System.IO.StreamReader reader, CancellationToken ct)
		{
			return await reader.ReadLineAsync().WithCancellation(false, ct);
		}
	}
}
