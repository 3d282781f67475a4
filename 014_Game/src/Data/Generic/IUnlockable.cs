/*
 * Lock states for unlockable data, with Unlocked first, and the unlock token and level such data
 * exposes.
 */
namespace Game.Data.Generic
{
    public enum ELockState
    {
        Unlocked,
        LockedByLevel,
        LockedByProgression
    }
}
namespace Game.Data.Generic
{
    public interface IUnlockable
    {
        Token UnlockToken { get; }
        int UnlockLevel { get; }
    }
}
