/*
 * Resolves a string key to an emote row or its data; the safe variant falls back to Emote.Empty
 * instead of null.
 */
using Game.Utils;

namespace Game.Data.Extensions
{
	public static class EmoteExtensions
	{
		public static GameData<Emote> ToEmoteData(this string self) => Emotes.Table.GetByKey(self);
		public static Emote ToEmote(this string self) => self.ToEmoteData()?.Data;
		public static Emote ToSafeEmote(this string self) => self.ToEmote() ?? Emote.Empty;
	}
}
