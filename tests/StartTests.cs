using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Ixtarex.Engine;
using Ixtarex.Util;
using XaLaunchANMP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start as Android does it: the launcher activity is created with its intent and its packaged game
    /// data, and its OnCreate initializes the parts and starts the engine's loop, which runs until it is ended.
    /// </summary>
    [Collection("GameApplication")]
    public class StartTests
    {
        [Fact]
        public void OnCreateInitializesThePartsAndTheGamePlaysItsFirstLevel()
        {
            var testContext = SynchronizationContext.Current;
            GameApplication.Destroy();
            var activity = new XamarinMainActivity
            {
                Intent = new Intent().PutExtra("phantomArgs", "-level:Levels/New.level"),
                Assets = new AssetManager(MorePath.SearchedGameRootPathString),
            };
            GameApplication booted = null;
            string level = null;
            int playingFrame = 0, frames = 0;
            // The host's side: once the first level plays, thirty more frames, then the loop ends.
            var host = new Thread(() =>
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while ((GameApplication.Instance?.FrameCounter ?? 0) < 1 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                booted = GameApplication.Instance;
                while (booted != null && level == null && DateTime.UtcNow < deadline)
                {
                    booted.Context.Post(_ =>
                    {
                        if (level == null && booted.World.PlayMode == PlayMode.Playing && booted.World.CurrentLevelPath != null)
                        {
                            playingFrame = booted.FrameCounter;
                            level = booted.World.CurrentLevelPath;
                        }
                    }, null);
                    Thread.Sleep(10);
                }
                while (booted != null && level != null && booted.FrameCounter < playingFrame + 30 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                frames = booted?.FrameCounter ?? 0;
                MainLoop.End();
            });
            host.Start();
            try
            {
                activity.OnCreate(new Bundle());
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
            // The engine got the path two levels above the program, then the intent's extra split on ':'.
            Assert.NotNull(booted);
            Assert.Equal(new[] { Path.Combine(MainLoop.Executable, "..", ".."), "-level", "Levels/New.level" }, booted.Args.Args);
            Assert.Equal("Levels/New.level", level);
            Assert.True(frames >= playingFrame + 30, $"{frames} frames, the level played from frame {playingFrame}");
            Assert.Null(GameApplication.Instance);
            Assert.False(MainLoop.IsStarted());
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
