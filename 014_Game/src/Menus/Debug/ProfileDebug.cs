/*
 * Debug actions in the "Profile" group that act on the current world's GameClientComponent, player
 * profile and social component. ResetGame, SaveGame and LoadArt start an async call and return at
 * once, and SaveGame does nothing when saving is disabled. ResetPlus awaits each step in turn: it
 * deletes every friend, cancels sent friend requests and rejects received ones. If the player is
 * in a clan, it rejects pending clan requests and leaves the clan. Finally it resets the profile.
 */
using System.Threading.Tasks;
using EngineOnline.Engine;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Game.Components.PlayerProfile;
using Game.Online;
using Game.Social;
using Game.Utils.Extensions;


namespace Game.Menus.Debug
{
    public static class ProfileDebug
    {
        /// <summary>
        /// World is read on every access, so each action uses whichever world is current when it is
        /// invoked.
        /// </summary>
        static Ixtarex.Engine.World World => GameDll.World;

        [DebugAttribute("Profile")]
        public static void ResetGame()
        {
            // Fire and forget
            World.GetGlobalComponent<GameClientComponent>().ResetProfile(World.LevelCancellationToken).FireAndForgetTask();
        }

        [DebugAttribute("Profile")]
        public static void SaveGame()
        {
            if (!GameDll.SaveEnabled) return;
            // Fire and forget
            World.GetPlayerProfile().TrySaveToPortalAsync(World.LevelCancellationToken, false).FireAndForgetTask();
        }

        [DebugAttribute("Profile")]
        public static void LoadGame()
        {
            World.GetGlobalComponent<GameClientComponent>().LoadTycoon(World.GetAuthentication().FedId, true);
        }

        [DebugAttribute("Profile")]
        public static void LoadArt()
        {
            // The art gym level is loaded as a race under the world's CancellationToken, not the
            // level token used by the profile actions.
            World.GetGlobalComponent<GameClientComponent>().LoadRaceAsync(LevelArguments.FromFile("Scenes/gyms/Gym_Art/Gym_Art.level"), World.CancellationToken).FireAndForgetTask();
        }

        [DebugAttribute("Profile")]
        public static async Task ResetPlus()
        {
            var FedId = World.GetAuthentication().FedId;

            // Each social call is awaited before the next one starts, so the server requests run
            // strictly in sequence.
            var socialComp = (GameSocialComponent)World.GetSocial().GetUserComponent<GameSocialComponent>(FedId);
            foreach (var friend in socialComp.Friends.friends)
                await socialComp.DeleteFriend(friend.connection.FedId);

            foreach (var friend in socialComp.Friends.sentRequests)
                await socialComp.CancelFriendRequest(friend.request);

            foreach (var friend in socialComp.Friends.receivedRequests)
                await socialComp.AnswerFriendRequest(friend.request, EngineOnline.OnlinePlatform.SocialApi.RequestOperation.reject);

            if (socialComp.PlayerClan != null)
            {
                foreach (var request in socialComp.PlayerClan.Requests)
                    await socialComp.AnswerClanRequestAsync(request.request,
                        EngineOnline.OnlinePlatform.SocialApi.RequestOperation.reject);

                await socialComp.LeaveClanAsync();
            }

            // Unlike ResetGame, this reset uses CancellationToken.None, so it ignores the level
            // cancellation token.
            await World.GetGlobalComponent<GameClientComponent>().ResetProfile(System.Threading.CancellationToken.None);
        }
    }
}
