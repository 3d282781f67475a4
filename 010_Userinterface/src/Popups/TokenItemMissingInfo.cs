/*
 * Pairs a Token with an integer index that starts at zero.
 */
using Game.Data;

namespace UserInterface.Popups
{
	public class TokenItemMissingInfo
	{
		public Token 	token;
		public int 		index = 0;
	}
}
