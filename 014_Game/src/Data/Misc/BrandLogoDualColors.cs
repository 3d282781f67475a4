/*
 * Lazily loads and caches the "BrandLogoDualColors" table, whose rows give one ID two colours
 * stored as uint: one for the background and one for the icon.
 */
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Misc
{
    static public class BrandLogoDualColors
    {
        static GameDataTableList<BrandLogoDualColorsData> _table;
        static public GameDataTableList<BrandLogoDualColorsData> Table
        {
            get { return _table == null ? _table = GameDatabase.FindList<BrandLogoDualColorsData>("BrandLogoDualColors") : _table; }
        }
    }

    public class BrandLogoDualColorsData : BaseData
    {
        public int ID { get; set; }
        public uint ColorBG { get; set; }
        public uint ColorIcon { get; set; }
    }
}
