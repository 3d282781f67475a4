using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Data;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Stubs;
using Xunit;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Tests
{
    /// <summary>
    /// The set-up the game's tests share (through <c>using static Tests.GameSetUp</c>): the design
    /// workbooks of Data/Design, the game's context, and a player logged in through the online
    /// platform's server stand-in whose profile object stands where the profile manager puts it
    /// (Meta/Profiles/&lt;fed id&gt;).
    /// </summary>
    internal static class GameSetUp
    {
        /// <summary>
        /// The repository's Data folder, above the tests' binaries.
        /// </summary>
        public static string DataFolder()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Data", "Grease.game")))
                folder = Path.GetDirectoryName(folder);
            return Path.Combine(folder, "Data");
        }

        /// <summary>
        /// Loads the design workbooks as GameDataComponent loads them (once per process), read from the
        /// repository's Data folder in place of the engine's asset reader.
        /// </summary>
        public static void LoadGameData()
        {
            var data = DataFolder();
            Func<string, Stream> previous = Database.FileOpenRead;
            Func<string, Stream> design = name => name.StartsWith("Design/") ? File.OpenRead(Path.Combine(data, name)) : previous(name);
            Database.FileOpenRead = design;
            typeof(GameDataComponent).GetMethod("LoadAll", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Interlocked.CompareExchange(ref Database.FileOpenRead, previous, design);
        }

        public static CancellationToken Timeout => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        /// <summary>
        /// Runs the test on the game's context. The application it made and the timers it left queued
        /// end with it, on the thread that ran it: the application's context runs its work (and its
        /// disposal) on the thread that last ran it, which the next test's thread need not be.
        /// </summary>
        public static void OnGameThread(Func<Task> test)
        {
            var previous = SynchronizationContext.Current;
            try
            {
                Task run = RunAndStop(test);
                GameSynchronizationContext.Join(run);
                run.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private static async Task RunAndStop(Func<Task> test)
        {
            try
            {
                await test();
            }
            finally
            {
                GameApplication.Destroy();
                Scheduler.ClearQueuedUpdates();
            }
        }

        /// <summary>The online platform's stand-in, serving the game definition's client id (Data/Config/Glue.json).</summary>
        public static OnlinePlatformServer NewServer() => new OnlinePlatformServer("1234:56789:1.0.0:android:googleplay");

        /// <summary>
        /// A new application for the player, over the server stand-in, with the design workbooks loaded.
        /// </summary>
        public static World StartApplication(OnlinePlatformServer server, string user, bool headless = true)
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments
            {
                Headless = headless,
                EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                Credential = new Credential(CredentialType.anonymous, user).ToString(),
                Password = "secret",
                DeviceId = "device-1",
            });
            LoadGameData();
            return GameApplication.Instance.World;
        }

        /// <summary>
        /// Logs the player in and gives the profile object of that player.
        /// </summary>
        public static async Task<GameObject> OpenProfile(World world, AuthenticationComponent auth)
        {
            Assert.True(await auth.OpenAnonymousSession(Timeout));
            return world.WorldComponents.GetChildByName("Meta").AddGameObject(name: "Profiles").AddGameObject(name: auth.FedId);
        }

        /// <summary>
        /// The headless application's world with a logged-in player and the profile object of that player.
        /// </summary>
        public static Task<GameObject> StartProfile(OnlinePlatformServer server, string user)
        {
            var world = StartApplication(server, user);
            return OpenProfile(world, world.GetAuthentication());
        }

        public static async Task Give(InventoryComponent inventory, Token token, int amount)
            => Assert.True((await inventory.DepositAsync(new OperationContext(new BaseTokenTable(token, amount), OperationContext.EReason.BUG_FIX))).IsSuccess);
    }
}
