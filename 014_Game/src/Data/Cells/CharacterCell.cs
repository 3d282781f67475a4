/*
 * Cell for a character reference: the constructors hand an id or another cell to the base, and the
 * game data is found by converting the stored value with ToCharacterData.
 */
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class CharacterCell : GameDataCell<Character>
    {
        #region Constructors

        public CharacterCell()
        { }

        public CharacterCell(string id)
            : base(id)
        { }

        public CharacterCell(CharacterCell other)
            : base(other)
        { }

        #endregion

        #region GameDataCell

        protected override GameData<Character> GetGameData() =>
            Value.ToCharacterData();

        #endregion
    }
}
