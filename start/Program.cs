using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Ixtarex.Engine;
using Ixtarex.Util;
using XaLaunchANMP;

namespace Start
{
    /// <summary>
    /// Does what Android does to start the game: creates the launcher activity with its intent and its
    /// packaged game data, and calls OnCreate, which starts the engine's loop; the loop runs until the game
    /// ends or the program is stopped (Ctrl-C, SIGTERM). The command-line arguments are handed on as the
    /// intent's "phantomArgs" extra (joined with ':'), which the activity passes to the engine.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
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

            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop))
            {
                new Thread(ShowDialog) { IsBackground = true }.Start();
                activity.OnCreate(new Bundle());
            }
            return 0;
        }

        /// <summary>
        /// The system stops the program: the engine's loop ends, and the game with it.
        /// </summary>
        private static void Stop(PosixSignalContext context)
        {
            context.Cancel = true;
            MainLoop.Stop();
        }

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
