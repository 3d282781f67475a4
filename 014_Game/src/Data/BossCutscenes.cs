/*
 * Defines the rows of the boss cutscene table and exposes that table, keyed by race chapter,
 * through a static accessor. Each row ties a race chapter to a boss character, a clip name, a UI
 * path and an action string.
 */
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class BossCutscenes
    {
        static GameDataTableDict<string, BossCutscene> _table;

        /// <summary>
        /// Set once, when the class is first initialized, from the database table named
        /// "BossCutscene".
        /// </summary>
        public static GameDataTableDict<string, BossCutscene> Table =
            _table ?? (_table = GameDatabase.FindDict<string, BossCutscene>("BossCutscene"));
    }

    public class BossCutscene : Generic.BaseData, GenericElement<string>
    {
        /// <summary>
        /// A row's key is its RaceChapterID, so two rows for the same chapter share one key.
        /// </summary>
        public string Id => RaceChapterID;
        public string CharacterBossID { get; set; } = string.Empty;
        public string BossClipName { get; set; } = string.Empty;
        public string BossUIPath { get; set; } = string.Empty;
        public string RaceChapterID { get; set; } = string.Empty;

        public string VSSAction { get; set; } = string.Empty;
    }
}
