/*
 * End-to-end checks of the sound, analytics, dynamic-link, ads and cinematic subsystems inside a
 * game started by BootedGame.Play. Each test waits with game.Until, given a condition, a limit and
 * a label, until the subsystem reaches a visible point, then inspects components found in
 * game.World or singleton managers. Sound is checked by reading the native sound library's text
 * record through P/Invoke. The "GameApplication" collection keeps these tests from running in
 * parallel with other classes that share the booted game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Game;
using Game.Components.Audio;
using Game.Components.Gameplay.Animations;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using Ixtarex.Firebase.DynamicLinks;
using Ixtarex.VSS;
using EngineOnline.Engine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plug-ins, the sound and the cinematics at work in the booted game (BootedGame: the server stand-ins,
    /// the age gate answered, the HUD up on the player's base level).
    /// </summary>
    [Collection("GameApplication")]
    public class PluginsJobsTests
    {
        // The sound device stand-in's record of what it was handed (the program has no call that reads it).
        [DllImport("NativeVSSFramework")]
        private static extern IntPtr VSSStandIn_GetRecord();

        /// <summary>
        /// Marshal.PtrToStringUTF8 copies the native UTF-8 text into a new managed string, so each
        /// call sees the record as it is at that moment.
        /// </summary>
        private static string SoundRecord() => Marshal.PtrToStringUTF8(VSSStandIn_GetRecord());

        [Fact]
        public void TheAgeGatesAcceptSoundAndTheSawmillsSoundReachTheSoundDeviceInTheWorldsAudioContext()
        {
            // The record builds up across tests, so its length is taken first and
            // Substring(before) later keeps only what this test added.
            int before = SoundRecord().Length;
            BootedGame.Play(async game =>
            {
                var context = game.World.GetGlobalComponent<AudioContextComponent>();
                var global = game.World.GetGlobalComponent<AudioGlobalActorComponent>();
                var sawmill = game.World.EnumerateActiveComponents<AudioBuildingComponent>()
                    .Single(audio => audio.GameObject.GetComponent<BuildingComponent>().BuildingID == "sawmill");
                var actor = sawmill.GameObject.GetComponent<AudioActorComponent>();
                // The wait ends once the sawmill actor's variable line, with its id and trailing
                // newline, shows up in the record.
                await game.Until(() => SoundRecord().Contains($"variable BuildingsAndZones = Sawmill actor {actor.Id}\n"), 5, "the sawmill's state");
                string played = SoundRecord().Substring(before);

                // The context line names its global actor id. The next assertion checks that this
                // id is the AudioGlobalActorComponent's own Id.
                Assert.Contains($"context {context.Id} global actor {context.GlobalActorId}\n", played);
                Assert.Equal(context.GlobalActorId, global.Id);
                // The accept sound is recorded by its GUID from actionLabeltoGUID, played on the
                // global actor.
                Assert.Contains($"action {VoxSoundSystemFramework.actionLabeltoGUID["Play_sfx_ag_accept"]} actor {global.Id} event ", played);
                // The sawmill's actor is registered in the world's audio context.
                Assert.Contains($"actor {actor.Id} context {context.Id}\n", played);
            });
        }

        [Fact]
        public void AnalyticsStartsWithTheFirebaseAppOnceTheCrmComponentHasItsConfiguration()
        {
            BootedGame.Play(async game =>
            {
                // SingleOrDefault yields null until the CRM component exists and would throw if
                // there were two. AnalyticsStated is the member's own spelling.
                await game.Until(() => game.World.EnumerateActiveComponents<GameCrmComponent>().SingleOrDefault()?.AnalyticsStated == true, 20, "analytics started");

                Assert.NotNull(FirebaseAppManager.Instance.AppInstance);
            });
        }

        [Fact]
        public void AnIncomingDynamicLinkToTheShopOpensTheStoreFromTheHud()
        {
            BootedGame.Play(async game =>
            {
                // The HUD's step once the player's progression is loaded checks the login calendar, then starts dynamic links.
                await game.Until(() => game.World.GetPlayerProfile()?.GetComponent<GameRewardCalendarComponent>()?.IsInit() == true, 20, "the HUD's profiles-loaded step");
                Assert.NotNull(FirebaseDynamicLinksManager.Instance.DynamicLinksInstance);

                // The incoming page link carries the real target URL, escaped, in its "link"
                // parameter. OpenURL returns true when the link is taken.
                Assert.True(FirebaseDynamicLinksManager.Instance.OpenURL(new Uri("https://game.page.link/?link=" + Uri.EscapeDataString("https://game.example/open?menu=shop"))));

                // The menu is compared by full type name, so this test needs no reference to the
                // menu's type.
                await game.Until(() => game.Menus.Top?.GetType().FullName == "UserInterface.Menus.Store.StoreMenu", 20, "the store on top");
            });
        }

        [Fact]
        public void TheDeltaDnaComponentRecordsTheInventoryWithTheSawmillOnceThePlayersLevelHasLoaded()
        {
            BootedGame.Play(async game =>
            {
                var ddna = game.World.GetGlobalComponent<GameDDNAComponent>();
                Assert.Same(ddna, DDNA.Instance);
                Dictionary<string, object> inventory = null;
                // The assignment inside the condition keeps the first "transaction" event, so it
                // is still available after the wait ends.
                await game.Until(() => (inventory = ddna.RecordedEvents.FirstOrDefault(e => e["eventName"] as string == "transaction")) != null, 20, "the level-loaded event");

                var parameters = (Dictionary<string, object>)inventory["eventParams"];
                Assert.Equal("inventoryStatus", parameters["transactionName"]);
                // The casts follow the nesting of the recorded event: eventParams, then
                // productsReceived, then items, then each item's itemName.
                var items = (List<Dictionary<string, object>>)((Dictionary<string, object>)parameters["productsReceived"])["items"];
                Assert.Contains(items, item => ((Dictionary<string, object>)item["item"])["itemName"] as string == "sawmill");
                // The event's userID is the federated id's FormattedCredential.
                Assert.Equal(game.World.GetAuthentication().FedId.FormattedCredential, inventory["userID"]);
            });
        }

        [Fact]
        public void TheAdsComponentListensToTheAdsLibraryWhichHasNoAdForAnyUseAndTheHudStaysUnlocked()
        {
            BootedGame.Play(async game =>
            {
                // isInit is set as the component registers its listener with the ads library.
                GameAdsComponent ads = null;
                await game.Until(() => (ads = game.World.EnumerateActiveComponents<GameAdsComponent>().SingleOrDefault())?.isInit == true, 20, "the ads component's listener");

                // Enum.GetValues covers every AdUse, so any ad use added later is checked as well.
                Assert.All(Enum.GetValues<GameAdsComponent.AdUse>(), use => Assert.False(ads.AdAvailable(use)));
                Assert.False(game.Root.LoadingScreen.Visible);
            });
        }

        [Fact]
        public void ACarProductionCutscenePlaysToItsEndThroughTheLevelsCinematicManager()
        {
            BootedGame.Play(async game =>
            {
                var manager = game.World.EnumerateActiveComponents<CinematicManager>().Single();
                CinematicManager.CinematicEventArgs stopped = null;
                // The handler keeps the last stop event's arguments, and the wait below polls for
                // them.
                manager.CinematicStop += (sender, e) => stopped = e;

                manager.GetCutScene("carProductionStart").PlayThisCutScene();
                // IsPlayingCutscene is already true straight after PlayThisCutScene returns.
                Assert.True(manager.IsPlayingCutscene);
                await game.Until(() => stopped != null, 5, "the cutscene's end");

                // Comparing a tuple checks the name and the state in one assertion.
                Assert.Equal(("carProductionStart", CinematicManager.CinematicManagerState.Stop), (stopped.CinematicName, stopped.CinematicManagerState));
                Assert.False(manager.IsPlayingCutscene);
            });
        }
    }
}
