/*
 * Finds per-player profile game objects and their components in the world's hierarchy. The typed
 * getters all route to GetProfileComponent, which finds a profile object by credential and then
 * asks it for the component. When no credential is given, the local player is used. Profile
 * objects are children of a "Profiles" object under the meta-game object, matched by name. Before
 * matching, a credential that refers to the local player is replaced by the authenticated FedId.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.Market;
using Game.Online;
using Game.Tutorial;
using Ixtarex.Engine;
using Portal.Common;
using System.Linq;

namespace Game.Components.PlayerProfile
{
    public static class ProfileComponentsExtension
    {
        #region Getters
        public static PlayerProfileComponent GetPlayerProfile(this World world)
        {
            return world.GetProfileComponent<PlayerProfileComponent>();
        }

        public static PlayerProfileComponent GetPlayerProfile(this World world, Credential credential)
        {
            return world.GetProfileComponent<PlayerProfileComponent>(credential);
        }

        public static InventoryComponent GetInventoryProfile(this World world)
        {
            return world.GetProfileComponent<InventoryComponent>();
        }

        public static InboxComponent GetInboxProfile(this World world)
        {
            return world.GetProfileComponent<InboxComponent>();
        }

        public static InventoryComponent GetInventoryProfile(this World world, Credential credential)
        {
            return world.GetProfileComponent<InventoryComponent>(credential);
        }

        public static CustomizationComponent GetCustomizationProfile(this World world)
        {
            return world.GetProfileComponent<CustomizationComponent>();
        }
        public static CustomizationComponent GetCustomizationProfile(this World world, Credential credential)
        {
            return world.GetProfileComponent<CustomizationComponent>(credential);
        }

        public static PlayerProgressionComponent GetPlayerProgressionProfile(this World world)
        {
            return world.GetProfileComponent<PlayerProgressionComponent>();
        }
        public static PlayerProgressionComponent GetPlayerProgressionProfile(this World world, Credential cred)
        {
            return world.GetProfileComponent<PlayerProgressionComponent>(cred);
        }

        public static SyncTutorialComponent GetTutorialProfile(this World world)
        {
            return world.GetProfileComponent<SyncTutorialComponent>();
        }

        public static SyncTutorialComponent GetTutorialProfile(this World world, Credential credential)
        {
            return world.GetProfileComponent<SyncTutorialComponent>(credential);
        }

        public static T GetProfile<T>(this World world) where T : Component
        {
            return world.GetProfileComponent<T>();
        }

        public static T GetProfileComponent<T>(this World world) where T : Component
        {
            // Credential.Me is turned into the authenticated FedId later in GetProfileGameObject,
            // so the parameterless getters resolve the locally authenticated player's profile.
            return world.GetProfileComponent<T>(Credential.Me);
        }

        public static T GetProfileComponent<T>(this World world, Credential credential) where T : Component
        {
            // Yields null when no profile object matches or when the matched object has no
            // component of type T, so callers must check for null.
            return world.GetProfileGameObject(credential)?.GetComponent<T>();
        }

        public static GameObject GetProfileGameObject(this World world)
        {
            return world.GetProfileGameObject(Credential.Me);
        }

        public static GameObject GetProfileRootGameObject(this World world)
        {
            // Null when the meta-game object is missing, which GetProfileGameObject treats as no
            // profile.
            return world.GetMetaGame()?.GetChildByName("Profiles", false);
        }

        public static GameObject GetMainProfileGameObject(this World world)
        {
            // Unlike the Credential.Me path, this prefers the game client's LocalPlayerFedId, then
            // the authentication FedId, then an empty string; a null Root returns null before
            // client or authentication are queried.
            return world.Root == null
                ? null
                : world.GetProfileGameObject((EngineOnline.Engine.ClientModeExtension.GetClient(world) as GameClientComponent)?.LocalPlayerFedId ?? EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(world)?.FedId ?? "");
        }

        public static GameObject GetProfileGameObject(this World world, Credential credential)
        {
            var profileLocation = world.GetProfileRootGameObject();
            if (profileLocation == null)
            {
                return null;
            }

            var auth = world.GetAuthentication();
            // Credential.Me, the authenticated FedId and the anonymous credential all become
            // FedId, and any other credential is used as given; for example, passing
            // auth.AnonymousCredential searches for the child named auth.FedId.
            Credential? credToUse = (credential.IsMe || credential == auth.FedId || credential == auth.AnonymousCredential) ? auth.FedId : credential;
            // Children are matched by exact name; if names repeat, the first in child order wins,
            // and no match gives null.
            var subset = profileLocation.Children.Where(c => c.Name == credToUse);
            return subset.FirstOrDefault();
        }
    #endregion
        /// <summary>
        /// True only when the object has a MarketComponent whose Market data is non-null and
        /// contains a "slots" key; a null object or any missing link gives false.
        /// </summary>
        private static bool _HACK_IsValidProfile(GameObject go)
        {
            var marketComp = go?.GetComponent<MarketComponent>();
            if (marketComp != null)
            {
                var marketData = marketComp.Market;
                if (marketData != null)
                {
                    if (marketData.ContainsKey("slots"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
