/*
 * A single token and amount pair that can stand as an entry of a token table; Token resolves
 * through the cell and is null when unset.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.TokenTables;
using Newtonsoft.Json;

namespace Game.Data
{
    public class RecipeToken : BaseData, ITokenTableEntry
    {
        public TokenCell TokenID { get; set; }
        public int Amount { get; set; }
        public Token Token => TokenID?.Data;

        public RecipeToken() { }

        public RecipeToken(TokenCell token, int amount)
        {
            // The given cell is passed to a new TokenCell rather than stored directly.
            TokenID = new TokenCell(token);
            Amount = amount;
        }
    }
}
