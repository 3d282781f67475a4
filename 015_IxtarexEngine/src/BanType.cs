/*
 * Ban states, with NotBanned at -1 ahead of the zero-based ban kinds.
 */
namespace Ixtarex.Engine
{
    public enum BanType
    {
        NotBanned = -1,
        Total = 0,
        Social,
        JailBrokenDevice,
        BannedFromEvents
    }
}
