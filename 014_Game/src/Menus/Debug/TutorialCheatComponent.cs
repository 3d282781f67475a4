/*
 * Tutorial logging switches and a progression reset, exposed both as static debug entries and as
 * instance cheat properties and verbs. Each instance property reads and writes the static value,
 * so both views share one setting. Print filters a message by the enabled flag, the level
 * threshold and the caller's condition, then adds a prefix. Fatal messages go to the global log.
 * Warning and Error are logged as warnings, and Verbose and Info as info, through the log of the
 * cached GameplayCheatComponent found under the world root.
 */
using System.ComponentModel;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Game.Components.Cheats;
using Ixtarex.Aspects;
using Game.Components.PlayerProfile;
using Game.Tutorial;
using Game.Utils.Extensions;

namespace Game.Menus.Debug
{
	[Component("Cheats/", false), FastAccess]
	public class TutorialCheatComponent : BaseCheatComponent
	{
        #region Debug

        [DebugAttribute("Tutorial")]
        public static bool EnableTutorialLogs { get; set; } = false;
        [BrowsableAttribute(true)]
        public bool EnableTutorialLogsCheat
        {  
            get { return EnableTutorialLogs; }
            set { EnableTutorialLogs = value; }
        }

        [DebugRange(0, 5, 2, 1), DebugAttribute("Tutorial")]
        public static float TutorialLogsLevel { get; set; } = (int)TutorialLogLevels.Warning;
        [BrowsableAttribute(true)]
        public TutorialLogLevels TutorialLogsLevelCheat
        {
            get { return (TutorialLogLevels)(int)TutorialLogsLevel; }
            set { TutorialLogsLevel = (int)value; }
        }

        #endregion

        #region Debug
        [DebugAttribute("Tutorial")]
        public static void ResetProgression()
        {
            SyncTutorialComponent tc = GameDll.World.GetTutorialProfile();
            if (tc != null)
            {
                // The save runs right after the reset so the cleared progression is written to the
                // portal when saving is enabled.
                tc.ResetProgression();
                ProfileDebug.SaveGame();
            }
        }
        #endregion

        #region Cheats
        [VerbAttribute("ResetProgression")]
        public void ResetProgressionCheat()
        {
            ResetProgression();
        }
        #endregion
        #region Init
        private static GameplayCheatComponent _inst;
        public override void OnStop()
        {
            base.OnStop();
            // Clearing the cache makes the next Inst access search the world again instead of
            // returning a stopped component.
            _inst = null;
        }
        public static GameplayCheatComponent Inst
        {
            get
            {
                // The component is searched for on first use and cached in _inst until OnStop
                // clears it.
                return _inst ?? (_inst = GameDll.World.Root.FindComponent<GameplayCheatComponent>(GameExt.FindDirection.Leaf));
            }
        }
        #endregion
        #region logging
        public enum TutorialLogLevels
        {
            Verbose, // All messages
            Info, // Info and higher
            Warning, // Warnings and higher
            Error, // Errors and higher
            Fatal // App crashing messages
        }

        public static void Print(TutorialLogLevels logLevel, string message, bool condition = true)
        {
            // The enum ordinal is compared with the float threshold. With the default of 2, Info
            // (1) is dropped and Warning (2) passes.
            if (EnableTutorialLogs && (int)logLevel >= TutorialLogsLevel && condition)
            {
                var category = "tutorial";
                message = "[TUTORIAL] " + message;
                if (logLevel == TutorialLogLevels.Fatal)
                {
                    if (Inst != null)
                        Ixtarex.Log.Fatal(message, category);
                    else
                        Ixtarex.Log.Fatal(message, category);
                }
                else if (logLevel >= TutorialLogLevels.Warning)
                {
                    // Error also takes this branch. Non-fatal messages are dropped when no
                    // GameplayCheatComponent is found.
                    if (Inst != null)
                        Inst.Log.Warning(message, category);
                }
                else
                {
                    if (Inst != null)
                        Inst.Log.Info(message, category);
                }
            }
        }

        #endregion
    }
}
