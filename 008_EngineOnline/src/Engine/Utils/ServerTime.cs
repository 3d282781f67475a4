/*
 * Keeps a clock anchored to the last time reported by a server. SetServerTime stores that time
 * along with the current PlatformInfo.GetTimeMS reading, and Now adds the difference between
 * readings as milliseconds. Until a time has been set, Now falls back to the local
 * DateTime.UtcNow.
 */
using Ixtarex.Engine;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using EngineOnline.Engine;

namespace EngineOnline.Engine.Utils
{
    public static class ServerTime
    {
        public static readonly DateTime Epoch = new DateTime(0, DateTimeKind.Utc);
        private static DateTime serverTime = Epoch;
        private static long serverDeltaTime = 0;

        public static event EventHandler OnServerTimeSet;

        public static bool IsServerTimeValidate => serverTime != Epoch;

        public static DateTime Now => IsServerTimeValidate ? serverTime.AddMilliseconds(PlatformInfo.GetTimeMS() - serverDeltaTime) : DateTime.UtcNow;

        public static void SetServerTime(DateTime newServerTime)
        {
            serverTime = newServerTime;
            serverDeltaTime = PlatformInfo.GetTimeMS();
            OnServerTimeSet?.Invoke(null, EventArgs.Empty);
        }
    }
}
