using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Social profile component for server-client remotes. Inherits from SocialBaseComponent.
    /// </summary>
    [Component("Online Platform/Social/Social Profile", false)]
    public class SocialProfileComponent : SocialBaseComponent
    {
        public delegate void SocialProfileUpdatedHandler(SocialProfileComponent sender, SocialProfile socialProfile);

        /// <summary>
        /// Social profile updated event
        /// </summary>
        public event SocialProfileUpdatedHandler SocialProfileUpdated;

        /// <summary>
        /// Gets a local user's social profile. This call makes a remote request.
        /// </summary>
        /// <param name="ct">The associated cancellation token.</param>
        /// <returns>Task for the asynchronous operation. The task result is the local user's <see cref="SocialProfile"/>.</returns>
        [Remote(Ixtarex.Engine.RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server)]
        public async Task<SocialProfile> GetSocialProfile(CancellationToken ct)
        {
            // When the call must be forwarded, the result comes back from the remote side and the
            // local service is not touched.
            var remoteRequestContext = this.RemoteRequest();
            if (remoteRequestContext.ShouldInvoke)
            {
                return (SocialProfile)await remoteRequestContext.InvokeAsync(ct);
            }

            // With no session or no service, this awaits a null task and throws instead of
            // returning null.
            return await Session?.GetService<SocialProfileService>()?.GetSocialProfile(ct, FedId);
        }

        /// <summary>
        /// Updates a social profile name and raises <see cref="SocialProfileUpdated"/>.
        /// </summary>
        /// <param name="ct">The associated cancellation token.</param>
        /// <param name="name">Profile name.</param>
        /// <param name="language">Language code to update. If <c>null</c>, we will use the language of
        /// Engine's Framework.</param>
        /// <param name="country">Country code to update. If <c>null</c>, we will use device's locale.</param>
        /// <returns>Task for the asynchronous operation.</returns>
        [Remote(Ixtarex.Engine.RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server)]
        public async Task UpdateSocialProfile(CancellationToken ct, string name = null, string language = null,
            string country = null)
        {
            // Forwarded calls return here without raising SocialProfileUpdated on this side.
            if (this.RemoteCall().CheckAndInvoke(ct, name, language, country))
                return;

            if (Session == null) return;

            // A missing SocialProfileService gives a null task, and awaiting it throws.
            await Session.GetService<SocialProfileService>()?.UpdateSocialProfile(ct, name, language, country);
            // The update event is not raised if cancellation arrived during the service call.
            ct.ThrowIfCancellationRequested();
            // The event carries only the name passed in, so it may be null when only language or
            // country changed.
            SocialProfileUpdated?.Invoke(this, new SocialProfile { Credential = Session.Credential, Name = name });
        }
    }
}
