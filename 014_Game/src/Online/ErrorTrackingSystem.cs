/*
 * Builds analytics events that describe errors and records them through the DDNA singleton;
 * nothing is recorded while that instance is null. The two connection trackers share CreatEvent,
 * which adds the truncated message, the exception message, the game client's focus and minimize
 * timestamps, and the caller's file, member and line. TrackConnectionError records only while
 * Connectivity reports a connection, and TrackConnectionErrorMessage records whatever the
 * connectivity. TrackError skips the helper and splits its message into four 200-character parts.
 */
using System;
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Util;

namespace Game.Online
{
    /// <summary>
    /// Tracks errors and connections from the player
    /// </summary>
    [ComponentSystem(ComponentSystemCreationMode.Accessed)]
    public sealed class ErrorTrackingSystem : ComponentSystem<GameClientComponent>
    {
        /// <summary>
        /// Creates a custom event and adds params that may help identifying the problem
        /// </summary>
        private GameEvent CreatEvent(string eventName, string errorName, Exception e, string message, string filePath, string member, int line)
        {
            // The timestamps are read from the world's game client each time an event is built, so
            // they reflect the app state at the moment of the error.
            GameClientComponent gameClient = World.GetGameClient();
            return new GameEvent(eventName)
                .AddParam("errorName", errorName)
                .AddParam("errorType", "Networking")
                .AddParam("errorMessage", message.Substring(0, Math.Min(message.Length,450)))

                    // Exception
                    .AddParam("exceptionMessage", e?.Message?.Substring(0, Math.Min(e.Message.Length,450)) ?? "")

                    //GameClientComponent info
                    .AddParam("appResumeTimestamp", gameClient.DebugTimestampToString(gameClient.appResumeTimestamp))
                    .AddParam("appMinimizedTimestamp", gameClient.DebugTimestampToString(gameClient.appMinimizedTimestamp))
                    .AddParam("appFocusGainedTimestamp", gameClient.DebugTimestampToString(gameClient.appFocusGainedTimestamp))
                    .AddParam("appFocusLostTimestamp", gameClient.DebugTimestampToString(gameClient.appFocusLostTimestamp))

                    // Position where exception has been caught
                    .AddParam("file", filePath)
                    .AddParam("member", member)
                    .AddParam("line", line)
                ;
        }
        /// <summary>
        /// can be used when the network connection fails
        /// </summary>
        public void TrackConnectionError(Exception e,
            string message,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
            // Connection errors are dropped while the device reports no connectivity, so only
            // failures that happen with a network available are recorded.
            if ((Connectivity.HasConnectivity))
            {
                GameEvent gameEvent = CreatEvent("connectionError", "Connection error", e, message, file, member, line);
                DDNA.Instance?.RecordEvent(gameEvent);
            }
        }

        /// <summary>
        /// can be used for generic errors
        /// </summary>
        public void TrackError(string errorName, string errorType, string message)
        {
            // A null message becomes empty, which leaves all four parts empty.
            message = message == null ? "" : message;
            // The message is cut into 200-character slices. For a 650-character message, msg holds
            // 0–199, msg2 200–399, msg3 400–599 and msg4 600–649. Anything past 800 characters is
            // dropped.
            var msg = message.Substring(0, Math.Min(message.Length, 200));
            var msg2 = message.Length > 200 ? message.Substring(200, Math.Min(message.Length - 200, 200)) : "";
            var msg3 = message.Length > 400 ? message.Substring(400, Math.Min(message.Length - 400, 200)) : "";
            var msg4 = message.Length > 600 ? message.Substring(600, Math.Min(message.Length - 600, 200)) : "";

            GameEvent gameEvent = new GameEvent("errorMessage")
                .AddParam("errorName", errorName)
                .AddParam("errorType", errorType)
                .AddParam("errorMessage", msg)
                .AddParam("initialConnection", false)
                .AddParam("errorMsg1", msg2)
                .AddParam("errorMsg2", msg3)
                .AddParam("errorMsg3", msg4);
            DDNA.Instance?.RecordEvent(gameEvent);
        }

        /// <summary>
        /// to be used when disconnection pops-up
        /// </summary>
        public void TrackConnectionErrorMessage(
            Exception e,
            string message,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
            // Uses the same errorMessage event name as TrackError, but fills it with CreatEvent's
            // parameters instead of the split message.
            GameEvent gameEvent = CreatEvent("errorMessage", "Disconnection pop-up", e, message, file, member, line);
            DDNA.Instance?.RecordEvent(gameEvent);            
        }
    }
}
