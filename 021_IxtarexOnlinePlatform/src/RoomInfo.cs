/*
 * Holds room connection data (channel id, lobby host and lobby port) and a key/value pair whose
 * members are marked Browsable so property grids show them.
 */
using System.Collections.Concurrent;
using System.ComponentModel;

namespace Ixtarex.OnlinePlatform
{
    public struct BrowsableKeyValuePair<TKey, TValue>
    {
        public BrowsableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        [Browsable(true)]
        public TKey Key { get; set; }
        [Browsable(true)]
        public TValue Value { get; set; }
    }
    
        /// <summary>
        /// Value type, so copies carry their own fields.
        /// </summary>
        public struct RoomInfo
    {
        // ID (channel ) of the room.
        [Browsable(true)]
        public string Id { get; set; }

        // Host and port of the game lobby server.
        [Browsable(true)]
        public string LobbyHost { get; set; }
        [Browsable(true)]
        public int LobbyPort { get; set; }
        
        public RoomInfo(string id, string lobbyHost, int lobbyPort)
        {
            Id = id;
            LobbyHost = lobbyHost;
            LobbyPort = lobbyPort;
        }
    }
}
