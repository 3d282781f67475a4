/*
 * Keeps one ChapterTrophiesList of TrophyReward entries per table name, creating it on the first
 * request and returning that same instance on later calls.
 */
using Ixtarex.Engine;
using Game.Data.Generic;
using System.Collections.Generic;

namespace Game.Data
{
    public class ChapterTrophiesList : DataList<TrophyReward>
    {
        public ChapterTrophiesList(string tableName) : base(tableName) { }
    }

    public static class ChapterTrophiesDict
    {
        public static ChapterTrophiesList GetChapterTrophiesList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }

            Table[tableName] = new ChapterTrophiesList(tableName);
            return Table[tableName];
        }

        /// <summary>
        /// Keyed by table name and filled only through GetChapterTrophiesList.
        /// </summary>
        static Dictionary<string, ChapterTrophiesList> Table = new Dictionary<string, ChapterTrophiesList>();
    }
}
