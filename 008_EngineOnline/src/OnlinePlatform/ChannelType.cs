/*
 * Distinguishes a room from a channel, with Undefined as the zero default.
 */
namespace EngineOnline.OnlinePlatform
{
    public enum ChannelType
    {
        Undefined,
        Room,
        Channel
    }
}
