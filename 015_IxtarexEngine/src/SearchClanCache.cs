/*
 * Stores clans from searches, keyed by id and stamped with server time, and hands out random
 * selections. AddOrReplace and TakeRandom first drop entries older than Expiration and raise
 * CacheChanged on change. TakeRandom can keep returning the same list, reshuffled, until
 * Expiration has passed since its last fresh pick.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public class SearchClanCache
	{
		private World world;

		public TimeSpan Expiration { get; set; } = TimeSpan.FromSeconds(900);

		[SyncReliable]
		[Serialize]
		private Dictionary<string, ClanHolder> cache = new Dictionary<string, ClanHolder>();

		public SearchClanCache(World world, int expirationInSeconds)
		{
			this.world = world;
			Expiration = TimeSpan.FromSeconds(expirationInSeconds);
		}

		public DateTime ServerTime => world.GetServerTime() ?? DateTime.MinValue;

		public event EventHandler CacheChanged;

		public void AddOrReplace(List<Clan> clans)
		{
			// CacheChanged is raised here even when clans is empty.
			RemoveAllExpired();
			foreach (var clan in clans)
			{
				cache[clan.Id] = new ClanHolder(world)
				{
					Clan = clan
				};
			}

			CacheChanged?.Invoke(this, EventArgs.Empty);
		}

		private int RemoveAllExpired()
		{
			// The keys are copied with ToList before removal, because removing from the dictionary
			// while enumerating it would throw.
			var toremove = cache.Keys.Where(key =>
			{
				var now = ServerTime;
				return now > cache[key].Timestamp + Expiration;
			}).ToList();

			foreach (var id in toremove)
			{
				cache.Remove(id);
			}

			return toremove.Count;
		}

		/// <summary>
		/// Until server time is known, ServerTime is MinValue, which is below lastCall plus
		/// Expiration, so the stored list (initially empty) is returned.
		/// </summary>
		private DateTime lastCall = DateTime.MinValue;
		private List<Clan> lastCallClans = new List<Clan>();
		private Random rng = new Random();

		public List<Clan> TakeRandom(int amount = 100, bool keepSameUntilExpires = true)
		{
			var removed = RemoveAllExpired();
			if (removed > 0)
			{
				CacheChanged?.Invoke(this, EventArgs.Empty);
			}
			if (keepSameUntilExpires)
			{			
				// With 900 s and a fresh pick at 10:00:00, a call at 10:14:59 returns the same
				// list reshuffled, whatever amount is.
				if (ServerTime < lastCall + Expiration)
				{
					lastCallClans.Shuffle(rng);
					return lastCallClans;
				}
			}
			// For example, asking for 100 with only 60 cached returns null and leaves lastCall
			// unchanged.
			if (amount > cache.Count)
			{
				return null;
			}
			lastCall = ServerTime;
			// Take keeps the first entries in dictionary order, and only their order is
			// randomized. Callers receive this same list instance, which later calls reshuffle in
			// place.
			lastCallClans = cache.Values.Take(amount).Select(x => x.Clan).ToList();
			lastCallClans.Shuffle(rng);
			return lastCallClans;
		}
	}
}
