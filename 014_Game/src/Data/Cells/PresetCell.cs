/*
 * Cell for a preset reference: the constructors hand an id or another cell to the base, and the
 * stored value is looked up directly as a key in Presets.Table.
 */
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class PresetCell : GameDataCell<Preset>
    {
        #region Constructors

        public PresetCell()
        { }

        public PresetCell(string id)
            : base(id)
        { }

        public PresetCell(PresetCell other)
            : base(other)
        { }

        #endregion

        #region GameDataCell

        protected override GameData<Preset> GetGameData() =>
            Presets.Table.GetByKey(Value);

        #endregion
    }
}
