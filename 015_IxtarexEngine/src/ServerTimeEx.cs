/*
 * Extensions that return the server's current time. On the server this is DateTime.UtcNow, and on
 * a client it is the connection's ServerTime. The async form waits for the client link and throws
 * TaskCanceledException if there is no connection. The synchronous form returns null instead.
 */
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	public static class ServerTimeEx
	{
		public static async Task<System.DateTime> GetServerTime(this World world, CancellationToken ct)
		{
			if (world.IsServer())
			{
				return System.DateTime.UtcNow;
			}
			ClientLink client = await world.GetClient().GetCurrentClientLinkAsync(ct);
			ct.ThrowIfCancellationRequested();
			if (client.Connection != null)
			{
				return client.Connection.ServerTime;
			}
			throw new TaskCanceledException();
		}

		public static System.DateTime? GetServerTime(this World world)
		{
			if (world.IsServer())
			{
				return System.DateTime.UtcNow;
			}
			return world.GetClient().CurrentClientLink?.Connection?.ServerTime;
		}
	}
}
