/*
 * Reads and updates a social profile through the session's SocialProfileService, returning null or
 * doing nothing when there is no session. A completed update raises SocialProfileUpdated so
 * listeners learn of the change.
 */
using System.Threading.Tasks;
using System.Threading;
using Ixtarex.Engine;
using EngineOnline.OnlinePlatform;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Social/Social Profile", false)]
    public class SocialProfileComponent : SocialBaseComponent
    {
        public delegate void SocialProfileUpdatedHandler(SocialProfileComponent sender, SocialProfile socialProfile);
        public event SocialProfileUpdatedHandler SocialProfileUpdated;

        public async Task<SocialProfile> GetSocialProfile(CancellationToken ct)
        {
            var service = Session?.GetService<SocialProfileService>();
            if (service == null)
                return null;
            return await service.GetSocialProfile(ct, FedId);
        }

        public async Task UpdateSocialProfile(CancellationToken ct, string name = null, string language = null, string country = null)
        {
            if (Session == null)
                return;

            var service = Session.GetService<SocialProfileService>();
            // With no service, the update is skipped, yet the event below still fires.
            if (service != null)
                await service.UpdateSocialProfile(ct, name, language, country);

            // Listeners are not notified if cancellation was requested during the update.
            ct.ThrowIfCancellationRequested();

            // The profile carries only the session credential and the given name, which stays null
            // when only language or country was passed.
            SocialProfileUpdated?.Invoke(this, new SocialProfile { Credential = Session.Credential, Name = name });
        }
    }
}
