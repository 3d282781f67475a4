extern alias start;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using UserInterface;
using XaLaunchANMP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start as Android does it: the launcher activity is created with its intent and its packaged game
    /// data, and its OnCreate initializes the parts and starts the engine's loop, which runs until it is ended.
    /// The start (start/Program.cs) runs it over the stand-ins of the servers the game reaches.
    /// </summary>
    [Collection("GameApplication")]
    public class StartTests
    {
        [Fact]
        public void TheStartRunsTheGameOverItsServerStandInsToTheAgeGate()
        {
            var testContext = SynchronizationContext.Current;
            GameApplication.Destroy();
            // A first launch: no age saved by an earlier boot.
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nativeengine", "Save"));
            File.Delete(Path.Combine(Path.GetTempPath(), "nativeengine", "Save", "game_settings.json"));
            Type gate = typeof(RootLoading).Assembly.GetType("UserInterface.Menus.Legal.AgeGateMenu");
            GameApplication booted = null;
            string switcher = null;
            object prompt = null;
            bool gateShown = false, saved = false;
            PlayerProfileComponent profile = null;
            // The host's side: once the age gate is on top of the loading root, the player answers it; once the
            // player's profile has loaded, the start is stopped as Ctrl-C stops it.
            var host = new Thread(() =>
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while ((booted = GameApplication.Instance) == null && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                while (booted != null && !gateShown && DateTime.UtcNow < deadline)
                {
                    booted.Context.Post(_ =>
                    {
                        var ui = booted.World.LevelComponents?.GetComponent<SWFComponent>()?.Stage?.Children.OfType<RootLoading>().FirstOrDefault();
                        if (!gateShown && ui?.MenuStack?.Top?.GetType() == gate)
                        {
                            prompt = ui.PromptManager.CurrentPrompt?.data.title;
                            switcher = booted.Args.EnvironmentSwitcherUrl;
                            gateShown = true;
                            ui.MenuStack.Top.EnumerateAllChildren<UserInterface.Controls.TextBase>().First(field => field.Name == "userAge").Text = "31";
                            ui.MenuStack.Top.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(button => button.Label?.Text == "menu.ACCEPT_BUTTON".LocString())
                                .DispatchTouchEnd(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.END));
                        }
                    }, null);
                    Thread.Sleep(10);
                }
                while (booted != null && profile == null && DateTime.UtcNow < deadline)
                {
                    booted.Context.Post(_ =>
                    {
                        if (profile == null && booted.World.GetPlayerProfile()?.CanSaveProfile == true)
                        {
                            profile = booted.World.GetPlayerProfile();
                            profile.ProfileSaved += (sender, e) => saved = true;
                        }
                    }, null);
                    Thread.Sleep(10);
                }
                // The game saves on the focus loss five seconds after its last save to the portal (its load).
                Thread.Sleep(5000);
                if (profile != null)
                    typeof(start::Start.Program).GetMethod("Stop", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new PosixSignalContext(PosixSignal.SIGTERM) });
                else
                    MainLoop.End();
            });
            host.Start();
            try
            {
                start::Start.Program.Run(new[] { "-level", "Levels/New.level" });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
            host.Join();

            // Each plug-in's OnInitialize made its platform plug-in, which nothing else makes.
            var plugins = new[] { "Ixtarex.Firebase.App.AppiOSPlugin", "Ixtarex.Firebase.Analytics.AnalyticsiOSPlugin",
                "Ixtarex.Firebase.Crashlytics.CrashlyticsiOSPlugin", "Ixtarex.Firebase.DynamicLinks.DynamicLinksiOSPlugin" };
            Assert.All(plugins, name =>
            {
                var instance = typeof(GameApplication).Assembly.GetType(name).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Assert.True((bool)instance.GetType().GetProperty("IsValueCreated").GetValue(instance), name);
            });
            // The engine got the path two levels above the program, then the arguments joined into the
            // intent's extra and split on ':'.
            Assert.NotNull(booted);
            Assert.Equal(new[] { Path.Combine(MainLoop.Executable, "..", ".."), "-level", "Levels/New.level" }, booted.Args.Args);
            // The client's steps passed over the stand-ins (no prompt) up to the age gate of a first launch.
            Assert.True(gateShown);
            Assert.Null(prompt);
            // The stop sent the game to the background, where it saved the player's profile, before it ended.
            Assert.True(saved);
            // The game ended, and the start stopped its servers.
            Assert.Null(GameApplication.Instance);
            Assert.False(MainLoop.IsStarted());
            Assert.ThrowsAny<HttpRequestException>(() => new HttpClient().GetAsync(switcher).GetAwaiter().GetResult());
        }

        [Fact]
        public void WithoutItsGameDataTheActivityShowsTheExitDialogInsteadOfTheGame()
        {
            var testContext = SynchronizationContext.Current;
            GameApplication.Destroy();
            var activity = new XamarinMainActivity
            {
                Intent = new Intent(),
                Assets = new AssetManager(Directory.CreateTempSubdirectory().FullName),
            };
            AlertDialog dialog = null;
            GameApplication application = null;
            // The user presses the dialog's one button once it shows.
            var user = new Thread(() =>
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (AlertDialog.Shown == null && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                dialog = AlertDialog.Shown;
                application = GameApplication.Instance;
                if (dialog != null)
                    dialog.Click();
                else
                    MainLoop.End();
            });
            user.Start();
            try
            {
                activity.OnCreate(new Bundle());
            }
            finally
            {
                // The engine keeps the flag for the process; the other tests start the game.
                MainLoop.SetDoNotStart(false, null);
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
            user.Join();

            Assert.NotNull(dialog);
            Assert.Null(application);
            Assert.Equal(new[] { "No connection", "The game data could not be opened.", "Exit" }, new[] { dialog.Title, dialog.Message, dialog.ButtonText });
            Assert.False(dialog.Cancelable || dialog.CanceledOnTouchOutside);
            // The button finished the activity, and with it the engine's loop.
            Assert.True(activity.IsFinishing);
            Assert.Null(AlertDialog.Shown);
            Assert.False(MainLoop.IsStarted());
        }
    }
}
