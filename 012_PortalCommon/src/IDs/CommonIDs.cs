namespace Portal.Common.IDs
{
    /// <summary>
    /// Leaderboard and token identifiers shared by the services.
    /// </summary>
    public static class CommonIDs
    {
        /// <summary>
        /// Global Trophies Leaderboard ID.
        /// </summary>
        public const string TrophyLeaderboardId = "GLOBAL_TROPHY_live";

        /// <summary>
        /// Global Boat Order Leaderboard ID.
        /// </summary>
        public const string BoatOrderLeaderboardId = "boatorder";

        /// <summary>
        /// Used by the Token Service to generate and process tokens reporting the boat order score.
        /// </summary>
        public const string BoatOrderTokenID = "score_boatorder";

        /// <summary>
        /// Builds a suffix from the flags, giving "", "_d", "_c" or "_d_c" in that fixed order.
        /// </summary>
        public static string GetCompatibilityString(bool isDeveloper, bool isCheater)
        {
            return (isDeveloper ? "_d" : string.Empty) + (isCheater ? "_c" : string.Empty);
        }
    }
}
