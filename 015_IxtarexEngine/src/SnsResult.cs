/*
 * Int result codes for Sns operations, from Ok at 0 to Ignored at 5.
 */
namespace Ixtarex.Engine
{
    public enum SnsResult : int
    {
        Ok = 0,
        NotSent = 1,
        Cancelled = 2,
        Failed = 3,
        Connecting = 4,
        Ignored = 5,
    }
}
