using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using EngineOnline.Engine;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Util;
using Stubs;
using XaLaunchANMP;

namespace Start
{
    /// <summary>
    /// Does what Android does to start the game: creates the launcher activity with its intent and its
    /// packaged game data, and calls OnCreate, which starts the engine's loop; the loop runs until the game
    /// ends or the program is stopped (Ctrl-C, SIGTERM). The command-line arguments are handed on as the
    /// intent's "phantomArgs" extra (joined with ':'), which the activity passes to the engine. The game's
    /// servers that the started game reaches run as their stand-ins on 127.0.0.1 for as long as it runs.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The client id the online platform's stand-in serves: the game definition's (the clientID of
        /// Data/Config/Glue.json, which it reads).
        /// </summary>
        private const string ClientId = "1234:56789:1.0.0:android:googleplay";

        public static int Main(string[] args)
        {
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop))
            {
                new Thread(ShowDialog) { IsBackground = true }.Start();
                Run(args);
            }
            return 0;
        }

        /// <summary>
        /// Starts the server stand-ins the game reaches (the online platform's and the portal's), creates the
        /// launcher activity and calls its OnCreate, which runs the game until its loop ends; then stops them.
        /// </summary>
        public static void Run(string[] args)
        {
            var intent = new Intent();
            if (args.Length > 0)
            {
                intent.PutExtra("phantomArgs", string.Join(":", args));
            }
            // The game data is the folder the engine finds it in: Data/ in the working directory or above.
            var activity = new XamarinMainActivity
            {
                Intent = intent,
                Assets = new AssetManager(MorePath.SearchedGameRootPathString),
            };

            using (var server = new OnlinePlatformServer(ClientId))
            using (var portal = new PortalServer(server))
            using (var ended = new CancellationTokenSource())
            {
                var handOn = new Thread(() => HandOn(server, portal, ended.Token));
                handOn.Start();
                try
                {
                    activity.OnCreate(new Bundle());
                }
                finally
                {
                    ended.Cancel();
                    handOn.Join();
                }
            }
        }

        /// <summary>
        /// Hands the servers to the game once its application is created. The activity splits its extra on
        /// ':', which cuts a url, so the switcher is set on the application's arguments, and on the
        /// online platform's federation, which the world's components built from those arguments when the
        /// application was created; this runs on the game's context at its next frame, before its client
        /// asks anything (it waits for the loading screen of the first level).
        /// </summary>
        private static void HandOn(OnlinePlatformServer server, PortalServer portal, CancellationToken ended)
        {
            GameApplication application;
            while ((application = GameApplication.Instance) == null && !ended.IsCancellationRequested)
            {
                Thread.Sleep(1);
            }
            application?.Context.Post(_ =>
            {
                application.Args.EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl;
                var federation = application.World.GetOnlinePlatform().Federation;
                federation.EnvironmentSwitcher = server.EnvironmentSwitcherUrl;
                application.World.WorldComponents.GetComponent<PortalClientComponent>().Endpoint = portal.Endpoint;
            }, null);
        }

        /// <summary>
        /// The system stops the program as a phone's host ends an app: the game goes to the background (it
        /// loses the focus and is minimised, and saves what was played), then the engine's loop ends, and the
        /// game with it.
        /// </summary>
        private static void Stop(PosixSignalContext context)
        {
            context.Cancel = true;
            GameApplication application = GameApplication.Instance;
            if (application == null)
            {
                MainLoop.Stop();
                return;
            }
            application.Context.Post(_ => NativeEngineStandIn_End(), null);
        }

        // The host ends the game (the engine stand-in's host side).
        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_End();

        /// <summary>
        /// Displays the dialog the activity shows and presses its button when the user answers.
        /// </summary>
        private static void ShowDialog()
        {
            while (AlertDialog.Shown == null)
            {
                Thread.Sleep(100);
            }
            AlertDialog dialog = AlertDialog.Shown;
            Console.WriteLine(dialog.Title);
            Console.WriteLine(dialog.Message);
            Console.Write("[" + dialog.ButtonText + "] ");
            Console.ReadLine();
            dialog.Click();
        }
    }
}
