/*
 * Chat operation results; GameSpecific sits at 1000, well apart from the general codes.
 */
namespace Game.Social
{
    public enum ChatOperationResult
    {
        Success = 0,
        Failed = 1,
        IgnoringLanguageChanges = 2,

        GameSpecific = 1000
    }
}
