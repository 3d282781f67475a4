/*
 * Converts string keys into token rows or token data, with a safe variant that falls back to
 * Token.Empty. It also scales a token's order difficulty by an amount and refills collections from
 * lists of token ids.
 */
using System.Collections.Generic;
using Game.Utils;

namespace Game.Data.Extensions
{
	public static class TokenExtensions
	{
		public static GameData<Token> ToTokenData(this string self) => Tokens.Table.GetByKey(self);
		public static Token ToToken(this string self) => self.ToTokenData()?.Data;
		public static Token ToSafeToken(this string self) => self.ToToken() ?? Token.Empty;

		/// <summary>
		/// A null token counts as difficulty 0; for example, difficulty 1.5 with amount 4 gives 6.
		/// </summary>
		public static float CalcOrderDifficulty(this Token self, int amount) => (self?.OrderDifficulty ?? 0) * amount;

		public static void FromTokenIds(this ICollection<Token> self, IEnumerable<string> input)
		{
			// Existing contents are discarded first; ids with no valid row are skipped, while
			// input order and duplicates are kept.
			self.Clear();
			foreach (var id in input)
			{
				var data = Tokens.Table.GetByKey(id);

				if (data != null && data.IsValid)
					self.Add(data?.Data);
			}
		}

		public static void FromTokenIds(this ICollection<GameData<Token>> self, IEnumerable<string> input)
		{
			self.Clear();
			foreach (var id in input)
			{
				var data = Tokens.Table.GetByKey(id);

				if (data != null && data.IsValid)
					self.Add(data);
			}
		}
	}
}
