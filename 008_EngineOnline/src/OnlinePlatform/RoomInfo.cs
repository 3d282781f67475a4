/*
 * Value type holding a room's id together with its lobby host and port, each a browsable, settable
 * property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace EngineOnline.OnlinePlatform
{
	public struct RoomInfo
	{
		public RoomInfo(string id, string lobbyHost, int lobbyPort)
		{
			Id = id;
			LobbyHost = lobbyHost;
			LobbyPort = lobbyPort;
		}

		[Browsable(true)]
		public string Id { get; set; }
		[Browsable(true)]
		public string LobbyHost { get; set; }
		[Browsable(true)]
		public int LobbyPort { get; set; }
	}
}
