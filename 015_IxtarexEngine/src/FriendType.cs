/*
 * Friend filter kinds: all friends, or only those playing or not.
 */
namespace Ixtarex.Engine
{
    public enum FriendType
    {
        All = 0,
        Playing = 1,
        NotPlaying = 2,
    }
}
