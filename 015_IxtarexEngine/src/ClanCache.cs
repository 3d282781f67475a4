/*
 * Caches clans by id, each stamped with the server time when it was added. Entries expire lazily:
 * GetClan returns a cached clan until Expiration has passed since its stamp, then evicts it and
 * returns null. AddOrReplace inserts or overwrites an entry. Every change raises CacheChanged.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	class ClanHolder
	{
		private World world;
		public Clan Clan { get; set; }
		public DateTime Timestamp { get; set; }
		public ClanHolder(World world)
		{
			this.world = world;
			// Without a server time the stamp is MinValue, so the entry is evicted on the first
			// read once server time is known.
			Timestamp = world.GetServerTime() ?? DateTime.MinValue;
		}
	}

	public class ClanCache
	{
		private World world;

		/// <summary>
		/// The constructor always overwrites this default.
		/// </summary>
		public TimeSpan Expiration { get; set; } = TimeSpan.FromSeconds(300);

		[SyncReliable]
		[Serialize]
		private Dictionary<string, ClanHolder> cache = new Dictionary<string,ClanHolder>();

		public ClanCache(World world, int expirationInSeconds)
		{
			this.world = world;
			Expiration = TimeSpan.FromSeconds(expirationInSeconds);
		}

		public DateTime ServerTime => world.GetServerTime() ?? DateTime.MinValue;

		public event EventHandler CacheChanged;

		public Clan GetClan(string fedId)
		{
			if (cache.ContainsKey(fedId))
			{
				var clan = cache[fedId];

				var now = ServerTime;
				// The check is strictly greater: with 300 s, an entry stamped 10:00:00 is returned
				// at 10:05:00 and evicted at 10:05:01.
				if (now > clan.Timestamp + Expiration)
				{
					cache.Remove(fedId);
					CacheChanged?.Invoke(this, EventArgs.Empty);
					return null;
				}

				return clan.Clan;
			}
			return null;
		}

		public void AddOrReplace(Clan clan)
		{
			var ch = new ClanHolder(world)
			{
				Clan = clan
			};

			if (cache.ContainsKey(clan.Id))
			{
				cache[clan.Id] = ch;
			}
			else
			{
				cache.Add(clan.Id, ch);
			}

			CacheChanged?.Invoke(this, EventArgs.Empty);
		}		
	}
}
