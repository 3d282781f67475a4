/*
 * Bit values for the work done while waiting. Default sets both bits, giving the value 3.
 */
namespace Ixtarex.Engine
{
    public enum WaitAndWorkOptions
    {
        None                = 0,
        ExecuteContexts     = 1 << 0,
        ExecuteNativeTasks  = 1 << 1,
        Default             = ExecuteContexts | ExecuteNativeTasks
    };
}
