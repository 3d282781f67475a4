/*
 * Network packet kinds as zero-based int codes, from Ping at 0 to Custom at 4.
 */
namespace Ixtarex.Engine
{
    public enum NetworkPacketType : int
    {
        Ping = 0,
        Synchronization,
        RPC,
        Frame,
        Custom
    }
}
