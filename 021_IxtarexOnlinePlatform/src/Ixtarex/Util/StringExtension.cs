namespace Ixtarex.Util
{
	public static class StringExtension
	{
		/// <summary>
		/// The text cut to at most maxLength characters; null stays null.
		/// </summary>
		public static string Truncate(this string text, int maxLength)
		{
			return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
		}

		/// <summary>
		/// Every occurrence of any of the given characters replaced by one character.
		/// </summary>
		public static string Replace(this string text, char[] oldChars, char newChar)
		{
			var chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (System.Array.IndexOf(oldChars, chars[i]) >= 0)
				{
					chars[i] = newChar;
				}
			}
			return new string(chars);
		}
	}
}
