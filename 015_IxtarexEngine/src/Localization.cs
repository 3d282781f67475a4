namespace Ixtarex.Engine
{
    public static class Localization
    {
        /// <summary>
        /// The table of the engine's own technical texts (the "tech." ids the connection reports).
        /// </summary>
        public const string EngineTable = "tech";

        /// <summary>
        /// The localization id of one of the engine's texts, for a [LocalizationString] default:
        /// "LBL_SYNCHRO_ERROR" gives "tech.LBL_SYNCHRO_ERROR".
        /// </summary>
        public static string GetKey(string stringId)
        {
            return new LocId(EngineTable, stringId).FullId;
        }
    }
}
