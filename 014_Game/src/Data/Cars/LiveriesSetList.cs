/*
 * Loads every row of the "LiveriesSets" table into one static list on first access. That list is
 * shared by all callers, and CarCustomization filters it by sticker pack.
 */
using System.Collections.Generic;
using System.Linq;

using Game.Utils;
using Game.Data.Generic;

namespace Game.Data.Cars
{
    public class LiveriesSetList : DataList<LiverySet>
    {
        private static List<LiverySet> _list = null;
        public static List<LiverySet> List
        {
            get
            {
                // Once built, the list is kept for the rest of the run.
                return _list ?? (_list = GameDatabase.FindDict<string, LiverySet>("LiveriesSets").GetValues().Select(d => d.Data).ToList());
            }
        }

        public LiveriesSetList(string tableName) : base(tableName)
        {
        }
    }
}
