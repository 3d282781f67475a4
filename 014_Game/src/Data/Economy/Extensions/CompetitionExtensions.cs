/*
 * Turns string keys into competition league and competition task records through the Competitions
 * tables. Each key can be resolved to the table row wrapper or, via its Data, to the record
 * itself.
 */
using GameDataLeague = Game.Utils.GameData<Game.Data.Economy.CompetitionLeague>;
using GameDataTask = Game.Utils.GameData<Game.Data.Economy.CompetitionTask>;

namespace Game.Data.Economy.Extensions
{
    /// <summary>
    /// Some extensions to make the access easier.
    /// </summary>
    public static class CompetitionExtensions
    {
        public static GameDataLeague ToCompetitionLeagueData(this string self) => Game.Data.Economy.Competitions.LeaguesTable.GetByKey(self);
        /// <summary>
        /// The null-conditional access yields null when the key has no league row.
        /// </summary>
        public static CompetitionLeague ToCompetitionLeague(this string self) => self.ToCompetitionLeagueData()?.Data;

        public static GameDataTask ToCompetitionTaskData(this string self) => Game.Data.Economy.Competitions.TasksTable.GetByKey(self);
        public static CompetitionTask ToCompetitionTask(this string self) => self.ToCompetitionTaskData()?.Data;
    }
}
