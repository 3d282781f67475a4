/*
 * Lazily loads and caches the "BrandLogoIcon" table, mapping each integer ID to a path. Unlike the
 * background rows, Path has no default and may be null.
 */
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Misc
{
    static public class BrandLogoIcon
    {
        static GameDataTableList<BrandLogoIconData> _table;
        static public GameDataTableList<BrandLogoIconData> Table
        {
            get { return _table == null ? _table = GameDatabase.FindList<BrandLogoIconData>("BrandLogoIcon") : _table; }
        }
    }

    public class BrandLogoIconData : BaseData
    {
        public int ID { get; set; }
        public string Path { get; set; }
    }
}
