/*
 * Lazily fetches the "Credits_Entries" list from GameDatabase; each entry holds one text line.
 */
using Game.Data.Generic;
using Newtonsoft.Json;
using Game.Utils;

namespace Game.Data
{
    public class CreditsEntries
    {
        private static GameDataTableList<CreditEntryData> _table;

        public static GameDataTableList<CreditEntryData> Table => _table ?? (_table = GameDatabase.FindList<CreditEntryData>("Credits_Entries"));
    }

    public class CreditEntryData : BaseData
    {
        public string Text { get; set; } = string.Empty;
    }
}
