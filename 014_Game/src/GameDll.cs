using System;
using System.IO;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;

namespace Game
{
    /// <summary>
    /// Contains a series of static utility functions and variables used by the core game.
    /// </summary>
    [KeepInHeadlessMode(false)]
    public static class GameDll
    {
        /// <summary>
        /// The path for an empty level file.
        /// </summary>
        public const string NEW_LEVEL               = "Levels/New.level";

        /// <summary>
        /// Level path of the Tycoon base that holds instance of all tycoon elements and properties but sets up no
        /// scene
        /// </summary>
        public const string TYCOON_BASE_LEVEL       = "Scenes/templates/actionphase_tycoon.level";

        /// <summary>
        /// Default Tycoon level
        /// </summary>
        public const string TYCOON_DEFAULT_LEVEL    = "Scenes/gyms/proto_actionphase/gym_proto_actionphase.level";

        /// <summary>
        /// Splash screen level
        /// </summary>
        public const string SPLASHSCREEN_LEVEL      = "Scenes/gyms/meta/gym_meta.level";

        /// <summary>
        /// First tutorial area
        /// </summary>
        public const string TUTORIAL_LEVEL          = "Scenes/gyms/proto_actionphase_ftue/proto_actionphase_ftue_00.level";

        /// <summary>
        /// Default garage level
        /// </summary>
        public const string GARAGE_LEVEL            = "Scenes/gyms/Gym_Showroom/showroom.level";

        /// <summary>
        /// Art test level
        /// </summary>
        public const string ART_LEVEL               = "Scenes/gyms/Gym_Art/Gym_Art.level";

        /// <summary>
        /// Level path of the Tycoon base including NPCs
        /// </summary>
        public const string NPC_TYCOON_LEVEL        = "Scenes/gyms/proto_actionphase/gym_proto_actionphase_npc.level";

        /// <summary>
        /// String representation of the Credentials for an NPC (hardcoded)
        /// </summary>
        public const string NPC_CREDENTIAL          = "none:AI_FRIEND";

        /// <summary>
        /// Level path of the Tycoon base that spawns all NPC's of the game
        /// </summary>
        public const string TYCOON_ALL_INCLUDED_LEVEL = "Scenes/gyms/proto_actionphase/gym_proto_actionphase_npc.level";

        /// <summary>
        /// The main world instance.
        /// </summary>
        public static World World { get { return GameApplication.Instance.World; } }

        /// <summary>
        /// Returns the path to the current save game inside the application's data path.
        /// </summary>
        /// <returns></returns>
        public static string GetSaveGameFile()
        {
            // A relative path under DataPath, so the file moves with the application data folder.
            string savefolder   = "Savefiles/savegame.level";

            var datapath        = GameApplication.Instance.DataPath;
            // Path.Combine returns the second part unchanged if it is rooted, so savefolder has to
            // stay relative.
            var filepath        = Path.Combine(datapath, savefolder);

            return filepath;
        }

        /// <summary>
        /// Off unless set elsewhere.
        /// </summary>
        public static bool SaveEnabled { get; set; } = false;

        /// <summary>
        /// The error goes to the inventory if there is one, else the map; when neither exists it is
        /// dropped silently.
        /// </summary>
        public static void DEBUG_DataError(string msg)
        {
            var inventory = GameExt.GetInventory(World);
            if (inventory != null)
                inventory.RaiseGameError(new InternalGameError(msg));
            else
            {
                var map = GameExt.GetMap(World);
                if (map != null)
                    map.RaiseGameError(new InternalGameError(msg));
            }
        }


        /// <summary>
        /// Has no body, so calls have no effect.
        /// </summary>
        public static void DEBUG_PrintLeaks()
        {
        }

        public static void DEBUG_MonitorRef(object o)
        {
        }
        public static void DEBUG_GarbageCollect()
        {
            // Waiting for finalizers after collecting lets objects freed by finalizers be counted
            // as released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

    }

    /// <summary>
    /// Pre-initialized object with the ability to 'Dispose' itself properly (i.e. unlink
    /// from events etc.) before being destroyed.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>
        /// Subclasses override this to unlink from events; the base has nothing to release.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
