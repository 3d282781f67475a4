/*
 * Pairs a local profile with the portal's response to saving it, both set once at construction and
 * exposed read-only.
 */
using Portal.Common;

namespace Game.Components.PlayerProfile
{
    public class PostSavePortalEvent
    {
        public LocalProfile LocalProfile { get; }

        public SetProfileResponse Response { get; }

        public PostSavePortalEvent(LocalProfile localProfile, SetProfileResponse response)
        {
            this.LocalProfile = localProfile;
            this.Response = response;
        }
    }
}
