/*
 * Chat result codes as ints, with GameSpecific set apart at 1000.
 */
namespace Ixtarex.Engine
{
    public enum ChatOperationResult : int 
    {
        Success = 0,
        Failed = 1,

        IgnoringLanguageChanges = 2,

        GameSpecific = 1000,
    }
}
