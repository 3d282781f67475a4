/*
 * Extension helpers that classify client modes and read the world's ClientComponent, giving
 * identifiers from its current link's connection or an empty string.
 */
using System.Net.Http;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    public static class ClientModeExtension
    {
        /// <summary>
        /// return true if this status need connect to server
        /// </summary>
        /// <returns></returns>
        public static bool IsOnlineMode(this ClientComponent.ClientMode mode)
        {
            // Every mode other than Auto and Offline counts as online.
            return mode != ClientComponent.ClientMode.Auto && mode != ClientComponent.ClientMode.Offline;
        }
        public static ClientComponent GetClient(this World world)
        {
            return world.GetGlobalComponent<ClientComponent>();
        }

        public static string GetServerClientId(this World world)
        {
            // Each null-conditional step short-circuits, so a missing client, link, connection or
            // id all give "".
            return world.GetClient()?.CurrentClientLink?.Connection?.ServerClientId ?? "";
        }

        public static string GetServerDlcSlot(this World world)
        {
            return world.GetClient()?.CurrentClientLink?.Connection?.ServerDlcSlot ?? "";
        }

    }
}
