/*
 * Cell for a token reference: the constructors hand an id or another cell to the base, and the
 * game data is found by converting the stored value with ToTokenData.
 */
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class TokenCell : GameDataCell<Token>
    {
        #region Constructors

        public TokenCell()
        { }

        public TokenCell(string id)
            : base(id)
        { }

        public TokenCell(TokenCell other)
            : base(other)
        { }

        #endregion

        #region GameDataCell

        protected override GameData<Token> GetGameData() =>
            Value.ToTokenData();

        #endregion
    }
}
