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
        SpecialEvent
    }

}
