using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface;
using Xunit;
using static Tests.GameSetUp;

namespace Tests
{
    /// <summary>
    /// The game as a player meets it, for the jobs' tests: booted by MainLoop.Start over the online
    /// platform's and the portal's server stand-ins, the age gate answered, the player's base level playing
    /// with the HUD on top of its root (RootAction). The job runs on the game's context while the loop runs
    /// its frames; the loop ends when the job ends (a job that ends the loop itself, as the game's quit does,
    /// ends off the game's context), and what the job threw is thrown to the test.
    /// </summary>
    internal sealed class BootedGame
    {
        public GameApplication Application { get; private set; }
        public World World => Application.World;
        public Stubs.OnlinePlatformServer Server { get; private set; }
        public Stubs.PortalServer Portal { get; private set; }
        /// <summary>The loading root: the age gate, the prompts of the game's client (on a boot that asks the age).</summary>
        public RootLoading Loading { get; private set; }
        /// <summary>The base level's root, whose menu stack holds the HUD first.</summary>
        public RootAction Root { get; private set; }
        public MenuStack Menus => Root.MenuStack;

        /// <summary>
        /// Boots the game for a new player and runs the job once the HUD is up. The engine stand-in's saves
        /// of an earlier boot are removed first: every boot is a first launch.
        /// </summary>
        public static void Play(Func<BootedGame, Task> job) => Play(job, null);

        /// <summary>A tap on the control.</summary>
        public static void Tap(Ixtarex.Engine.UI.Flash.Display.InteractiveObject target) =>
            target.DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.TAP));

        /// <summary>The child of that type and name, at any depth under the root.</summary>
        public static T Child<T>(Ixtarex.Engine.UI.Flash.Display.DisplayObject root, string name) where T : Ixtarex.Engine.UI.Flash.Display.DisplayObject =>
            ((Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)root).EnumerateAllChildren<T>().First(c => c.Name == name);

        /// <summary>
        /// Boots the game for a new player and runs the job once the HUD is up; then, when a next job is given,
        /// boots the game again for the same player (the same device and servers, the saves of the first boot
        /// kept, as a player who comes back to the game) and runs the next job once the HUD is up.
        /// </summary>
        public static void Play(Func<BootedGame, Task> job, Func<BootedGame, Task> next)
        {
            GameApplication.Destroy();
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nativeengine", "Save"));
            File.Delete(Path.Combine(Path.GetTempPath(), "nativeengine", "Save", "game_settings.json"));
            File.Delete(Path.Combine(Path.GetTempPath(), "nativeengine", "Save", "clans"));
            using var server = NewServer();
            using var portal = new Stubs.PortalServer(server);
            File.Delete(Path.Combine(Path.GetTempPath(), "nativeengine", "Save", "Profile_" + server.Datacenter));
            Boot(server, portal, job);
            if (next != null)
                Boot(server, portal, next);
        }

        /// <summary>
        /// Players who play together, in turns: the i-th job is played by players[i], on a boot of the game
        /// on that player's own device (the account and device id its launch arguments give, and its own
        /// saves) against the same server stand-ins, once the HUD is up. A player's first turn is a first
        /// launch; a later one comes back with the saves of that player's last turn.
        /// </summary>
        public static void Together(int[] players, params Func<BootedGame, Task>[] jobs)
        {
            GameApplication.Destroy();
            string saves = Path.Combine(Path.GetTempPath(), "nativeengine", "Save");
            string Device(int player) => saves + ".player" + player;
            foreach (var folder in players.Select(Device).Append(saves).Where(Directory.Exists))
                Directory.Delete(folder, true);
            using var server = NewServer();
            using var portal = new Stubs.PortalServer(server);
            foreach (var (player, job) in players.Zip(jobs))
            {
                if (Directory.Exists(Device(player)))
                    Directory.Move(Device(player), saves);
                Directory.CreateDirectory(saves);
                try
                {
                    Boot(server, portal, job, "-Credential", "anonymous:player" + player, "-Password", "player" + player, "-DeviceId", "device" + player);
                }
                finally
                {
                    Directory.Move(saves, Device(player));
                }
            }
        }

        private static void Boot(Stubs.OnlinePlatformServer server, Stubs.PortalServer portal, Func<BootedGame, Task> job, params string[] device)
        {
            var testContext = SynchronizationContext.Current;
            GameApplication.Destroy();
            var game = new BootedGame { Server = server, Portal = portal };
            Exception failure = null;
            bool done = false;
            var host = new Thread(() =>
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while ((GameApplication.Instance?.FrameCounter ?? 0) < 1 && DateTime.UtcNow < deadline)
                    Thread.Sleep(10);
                game.Application = GameApplication.Instance;
                game.Application?.Context.Post(async _ =>
                {
                    try
                    {
                        await game.ToTheHud();
                        await job(game).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    done = true;
                    MainLoop.End();
                }, null);
                while (!done && DateTime.UtcNow < deadline.AddSeconds(120))
                    Thread.Sleep(10);
                if (!done)
                    failure = new TimeoutException("the job did not end");
                MainLoop.End();
            });
            host.Start();
            try
            {
                MainLoop.Start(MainLoop.ModeType.NativeHostsDotNet, new[] { MainLoop.Executable, "-EnvironmentSwitcherUrl", server.EnvironmentSwitcherUrl }.Concat(device).ToArray());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(testContext);
                host.Join();
                GameApplication.Destroy();
            }
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Lets the game run its frames until the condition holds (checked on the game's context), or fails
        /// the job after the given number of seconds.
        /// </summary>
        public async Task Until(Func<bool> condition, double seconds = 20, string what = null)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("waited for " + (what ?? "a condition"));
                await Task.Delay(10);
            }
        }

        // The phone's keys as the native engine reports them (the engine stand-in's host side).
        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_KeyEvent(Keyboard.Key key, [MarshalAs(UnmanagedType.U1)] bool isDown);

        /// <summary>The phone's back key, pressed and released.</summary>
        public async Task BackKey()
        {
            NativeEngineStandIn_KeyEvent(Keyboard.Key.Back, true);
            await Frames(0.1);
            NativeEngineStandIn_KeyEvent(Keyboard.Key.Back, false);
            await Frames(0.1);
        }

        /// <summary>Lets the game run its frames for the given time.</summary>
        public Task Frames(double seconds) => Task.Delay(TimeSpan.FromSeconds(seconds));

        /// <summary>The menu on top of the base level's root once it is of the type, after the frames it takes.</summary>
        public async Task<T> Top<T>(double seconds = 20) where T : class
        {
            T top = null;
            await Until(() => (top = Menus.Top as T) != null, seconds, typeof(T).Name + " on top, not " + Menus.Top?.GetType().Name);
            return top;
        }

        private async Task ToTheHud()
        {
            Type gate = typeof(RootLoading).Assembly.GetType("UserInterface.Menus.Legal.AgeGateMenu");
            Type hud = typeof(RootLoading).Assembly.GetType("UserInterface.Menus.HUD.HUD");
            SWFComponent Swf() => World.LevelComponents?.GetComponent<SWFComponent>();
            World.WorldComponents.GetComponent<Game.Online.PortalClientComponent>().Endpoint = Portal.Endpoint;
            // A player who has answered the age gate on an earlier boot is not asked again.
            if (Application.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>().SavedSettings.UserAge == 0)
            {
                await Until(() => (Loading = Swf()?.Stage?.Children.OfType<RootLoading>().FirstOrDefault())?.MenuStack?.Top?.GetType() == gate, 30, "the age gate");
                Loading.MenuStack.Top.EnumerateAllChildren<UserInterface.Controls.TextBase>().First(field => field.Name == "userAge").Text = "25";
                Loading.MenuStack.Top.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(button => button.Label?.Text == "menu.ACCEPT_BUTTON".LocString())
                    .DispatchTouchEnd(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.END));
            }
            await Until(() => World.PlayMode == PlayMode.Playing && World.GetGameClient().IsPlayerLevelLoaded
                && (Root = Swf()?.Stage?.Children.OfType<RootAction>().FirstOrDefault())?.MenuStack?.Top?.GetType() == hud, 30, "the HUD");
        }
    }
}
