/*
 * Debug actions in the "Social" group that forward to the signed-in user's social component or
 * player profile. Both are looked up again through GameDll.World on every call. The social actions
 * use ?. and do nothing when no social component is found, while SkipFriendIgnoreCooldown calls
 * the profile directly.
 */
using EngineOnline.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Utils.Extensions;

namespace Game.Menus.Debug
{
    public static class SocialDebug
    {
        static GameSocialComponent _socialComponent => GameDll.World.GetSocial().GetUserComponent<GameSocialComponent>(GameDll.World.GetAuthentication().FedId);
        static PlayerProfileComponent _playerProfile => GameDll.World.GetPlayerProfile();

        [DebugAttribute("Social")]
        public static void RefreshFriends()
        {
            // Passes true to RefreshFriends and does not wait for the returned task.
            _socialComponent?.RefreshFriends(true).FireAndForgetTask();
        }

        [DebugAttribute("Social")]
        public static void LoginToFacebook()
        {
            _socialComponent?.LoginToFacebook();
        }

        [DebugAttribute("Social")]
        public static void LogoutFromFacebook()
        {
            _socialComponent?.LogoutFromFacebook();
        }

        [DebugAttribute("Social")]
        public static void SkipFriendIgnoreCooldown()
        {
            _playerProfile.CheatResetAllFriendRefusals();
        }

        [DebugAttribute("Social")]
        public static void LoginToGooglePlayGames()
        {
            _socialComponent?.LoginToGooglePlayGames();
        }

        [DebugAttribute("Social")]
        public static void LogoutFromGooglePlayGames()
        {
            _socialComponent?.LogoutFromGooglePlayGames();
        }
    }
}
