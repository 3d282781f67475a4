/*
 * Pairs a local profile with an online profile in one object that cannot change after
 * construction, so both versions travel together.
 */
namespace Game.Components.PlayerProfile
{
    using Portal.Common;

    public class ConflictData
    {

        public ConflictData(LocalProfile localProfile, OnlineProfile onlineProfile)
        {
            LocalProfile = localProfile;
            OnlineProfile = onlineProfile;
        }

        public LocalProfile LocalProfile { get; }

        public OnlineProfile OnlineProfile { get; }

    }
}
