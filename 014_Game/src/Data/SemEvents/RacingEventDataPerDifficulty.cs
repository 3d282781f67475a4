/*
 * Row type for the "EventRaceDataPerDifficulty" table, keyed by the difficulty's enum value (Easy
 * 0, Medium 1, Hard 2). RacingEventV2.Initialize copies each row's ScoreRequire and EntryCost into
 * every race of that difficulty.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.SemEvents
{
    public class RacingEventDataPerDifficulty : BaseData, GenericElement<int>
    {
        public int Id => (int)Difficulty;
        public EventDebugRace.EventRaceDifficulty Difficulty { get; set; }
        public int ScoreRequire { get; set; }
        public int EntryCost { get; set; }

        private static GameDataTableDict<int, RacingEventDataPerDifficulty> _dataTable;
        public static GameDataTableDict<int, RacingEventDataPerDifficulty> DataTable => _dataTable ?? (_dataTable = GameDatabase.FindDict<int, RacingEventDataPerDifficulty>("EventRaceDataPerDifficulty"));
    }
}
