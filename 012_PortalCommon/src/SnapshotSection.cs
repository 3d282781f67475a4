namespace Portal.Common
{
    /// <summary>
    /// The snapshot consumes data from different subsections (mainly customer lookup and inventory lookup) to
    /// create a "lookup" summary containing the most important references defined in those sections.
    /// It's main purpose is to perform quick lookups, as such the field values must be extracted prior to adding it
    /// to the profile request.
    /// </summary>
    public static class SnapshotSection
    {
        /// <summary>
        /// Path of the snapshot section; the names below are keys within it.
        /// </summary>
        public const string Selector = "game.snapshot";

        public const string PlayerName = "PlayerName";
        
        public const string PlayerLevel = "PlayerLevel";
        
        public const string HardCurrency = "HardCurrency";

        public const string SoftCurrency = "SoftCurrency";

        /// <summary>
        /// Key name within the snapshot; the other names here are keys too and must match what
        /// readers of the snapshot expect.
        /// </summary>
        public const string Key = "Key";
        
        /// <summary>
        /// Specifies the player native cliennt formation (WILD or BLOCK)
        /// </summary>
        public const string CredType = "CredType";
        
        /// <summary>
        /// Beamer player control
        /// </summary>
        public const string BPCToken = "BPCToken";
    }
}
