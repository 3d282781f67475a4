/*
 * Lists chat room states: idle, listening, or one of two disconnect reasons.
 */
namespace EngineOnline.OnlinePlatform
{
    public enum ChatRoomState
    {
        Idle,
        Listening,
        DisconnectedReplacedConnection,
        DisconnectedIdleRoom
    }
}
