/*
 * Static facade over the engine's server clock that re-raises its time-set event with a null
 * sender. When the cheat component's UseLocalTime flag is set, Now returns UTC now shifted by
 * addLocalDays instead of server time.
 */
using System;
using EngineOnline.Engine.Utils;
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class ServerTime
    {
        public static DateTime Epoch => EngineOnline.Engine.Utils.ServerTime.Epoch;
        static ServerTime()
        {
            EngineOnline.Engine.Utils.ServerTime.OnServerTimeSet += ServerTime_OnServerTimeSet;
        }

        private static void ServerTime_OnServerTimeSet(object sender, EventArgs e)
        {
            OnServerTimeSet?.Invoke(null, e);
        }

        public static event EventHandler OnServerTimeSet;

        public static bool IsServerTimeValidate => EngineOnline.Engine.Utils.ServerTime.IsServerTimeValidate;

        public static DateTime Now => Components.Cheats.ProfileCheatComponent.UseLocalTime ? DateTime.UtcNow.AddDays(Components.Cheats.ProfileCheatComponent.addLocalDays) : EngineOnline.Engine.Utils.ServerTime.Now;
    }
}
