/*
 * Resolves a string key to a character row or its data; ToSafeCharacter substitutes
 * Character.Default when that comes back null.
 */
using Game.Utils;

namespace Game.Data.Extensions
{
	public static class CharacterExtensions
	{
		public static GameData<Character> ToCharacterData(this string self) => Characters.Table.GetByKey(self);
		public static Character ToCharacter(this string self) => self.ToCharacterData()?.Data;
		public static Character ToSafeCharacter(this string self) => self.ToCharacter() ?? Character.Default;
	}
}
