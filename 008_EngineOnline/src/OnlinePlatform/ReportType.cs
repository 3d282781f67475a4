/*
 * Lists report reasons, with None as the zero default.
 */
namespace EngineOnline.OnlinePlatform
{
    public enum ReportType
    {
        None,
        IndecentLanguage,
        Flaming,
        Spamming,
        InappropriateName
    }
}
