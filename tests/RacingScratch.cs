using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface;
using Xunit;
using static Tests.GameSetUp;

namespace Tests
{
    [Collection("GameApplication")]
    public class RacingScratch
    {
        static void Log(Func<Task> body)
        {
            var logger = new Ixtarex.Logs.ConsoleLogger();
            Ixtarex.Log.Settings.AddLogger(logger);
            Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Error);
            Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Warning);
            EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> fc = (o, e) => { if (!(e.Exception is EngineOnline.OnlinePlatform.OnlineRequestFailedException) && !(e.Exception is System.Net.Http.HttpRequestException) && !(e.Exception is AggregateException) && !(e.Exception is System.Net.Sockets.SocketException) && !(e.Exception is System.IO.IOException) && !(e.Exception is OperationCanceledException) && !(e.Exception is ArgumentNullException && e.Exception.StackTrace.Contains("RegularExpressions")) && !(e.Exception.StackTrace?.Contains("RewardsCalendar") ?? false)) Console.WriteLine("FIRSTCHANCE " + e.Exception.GetType().Name + " [" + e.Exception.Message + "] " + new System.Diagnostics.StackTrace(1, true).ToString().Split('\n').Skip(0).Take(e.Exception.GetType().Name == "TemplateException" || e.Exception is MissingMethodException ? 40 : 6).Aggregate((a, b) => a + "\n" + b)); };
            AppDomain.CurrentDomain.FirstChanceException += fc;
            try { body().GetAwaiter().GetResult(); }
            finally { Ixtarex.Log.Settings.RemoveLogger(logger); AppDomain.CurrentDomain.FirstChanceException -= fc; }
        }

        static void Tap(Ixtarex.Engine.UI.Flash.Display.InteractiveObject o)
        {
            var touch = new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.END);
            o.DispatchBeginTouch(touch);
            o.DispatchTouchEnd(touch);
            o.DispatchTouchTap(touch);
        }

        static bool Shown(Ixtarex.Engine.UI.Flash.Display.DisplayObject o)
        {
            for (; o != null; o = o.Parent)
                if (!o.Visible) return false;
            return true;
        }

        [Fact]
        public void Scratch() => Log(async () => BootedGame.Play(async game =>
        {
            try
            {
                var world = game.World;
                if (Environment.GetEnvironmentVariable("NOFAST") == "1") Game.Online.GameClientComponent.FAST_LOAD = false;
                var pp = world.GetPlayerProfile(); pp.ProfileSaved += (o, e) => Console.WriteLine("SAVEDPROFILE at " + world.CurrentLevelPath + " cam " + pp.LevelProfileSection.LevelGameObjectTemplate?.Contains("Main Camera") + " len " + pp.LevelProfileSection.LevelGameObjectTemplate?.Length);
                var building = world.Root.FindComponents<BuildingComponent>(GameExt.FindDirection.Leaf).FirstOrDefault(b => b.BuildingID == "racing_career");
                Console.WriteLine("building " + building + " op " + building?.IsOperational);
                await Give(world.GetPlayerProfile().GameObject.GetComponent<InventoryComponent>(), Token.KeyToken, 2);
                building.Interact();
                await game.Until(() => game.Menus.Top?.GetType().Name == "RaceCareerChapterMenu");
                var map = game.Menus.Top;
                await game.Frames(0.5);
                var buttons = map.EnumerateAllChildren<ContainerControl>().Where(c => c.GetType().Name == "CareerRaceButtonV3").ToList();
                Console.WriteLine("buttons " + buttons.Count);
                Tap(buttons[0]);
                await game.Until(() => game.Menus.Top?.GetType().Name == "CareerRaceDetailsMenu");
                var details = game.Menus.Top;
                await game.Frames(0.5);
                var select = details.EnumerateAllChildren<ContainerControl>().First(c => c.Name == "SelectCarButton" && Shown(c));
                var iap = (UserInterface.Popups.IAPBundlePopup.Component.IAPButton)select;
                Console.WriteLine("select " + iap.Button + " inter " + iap.Button?.interactable + " onclick " + (iap.onClick != null));
                iap.Button.InvokeClick();
                Console.WriteLine("details visible " + details.Visible + " popups " + string.Join(",", game.Root.LayerPopUps.Children.Select(c => c.GetType().Name + ":" + c.Visible)));
                await game.Frames(1);
                var cdv = game.Root.LayerPopUps.Children.First(c => c.GetType().Name == "CarProjectDetailsView") as Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer;
                foreach (var b in cdv.EnumerateAllChildren<UserInterface.Widgets.FancyButton>()) Console.WriteLine("button '" + b.Label?.Text + "' " + b.Name + " " + Shown(b));
                var enter = cdv.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(b => b.Name == "_startRaceBtn");
                Console.WriteLine("enter " + Shown(enter) + " keys " + world.GetPlayerProfile().GameObject.GetComponent<InventoryComponent>().GetToken(Token.KeyToken));
                Console.WriteLine("main " + world.MainCamera?.Path + " go " + world.MainCamera?.GameObject.Path + " cansave " + world.MainCamera?.GameObject.CanSave);
                Console.WriteLine("roottype " + world.Root.GetType() + " prop " + world.Root.GetType().GetProperty("MainCamera"));
                foreach (var comp in world.Root.FindComponents<Component>(GameExt.FindDirection.Leaf)) if (comp.GetType().GetProperty("MainCamera") != null || comp.GetType().GetField("MainCamera") != null) Console.WriteLine("hasmain " + comp.Path + " " + comp.GetType());
                enter.InvokeClick();
                object last = null; bool tapped = false, raced = false, printed = false;
                for (int i = 0; i < 3000; i++)
                {
                    await game.Frames(0.02);
                    var swf = world.LevelComponents?.GetComponent<SWFComponent>();
                    var root = swf?.Stage?.Children.OfType<UserInterface.Managers.RootManager>().FirstOrDefault();
                    var rm = world.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
                    string now = world.CurrentLevelPath + " " + root?.GetType().Name + " menus " + (root?.MenuStack == null ? "" : string.Join(",", root.MenuStack.Select(m => m.GetType().Name))) + " popup " + root?.PopupManager?.CurrentPopup?.GetType().Name + " phase " + rm?.CurrentPhase;
                    if (now != (string)last) { Console.WriteLine("at " + i + ": " + now); last = now; }
                    if (i % 100 == 0 && rm?.GetPlayerCarController() != null) Console.WriteLine("car " + i + " prog " + rm.GetPlayerCarController().CurrentTotalProgressForPosition + " speed " + rm.GetPlayerCarController().Speed + " pause " + rm.RaceInPause + " ff " + RaceManager.Rc_Cheat_fastforward + " auto " + rm.GetPlayerCarController().ForceAutoPilot + " t " + DateTime.Now.ToString("ss.fff"));
                    var popup = root?.PopupManager?.CurrentPopup;
                    if (rm != null) raced = true;
                    if (raced && root is RootAction && !printed) { printed = true; Console.WriteLine("rootkids " + string.Join(",", world.Root.Children.Select(c => c.Name + ":" + c.Enabled))); }
                    if (rm?.CurrentPhase == RaceManager.RacingPhase.RacingTapToStart && root != null && !tapped)
                    {
                        var toggles = root.LayerPopUps.EnumerateAllChildren<UserInterface.Widgets.Toggle>().Where(t => Shown(t)).ToList();
                        Console.WriteLine("toggles " + toggles.Count);
                        if (toggles.Count > 1) { Tap(toggles[1]); Tap(toggles[0]); tapped = true; }
                    }
                    if (popup != null && popup.GetType().Name == "EndRacePopup" && popup.Visible)
                    {
                        var cont = popup.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().Where(b => b.Label?.Text == "menu.CONTINUE".LocString().ToLocalUpper()).ToList();
                        if (cont.Count > 0 && Shown(cont[0])) { Console.WriteLine("continue at " + i); cont[0].InvokeClick(); }
                    }
                    if (root is RootAction ra && raced && ra.MenuStack?.Top != null && ra.MenuStack.Top.GetType().Name != "HUD") { Console.WriteLine("rootkids " + string.Join(",", world.Root.Children.Select(c => c.Name + ":" + c.Enabled))); Console.WriteLine("back: top " + ra.MenuStack.Top.GetType().Name + " " + string.Join(",", ra.MenuStack.Select(m => m.GetType().Name)) + " keys " + world.GetPlayerProfile().GameObject.GetComponent<InventoryComponent>().GetToken(Token.KeyToken)); break; }
                    if (popup != null && popup.GetType().Name == "RaceSlidesPopup")
                        popup.EnumerateAllChildren<UserInterface.Widgets.FancyButton>().First(b => b.Label?.Text == "menu.CONTINUE".LocString()).InvokeClick();
                }
            }
            catch (Exception e) { Console.WriteLine("EXC " + e); throw; }
        }));

        [Fact]
        public void Probe() => Log(async () => BootedGame.Play(async game =>
        {
            var world = game.World;
            var t = world.SaveToTemplate();
            var str = t.ToString("j");
            Console.WriteLine("SAVED len " + str.Length + " roottemplate " + ((Ixtarex.Templates.ITemplatable)world.Root).Template?.SourceName + " base " + str.Contains("@base"));
            Console.WriteLine("bootkids " + string.Join(",", world.Root.Children.Select(c => c.Name + ":" + c.CanSave))); foreach (var m in System.Text.RegularExpressions.Regex.Matches(str, "\"/[^\"]*\"").Cast<System.Text.RegularExpressions.Match>().Take(60)) Console.Write(m.Value + " "); Console.WriteLine();
            var ix = str.IndexOf("Main Camera"); Console.WriteLine("CAMSAVE " + str.Substring(ix, Math.Min(2500, str.Length - ix))); var gx = str.IndexOf("GameDll"); Console.WriteLine("DLLSAVE " + str.Substring(gx - 20)); Console.WriteLine("maincam " + world.Root.FindObject("/Main Camera")?.CanSave + " in saved " + str.Contains("Main Camera"));
            await game.Frames(0.1);
        }));
    }
}
