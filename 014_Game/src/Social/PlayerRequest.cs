/*
 * Pairs a pending friend request with the other player's profile info.
 */
using EngineOnline.OnlinePlatform;

namespace Game.Social
{
    public class PlayerRequest
    {
        public SocialRequestObject request;
        public PlayerInfo info;
        public bool isMe;
    }
}
