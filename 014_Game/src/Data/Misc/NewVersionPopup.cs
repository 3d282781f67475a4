/*
 * Lazily loads the "New_Versions_Slides" table as a string-keyed dictionary. Each row names the
 * slides set for one version.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Misc
{
    static public class NewVersionPopups
    {
        static GameDataTableDict<string, NewVersionPopup> _table;
        static public GameDataTableDict<string, NewVersionPopup> Table
        {
            get { return _table == null ? _table = GameDatabase.FindDict<string, NewVersionPopup>("New_Versions_Slides") : _table; }
        }
    }

    public class NewVersionPopup : BaseData, GenericElement<string>
    {
        /// <summary>
        /// The key is built as Major.Minor, so Major 3 and Minor 12 give "3.12". Rows with equal
        /// numbers share a key.
        /// </summary>
        public string Id { get { return string.Format("{0}.{1}", Major, Minor); } }
        public int Major { get; set; } = 0;
        public int Minor { get; set; } = 0;
        public string SlidesSet { get; set; } = string.Empty;
    }
}
