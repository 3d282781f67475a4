/*
 * Lazily loads and caches the "BrandLogoColors" table, whose rows pair an integer ID with a colour
 * stored as a uint.
 */
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Misc
{
    static public class BrandLogoColors
    {
        static GameDataTableList<BrandLogoColorsData> _table;
        static public GameDataTableList<BrandLogoColorsData> Table
        {
            get { return _table == null ? _table = GameDatabase.FindList<BrandLogoColorsData>("BrandLogoColors") : _table; }
        }
    }

    public class BrandLogoColorsData : BaseData
    {
        public int ID { get; set; }
        public uint Color { get; set; }
    }
}
