using System;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sign-in module as the online layer joins it (008 EngineOnlineDll and the authentication
    /// component), over the Gaia stand-in and the OnlinePlatformServer stand-in.
    /// </summary>
    [Collection("GameApplication")]
    public class GaiaTests
    {
        private static CancellationToken Timeout => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        /// <summary>
        /// Runs the test on this thread as the main loop runs the game: the application the test creates
        /// takes the thread, and its context, where the engine sends its work, is pumped while the test waits.
        /// </summary>
        private static void OnGameThread(Func<Task> test)
        {
            Task run = test();
            GameSynchronizationContext.Join(run);
            run.GetAwaiter().GetResult();
        }

        [Fact]
        public void LoginTakesTheDeviceIdOnceGaiaRunsOnThePlatformsDatacenter() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer("1234:56789:1.0.0:android:googleplay"))
            {
                // No device id among the launch arguments: the login waits for Gaia's.
                GameApplication.Destroy();
                GameApplication.Create(new GameApplication.Arguments
                {
                    EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                    Credential = new Credential(CredentialType.anonymous, "player-gaia").ToString(),
                    Password = "secret",
                });
                // Gaia's start listener looks for the platform in the application's world.
                var world = GameApplication.Instance.World;
                var platform = world.GetOnlinePlatform();
                var auth = world.GetAuthentication();
                EngineOnlineDll.GaiaIsInitialized = false;
                auth.OnUpdate();
                Assert.False(auth.DeviceId.IsCompleted);

                // The start registered Gaia's listener (EngineOnlineDll.RegisterAtlasCallbacks): Gaia runs
                // once the platform has its datacenter.
                await platform.InitializeAsync(Timeout);
                Assert.True(EngineOnlineDll.GaiaIsInitialized);
                Assert.Equal(server.Datacenter, atlas.Gaia.GetDataCenter());

                auth.OnUpdate();
                Assert.Equal(atlas.Gaia.GetGDID(), await auth.DeviceId);
                Assert.True(await auth.OpenAnonymousSession(Timeout));
            }
        });
    }
}
