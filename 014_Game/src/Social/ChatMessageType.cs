/*
 * Chat message kinds; Count evaluates to 4, one past SystemNotice.
 */
namespace Game.Social
{
    public enum ChatMessageType
    {
        Invalid = 0,
        RegularChat = 1,
        SocialNotice,
        SystemNotice,
        Count
    }
}
