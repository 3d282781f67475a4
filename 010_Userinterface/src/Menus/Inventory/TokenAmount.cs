/*
 * Pairs a token with a count and a flag that marks the entry as special.
 */
namespace UserInterface.Menus.Inventory
{
    public struct TokenAmount
    {
        public Game.Data.Token token;
        public int amount;
        public bool isSpecial;
    }
}
