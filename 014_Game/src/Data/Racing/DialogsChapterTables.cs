/*
 * Loads dialog chapter rows, where each row ties localized dialog text to a race and to the moment
 * in a race or tutorial when it should appear. A static cache keeps one chapter table per table
 * name and builds it on first request. Each row holds parallel lists of title, body, character
 * model and character ids, a dialog display type, and an optional camera focus field.
 */
using System.Collections.Generic;
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;
using static Game.Data.Racing.DialogChapter;

namespace Game.Data.Racing
{
    public static class DialogsChapterTables
    {
        /// <summary>
        /// Shared by all callers; nothing removes entries, so a table stays cached for the life of
        /// the process once requested.
        /// </summary>
        static Dictionary<string, DialogChapterTable> Table = new Dictionary<string, DialogChapterTable>();

        /// <summary>
        /// Returns the cached table for the name, or builds one from that table name, stores it and
        /// returns it; a null name makes the dictionary throw.
        /// </summary>
        public static DialogChapterTable GetDialogsChapterTable(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }
            else
            {
                Table[tableName] = new DialogChapterTable(tableName);
                return Table[tableName];
            }
        }
    }

    public class DialogChapterTable : DataList<DialogChapter>
    {
        public DialogChapterTable(string tableName) : base(tableName) { }
    }

    public class DialogChapter : BaseData, GenericElement<string>
    {
        /// <summary>
        /// The chapter dialog id is the row key, so two rows with the same id cannot both be told
        /// apart by key.
        /// </summary>
        public string Id => ChapterDialogID;
        public string ChapterDialogID { get; set; } = string.Empty;
        public string RaceID { get; set; } = string.Empty;

        /// <summary>
        /// Picks which race or tutorial moment shows this dialog; the allowed values are the
        /// momentTriggerID members below.
        /// </summary>
        public momentTriggerID MomentTriggerID { get; set; }

        public string MC_FocusCamOnRace { get; set; } = string.Empty;

        public dialogTypeId DialogTypeID { get; set; }
        public List<string> TitleID { get; set; } = new List<string>();
        public List<string> BodyID { get; set; } = new List<string>();
        public List<string> Character3D { get; set; } = new List<string>();
        public List<string> CharacterID { get; set; } = new List<string>();

        public enum momentTriggerID
        {
            ChapterComplete,
            BeginRace,
            EndRaceWin,
            EndRaceLose,
            BeforeCarMoves,
            AfterCarMoves,
            TutorialRaceBrake,
            TutorialRaceSlowDown,
            TutorialRaceStartAutoMode,
            TutorialRaceStart
        }

        public enum dialogTypeId
        {
            Default,
            Small,
            Popup
        }
    }
}
