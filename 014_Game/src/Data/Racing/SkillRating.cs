/*
 * Holds skill rating tuning rows, such as starting, minimum and maximum skill level, an exponent,
 * list length and AFK and auto-drive values, keyed by string id and fetched once from the game
 * database.
 */
using Ixtarex.Engine.TableLoader;
using Game.Utils;
using Game.Data.Generic;

namespace Game.Data.Racing
{
    public static class SkillRatings
    {
        static GameDataTableDict<string, SkillRating> _table = null;

        /// <summary>
        /// The table name is the type name with "Data" appended, so this reads "SkillRatingData",
        /// not "SkillRating".
        /// </summary>
        public static GameDataTableDict<string, SkillRating> Table => _table ?? (_table = GameDatabase.FindDict<string, SkillRating>(nameof(SkillRating) + "Data"));
    }

    public class SkillRating : BaseData, GenericElement<string>
    {
        public string Id => ID;
        public string ID { get; set; } = string.Empty;

        public int StartingSkillLevel { get; set; }

        public int MinSkillLevel { get; set; }

        public int MaxSkillLevel { get; set; }

        public int SkillLevelExponent { get; set; }

        public int EventListLength { get; set; }

        /// <summary>
        /// Starts at 10 before any loaded value is assigned to it.
        /// </summary>
        public float AfkPauseTime { get; set; } = 10;

        public int IgnoreAfkMultiplier { get; set; }

        public float AutoDriveIgnoreValue { get; set; }

        public int AutoDriveSkillScoreValue { get; set; }
    }
}
