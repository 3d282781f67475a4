/*
 * Cell for a track reference whose stored value is looked up as a key in Tracks.Table.
 */
using Game.Data.Generic.Cells;
using Game.Utils;

namespace Game.Data.Cells
{
    public class TrackCell : GameDataCell<Track>
    {
        #region GameDataCell

        protected override GameData<Track> GetGameData() =>
            Tracks.Table.GetByKey(Value);

        #endregion
    }
}
