/*
 * Ties a messaging session to the player's profile. InitAsync subscribes to the profile's
 * Uninitialized and ProfileSaved events before running base initialization. UnInit removes those
 * handlers again, either when the profile uninitializes or on OnStop. Server receivers are
 * installed lazily on the first PlayerLevelLoaded event, and each profile save starts
 * ConfirmProcessed without awaiting it.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Components.Messaging
{
    [Component("Game Specific/Messaging/Game Messaging Session", false)]
    public class GameMessagingSessionComponent : MessagingSessionComponent
    {
        protected override async Task InitAsync(CancellationToken ct)
        {
            PlayerProfileComponent playerProfile;
            try
            {
                // If the lookup or base init is cancelled, the catch ends initialization quietly;
                // a null profile skips the subscriptions, but base init still runs.
                playerProfile = await World.GetProfileManager().GetUserComponentAsync<PlayerProfileComponent>(FedId, ct);
                if (playerProfile != null)
                {
                    playerProfile.Uninitialized += PlayerProfile_Uninitialized;
                    playerProfile.ProfileSaved += PlayerProfileComponent_ProfileSaved;
                }
                await base.InitAsync(ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// Only hooks the level-loaded event here; the base receivers are set up once the player's
        /// level has loaded.
        /// </summary>
        protected override void InitServerReceivers()
        {
            var client = World.GetGameClient();
            client.PlayerLevelLoaded += OnPlayerLevelLoaded;
        }

        private void OnPlayerLevelLoaded(object sender, EventArgs args)
        {
            base.InitServerReceivers();
            var client = World.GetGameClient();
            // Unsubscribing right after setup stops later level loads from installing the base
            // receivers again.
            client.PlayerLevelLoaded -= OnPlayerLevelLoaded;
        }

        private void PlayerProfile_Uninitialized(object sender, EventArgs e)
        {
            UnInit();
        }

        private void UnInit()
        {
            // Handlers are removed only when the session reports itself initialized; the profile
            // is fetched again by FedId, not kept from InitAsync.
            if (IsInitialized)
            {
                var playerProfile = World.GetProfileManager().GetUserComponent<PlayerProfileComponent>(FedId);
                if (playerProfile != null)
                {
                    playerProfile.ProfileSaved -= PlayerProfileComponent_ProfileSaved;
                    playerProfile.Uninitialized -= PlayerProfile_Uninitialized;
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            UnInit();
        }

        private void PlayerProfile_ProfileResetEvent(object sender, string e)
        {
            MoreAsync.FireAndForgetTask(ConfirmProcessed(World.LevelCancellationToken));
        }

        private void PlayerProfileComponent_ProfileSaved(object sender, EventArgs e)
        {
            // The task is not awaited; the level's cancellation token lets it stop when the
            // level's work is cancelled.
            MoreAsync.FireAndForgetTask(ConfirmProcessed(World.LevelCancellationToken));
        }

    }

}
