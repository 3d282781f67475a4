/*
 * Lazily loads the "BrandLogoBackground" table and keeps it in a static field. Each row holds an
 * ID, an image path and three compose strings, all of which default to empty rather than null.
 */
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Misc
{
    static public class BrandLogoBackground
    {
        static GameDataTableList<BrandLogoBackgroundData> _table;
        static public GameDataTableList<BrandLogoBackgroundData> Table
        {
            // If FindList returns null, _table stays null and the lookup runs again on the next
            // access.
            get { return _table == null ? _table = GameDatabase.FindList<BrandLogoBackgroundData>("BrandLogoBackground") : _table; }
        }
    }

    public class BrandLogoBackgroundData : BaseData
    {
        public int ID { get; set; }
        public string Path { get; set; } = string.Empty;
        public string ComposeSide { get; set; } = string.Empty;
        public string ComposeTop { get; set; } = string.Empty;
        public string ComposeRefection { get; set; } = string.Empty;
    }
}
