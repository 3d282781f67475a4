/*
 * One social entry: a friend connection with profile info, or a leaderboard row with rank, score
 * and local-player flags.
 */
using EngineOnline.OnlinePlatform;

namespace Game.Social
{
    public class Player
    {
        public SocialConnection connection;
        public PlayerInfo info;
        public int leaderboardRank;
        public int leaderboardScore;
        public bool outOfLeaderboardRange;
        public bool isMe;
    }
}
