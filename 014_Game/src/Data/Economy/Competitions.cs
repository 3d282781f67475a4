/*
 * Loads the competition parameters list and the leagues and tasks tables by name on first access,
 * then caches them in static fields. Parameters picks one active parameter row, and FirstLeague
 * gives the league with the lowest Level.
 */
using System.Linq;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Data.Cells;

namespace Game.Data.Economy
{
    public static class Competitions
    {
        private static GameDataTableList<CompetitionParameters> _parametersTable = null;
        private static CompetitionParameters _parameters = null;
        private static GameDataTableDict<string, CompetitionLeague> _leaguesTable = null;
        private static GameDataTableDict<string, CompetitionTask> _tasksTable = null;

        public static GameDataTableList<CompetitionParameters> ParametersTable
        {
            get { return _parametersTable ?? (_parametersTable = GameDatabase.FindList<CompetitionParameters>("Competition_Parameters")); }
        }

        public static CompetitionParameters Parameters
        {
            // Takes the first row with IsActive set. It falls back to Empty when no row is active
            // or the table is null, and caches whichever it finds, so toggling IsActive later has
            // no effect.
            get { return _parameters ?? (_parameters = ParametersTable?.FirstOrDefault(p => p.IsActive) ?? CompetitionParameters.Empty); }
        }

        public static GameDataTableDict<string, CompetitionLeague> LeaguesTable
        {
            get { return _leaguesTable ?? (_leaguesTable = GameDatabase.FindDict<string, CompetitionLeague>("Competition_Leagues")); }
        }

        public static CompetitionLeague FirstLeague
        {
            // Recomputed on every access. OrderBy is stable, so leagues with equal Level keep
            // their table order, and an empty or missing table gives CompetitionLeague.Empty.
            get { return LeaguesTable?.OrderBy(l => l.Level).FirstOrDefault() ?? CompetitionLeague.Empty; }
        }

        public static GameDataTableDict<string, CompetitionTask> TasksTable
        {
            get { return _tasksTable ?? (_tasksTable = GameDatabase.FindDict<string, CompetitionTask>("Competition_Tasks")); }
        }
    }

    public class CompetitionParameters : BaseData
    {
        public static readonly CompetitionParameters Empty = new CompetitionParameters();

        public bool IsActive { get; set; }
        public int NumClans { get; set; }
        public int PromoteQty { get; set; }
        public int DemoteQty { get; set; }
        /// <summary>
        /// Both durations default to TimeCells whose span type is seconds.
        /// </summary>
        public TimeCell Duration { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);
        public TimeCell PauseDuration { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);
        public int MinLevel { get; set; }

        public TokenCell ScoreTokenID { get; set; }
        /// <summary>
        /// Null when no score token cell is set.
        /// </summary>
        public Token ScoreToken { get { return ScoreTokenID == null ? null : ScoreTokenID.Data; } }

        public SkipCostTokenTable SkipCost { get; set; } = new SkipCostTokenTable();
    }
}
