/*
 * Cell for an emote reference: the constructors hand an id or another cell to the base, and the
 * game data is found by converting the stored value with ToEmoteData.
 */
using Game.Data.Extensions;
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class EmoteCell : GameDataCell<Emote>
    {
        #region Constructors

        public EmoteCell()
        { }

        public EmoteCell(string id)
            : base(id)
        { }

        public EmoteCell(EmoteCell other)
            : base(other)
        { }

        #endregion

        #region GameDataCell

        protected override GameData<Emote> GetGameData() =>
            Value.ToEmoteData();

        #endregion
    }
}
