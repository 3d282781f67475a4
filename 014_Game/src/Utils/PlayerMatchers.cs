/*
 * Loads one player's matchers profile section for a credential, built from fedId or given
 * directly, by reading it through the world's profile manager session and its storage service.
 */
using EngineOnline.OnlinePlatform;
using EngineOnline.Engine;
using System.Threading.Tasks;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;

namespace Game.Utils
{
    public class PlayerMatchers
    {
        private World _w;
        private Credential _c;
        private MatchersProfileSection _m;

        /// <summary>
        /// Null until Load completes for a valid credential.
        /// </summary>
        public MatchersProfileSection Matchers => _m;
        public PlayerMatchers(string fedId, World w)
            : this(new Credential(fedId), w)
        {
        }

        public PlayerMatchers(Credential c, World w)
        {
            _c = c;
            _w = w;
        }

        public async Task Load()
        {
            // An invalid credential makes Load do nothing, leaving Matchers unchanged.
            if (_c.IsValid)
            {
                var profileMgr = _w.GetProfileManager_Atlas() as ProfileManagerComponent;
                var session = profileMgr.Session_Atlas();

                var profile = session.GetService<StorageService>().GetProfile(_c);
                // The section is requested by MatchersProfileSection's key with the world's
                // cancellation token, and Matchers is assigned only after the await returns.
                var matchers = await profile.GetProfileSection<MatchersProfileSection>(MatchersProfileSection.MatchersProfileKey, _w.CancellationToken);
                _m = matchers;
            }
        }
    }
}
