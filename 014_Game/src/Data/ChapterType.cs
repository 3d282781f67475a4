namespace Game.Data
{
    /// <summary>
    /// Kinds of chapter; None means no chapter.
    /// </summary>
    public enum ChapterType
    {
        None,
        Series,
        Trials,
        SpecialEvent,
        // Named by the UI (010); no chapter of the tables has these types.
        BasicEvents, CarEvents, Daily, Boss, Story, TOURNAMENT
    }

}
