/*
 * Reads the "CarStatsRating" list table once. Its first row serves as rating multipliers and its
 * second row as rating ratios. If the table or a row is missing, the shared CarStats.One is
 * returned.
 */
using System.Linq;

using Ixtarex.Engine;

using Game.Utils;

namespace Game.Data.Cars
{
    static class CarStatsMeta
    {
        #region Static

        private static GameDataTableList<CarStats> _ratingTable = null;

        #endregion

        #region Properties

        public static GameDataTableList<CarStats> RatingTable
        {
            get { return _ratingTable ?? (_ratingTable = GameDatabase.FindList<CarStats>("CarStatsRating")); }
        }

        public static CarStats RatingMultipliers
        {
            // Returns the stored row or the shared One instance itself, not a copy.
            get { return RatingTable?.ElementAtOrDefault(0) ?? CarStats.One; }
        }

        public static CarStats RatingRatios
        {
            get { return RatingTable?.ElementAtOrDefault(1) ?? CarStats.One; }
        }

        #endregion
    }
}
