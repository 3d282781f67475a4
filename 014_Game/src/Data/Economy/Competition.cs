/*
 * Lazily loads and caches the competition parameter, league and task tables from GameDatabase by
 * name, and derives the active parameters and the lowest-level league from them.
 */
using System.Linq;
using Game.Utils;

namespace Game.Data.Economy
{
    public static class Competition
    {
        private static GameDataTableList<CompetitionParameters> _parametersTable;
        public static GameDataTableList<CompetitionParameters> ParametersTable
        {
            get
            {
                // A null lookup result is not cached, so the table is looked up again on the next
                // access.
                return _parametersTable ?? (_parametersTable = GameDatabase.FindList<CompetitionParameters>("Competition_Parameters"));
            }
        }
        private static CompetitionParameters _parameters;
        public static CompetitionParameters Parameters
        {
            get
            {
                // Picks the first row marked active; with no table or no active row it falls back
                // to Empty, and whichever value is chosen is kept for all later reads.
                return _parameters ?? (_parameters = ParametersTable?.FirstOrDefault(p => p.IsActive) ?? CompetitionParameters.Empty);
            }
        }


        private static GameDataTableDict<string, CompetitionLeague> _leaguesTable;
        public static GameDataTableDict<string, CompetitionLeague> LeaguesTable
        {
            get
            {
                return _leaguesTable ?? (_leaguesTable = GameDatabase.FindDict<string, CompetitionLeague>("Competition_Leagues"));
            }
        }

        public static CompetitionLeague FirstLeague
        {
            get
            {
                // Not cached: the table is sorted by Level on every read, ties keep table
                // enumeration order, and a missing or empty table yields Empty.
                return LeaguesTable?.OrderBy(l => l.Level).FirstOrDefault() ?? CompetitionLeague.Empty;
            }
        }

        private static GameDataTableDict<string, CompetitionTask> _tasksTable;
        public static GameDataTableDict<string, CompetitionTask> TasksTable
        {
            get
            {
                return _tasksTable ?? (_tasksTable = GameDatabase.FindDict<string, CompetitionTask>("Competition_Tasks"));
            }
        }
    }
}
