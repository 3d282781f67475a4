/*
 * Keeps one shared reward list per table name and turns a reward's parallel id and quantity lists
 * into a token table. GetChapterRewardsList creates the list on the first request for a name and
 * returns that same instance on every later call. GetRewards walks TokenIdList by index and pairs
 * each id with the quantity at the same index.
 */
using Game.Data.Cells;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Utils.TokenTables;
using Ixtarex.Engine;

namespace Game.Data
{
    public class ChapterRewardsList : DataList<ChapterReward>
    {
        public ChapterRewardsList(string tableName) : base(tableName) { }
    }

    public static class ChaptersRewardDict
    {
        public static ChapterRewardsList GetChapterRewardsList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }

            // The new list is stored before it is returned, so later callers with this name get
            // this same instance.
            Table[tableName] = new ChapterRewardsList(tableName);
            return Table[tableName];
        }

        static System.Collections.Generic.Dictionary<string, ChapterRewardsList> Table = new System.Collections.Generic.Dictionary<string, ChapterRewardsList>();
    }

    public class ChapterReward : Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<string>
    {
        public string Id { get; set; } = string.Empty;

        public System.Collections.Generic.List<string> TokenIdList { get; set; } = new System.Collections.Generic.List<string>();

        public System.Collections.Generic.List<int> TokenQtyList { get; set; } = new System.Collections.Generic.List<int>();

        public BaseTokenTable GetRewards(bool ignoreChapterToken = true)
        {
            BaseTokenTable rewardTable = new BaseTokenTable();

            for (int i = 0; i < TokenIdList.Count; i++)
            {
                // With the default argument, entries with this id are skipped; passing false keeps
                // them.
                if (ignoreChapterToken && TokenIdList[i] == "unlock_series_chapter_complete")
                {
                    continue;
                }

                // A short quantity list is padded with zero: ids [a, b, c] with quantities [5, 2]
                // give a:5, b:2, c:0.
                if (i < TokenQtyList.Count)
                {
                    rewardTable.Add(TokenIdList[i].ToToken(), TokenQtyList[i], false);
                }
                else
                {
                    rewardTable.Add(TokenIdList[i].ToToken(), 0, false);
                }
            }

            return rewardTable;
        }
    }
}
