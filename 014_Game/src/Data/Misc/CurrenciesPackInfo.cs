/*
 * Lazily loads and caches the "CurrencyPackImage" table. Each row links a string Id and a token ID
 * to an image path and two quantity values, which default to empty strings or zero.
 */
using Ixtarex.Engine.TableLoader;
using Game.Utils;
using Game.Data.Generic;

namespace Game.Data.Misc
{
    static public class CurrenciesPackInfo
    {
        static GameDataTableList<CurrencyPackInfo> _table;
        static public GameDataTableList<CurrencyPackInfo> Table
        {
            get { return _table == null ? _table = GameDatabase.FindList<CurrencyPackInfo>("CurrencyPackImage") : _table; }
        }
    }

    public class CurrencyPackInfo : BaseData, GenericElement<string>
    {
        public string Id { get; set; } = string.Empty;
        public string TokenID { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public int VfxQuantity { get; set; } = 0;
        public int MinQuantity { get; set; } = 0;
    }
}
