/*
 * Treats a local profile as usable only when its online data exists and has a non-empty etag.
 */
using Portal.Common;

namespace Game.Components.PlayerProfile
{
    public static class LocalProfileExtensions
    {
        public static bool IsValid(this LocalProfile profile) => profile?.OnlineProfile?.Data != null && !string.IsNullOrEmpty(profile.OnlineProfile.Etag);
    }
}
