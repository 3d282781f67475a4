/*
 * Data types the social component uses for clans and chat: JSON containers for clan data, members
 * and token requests, message wrappers chosen by a metadata entry in each chat message's custom
 * properties, a per-room message cache, and holders for clan search results. When a message is
 * sent, metadata is written as a compact JSON string under META_DATA_KEY, and it is read back on
 * receipt; a message without it is treated as plain text, timed by its send date. A ChatInfo has
 * to be entered before it can send: Enter rebuilds the cache, subscribes to new messages and
 * starts listening, and enters again when the room drops as idle. ClanField pairs a value with an
 * entity tag, and ClansInfo keeps the player's clan and the search results in sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Game.Data.Social;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Game.Utils;
using System.Net.Http.Headers;
using EngineOnline.Engine;

namespace Game.Social
{
    
    public partial class GameSocialComponent : SocialComponent
    {

        #region Class members

        /// <summary>
        /// Simple Json data container for serializing a clan's basic data
        /// </summary>
        public class ClanData
        {
            [JsonProperty]
            public int minLevel = 0;

            [JsonProperty]
            public List<string> languages = new List<string>();

            [JsonProperty]
            public Dictionary<string, ClanMemberData> members = new Dictionary<string, ClanMemberData>();

            [JsonProperty]
            public List<ClanTokenRequestData> tokenRequests = new List<ClanTokenRequestData>();

            //returns a list of all member ids, sorted by rank level ascending, then by player level descending, and then by join date ascending
            [JsonProperty("rankOrder")]
            public List<string> RankOrder
            {
                get
                {
                    // Example: A with rank level 1 and player level 30, B with rank level 1 and
                    // level 50, C with rank level 0 gives C, B, A; join date only breaks ties
                    // after both levels.
                    return members.OrderBy(kv => kv.Value.Rank.Level).ThenByDescending(kv => kv.Value.level).ThenBy(kv => kv.Value.joinDate).Select(kv => kv.Key).ToList();
                }
            }

            internal void CleanLanguages()
            {
                // Duplicates are removed, then the list is sorted with the default string
                // comparer, so the same set of languages always gives the same order.
                languages = languages.Distinct().ToList();
                languages.Sort();
            }

        }

        /// <summary>
        /// Simple JSON data container for serializing a member of a clan and his current rank
        /// </summary>
        public class ClanMemberData
        {
            public DateTime joinDate;

            public int level;

            [JsonIgnore]
            private ClanRank _rank;

            [JsonIgnore]
            public ClanRank Rank
            {
                // The rank is resolved from the serialized level on first access and then cached.
                get { return _rank ?? (_rank = ClanRank.GetRankByLevel(_rankLevel)); }
                set
                {
                    // A null rank falls back to ClanRank.DEFAULT, and the stored level is updated
                    // at the same time so the serialized value matches.
                    _rank = value ?? ClanRank.DEFAULT;
                    _rankLevel = _rank.Level;
                }
            }

            /// <summary>
            /// Only the rank's level is written to JSON, under "rank"; a member without one gets
            /// the default rank's level.
            /// </summary>
            [JsonProperty("rank")]
            private int _rankLevel = ClanRank.DEFAULT.Level;

        }

        /// <summary>
        /// Simple data structure for serializing a token request
        /// </summary>
        public class ClanTokenRequestData
        {
            [JsonProperty]
            public string requesterId;
            [JsonProperty]
            public DateTime requestTime;
            [JsonProperty]
            public string tokenId;
            [JsonProperty]
            public int amountRequested;
            [JsonProperty]
            public int amountProvided;
            /// <summary>
            /// Example: requested 5, provided 3, claimed 1 makes CanProvide and CanClaim true and
            /// IsComplete false; IsComplete compares claimed with requested, so every requested
            /// token has to be claimed.
            /// </summary>
            [JsonProperty]
            public int amountClaimed;

            //returns a composed yet unique token request ID to avoid issues with the PlayerRequest structure
            internal string UniqueID => String.Concat(requestTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), "++", requesterId);

            //returns true if this token request can receive a token from someone
            internal bool CanProvide => amountProvided < amountRequested;

            //returns true if this token request has provided tokens left to claim
            internal bool CanClaim => amountClaimed < amountProvided;

            //returns true if this token request has been fully completed
            internal bool IsComplete => amountClaimed == amountRequested;
        }

        /// <summary>
        /// Serialized Json data class for adding meta data to a chat message
        /// </summary>
        [Serializable]
        public class ChatMessageMetaData
        {
            [Serializable]
            public enum EType
            {
                Message = 0,
                Emote = 1,
                Data = 2
            }

            [JsonProperty("_msg_type")]
            public EType type;

            [JsonProperty("_svr_time")]
            public DateTime time;

            /// <summary>
            /// Defaults to a plain message stamped with the current server time; JSON
            /// deserialization goes through this constructor and then overwrites both fields.
            /// </summary>
            public ChatMessageMetaData() : this(EType.Message) { }

            public ChatMessageMetaData(EType t)
            {
                type = t;
                time = ServerTime.Now;
            }

            public void SaveTo(CustomProperties props)
            {
                // Serializes this object to a compact JSON string under META_DATA_KEY, the key
                // LoadFrom reads.
                props.AddIfNotExists(ChatInfo.META_DATA_KEY, Json.ToCompactString(JObject.FromObject(this)));
            }

            public static void SaveTo(EType type, CustomProperties props)
            {
                props.AddIfNotExists(ChatInfo.META_DATA_KEY, Json.ToCompactString(JObject.FromObject(new ChatMessageMetaData(type))));
            }

            public static ChatMessageMetaData LoadFrom(ChatMessage message)
            {
                // Only a string value is parsed; a missing entry or a value of another type takes
                // the fallback below.
                if (message.CustomProperties.TryGetValue(ChatInfo.META_DATA_KEY, out Object obj) && obj is string json)
                {
                    JObject jobj = JObject.Parse(json);
                    return jobj.ToObject<ChatMessageMetaData>();
                }
                else
                {
                    // The fallback is a Message type whose time is the message's DateSent ticks,
                    // marked UTC, replacing the server time the constructor set.
                    return new ChatMessageMetaData() { time = new DateTime(message.DateSent.Ticks, DateTimeKind.Utc) };
                }
            }
        }

        [Serializable]
        public class ChatEventData : IChatMessage
        {
            [JsonProperty]
            public string stringID;

            /// <summary>
            /// Localizes stringID with the arguments passed in as format values.
            /// </summary>
            [JsonIgnore]
            public string Text => stringID.LocString(arguments.ToArray());

            [JsonProperty]
            public List<string> arguments = new List<string>();
        }

        public abstract class BaseChatMessage : IChatMessage
        {
            public ChatMessage Message { get; }

            public ChatMessageMetaData Meta { get; }

            /// <summary>
            /// By default the text is the raw body of the chat message.
            /// </summary>
            public virtual string Text => Message.Message;

            /// <summary>
            /// The time comes from the metadata rather than from the message, so sent messages sort
            /// by the server time stamped at send.
            /// </summary>
            public DateTime Time => Meta.time;

            public BaseChatMessage(ChatMessage message, ChatMessageMetaData meta)
            {
                Message = message;
                Meta = meta;
            }
        }

        public class TextChatMessage : BaseChatMessage
        {
            public string Author => Message.Sender.Nickname;

            public string Avatar => Message.Sender.AvatarUrl;

            public TextChatMessage(ChatMessage message, ChatMessageMetaData meta) : base(message, meta)
            {
            }
        }

        /// <summary>
        /// Simple structure for wrapping the chat messages we are receiving from the backend
        /// </summary>
        public class EmoteChatMessage : TextChatMessage
        {
            public string StringID { get; }

            /// <summary>
            /// Localizes the emote string with the sender's nickname as its argument, and falls
            /// back to the raw body when the message carried no emote id.
            /// </summary>
            public override string Text => StringID?.LocString(Message.Sender.Nickname) ?? base.Text;

            public EmoteChatMessage(ChatMessage message, ChatMessageMetaData meta) : base(message, meta)
            {
                if (message.CustomProperties.TryGetValue(ChatInfo.EMOTE_ID_KEY, out Object obj) && obj is string str)
                    StringID = str;
            }
        }

        public class DataChatMessage : BaseChatMessage
        {
            public object Data { get; set; }

            /// <summary>
            /// A payload that is itself an IChatMessage, such as ChatEventData, supplies the text;
            /// any other payload shows the raw body.
            /// </summary>
            public override string Text => Data is IChatMessage msg ? msg.Text : base.Text;

            public DataChatMessage(ChatMessage message, ChatMessageMetaData meta) : base(message, meta)
            {
                // Both the payload and the type name have to be strings; the type is looked up
                // only in the executing assembly, and an unknown name leaves Data null.
                if (message.CustomProperties.TryGetValue(ChatInfo.JSON_DATA_KEY, out Object obj_data) && message.CustomProperties.TryGetValue(ChatInfo.DATA_TYPE_KEY, out Object obj_type) && obj_data is string json && obj_type is string typeName)
                {
                    Type type = Assembly.GetExecutingAssembly().GetType(typeName);
                    if (type != null)
                    {
                        JObject jobj = JObject.Parse(json);
                        Data = jobj.ToObject(type);
                    }
                }
            }
        }

        /// <summary>
        /// Simple structure for keeping all ChatMessages belonging to a ChatRoom in our cache
        /// </summary>
        public partial class ChatInfo : IDisposable
        {
            //keys
            public const string META_DATA_KEY = "_json_meta";
            public const string SERVER_TIME_KEY = "_svr_time";
            public const string MESSAGE_TYPE_KEY = "_msg_type";
            public const string EMOTE_ID_KEY = "_emote_id";
            public const string DATA_TYPE_KEY = "_data_type";
            public const string JSON_DATA_KEY = "_json_data";

            //members
            private GameSocialComponent _owner;
            /// <summary>
            /// The room this cache wraps; Dispose sets it to null, after which the methods that use
            /// it throw.
            /// </summary>
            private ChatRoom _chat;
            private Task<ChatRoomState> _listenTask;

            //events
            public delegate void NewMessageHandler(BaseChatMessage message);
            public delegate void ChatStatusHandler(SocialRequestStatus status);
            public event NewMessageHandler OnNewMessage;
            public event ChatStatusHandler OnError;

            #region Properties

            internal ChatRoom Chat => _chat;

            internal string Id => _chat.ChannelName;

            private List<BaseChatMessage> _messages = new List<BaseChatMessage>();
            public IReadOnlyList<BaseChatMessage> Messages => _messages;

            #endregion
            public ChatInfo(ChatRoom chatRoom, GameSocialComponent owner)
            {
                _owner = owner;
                _chat = chatRoom;
            }

            public void Dispose()
            {
                // Exit runs while _chat is still set, so the handler can be removed from the room
                // before the references are dropped.
                Exit();
                _chat = null;
                _owner = null;
                _messages.Clear();
            }

            private void _CacheMessages()
            {
                // The cache is rebuilt from the room's full message list, and OnNewMessage fires
                // again for every message re-added.
                _messages.Clear();

                _chat.ChatMessages.ForEach(m => _AddMessageToCache(m));
            }

            private void _AddMessageToCache(ChatMessage chatMessage)
            {
                var metaData = ChatMessageMetaData.LoadFrom(chatMessage);
                BaseChatMessage msg = null;
 
                // Unknown types go to the default branch and are shown as text messages.
                switch (metaData.type)
                {
                    case ChatMessageMetaData.EType.Emote:
                        msg = new EmoteChatMessage(chatMessage, metaData);
                        break;
                    case ChatMessageMetaData.EType.Data:
                        msg = new DataChatMessage(chatMessage, metaData);
                        //rewire token request messages
                        if (msg is DataChatMessage dataMsg && dataMsg.Data is ClanTokenRequestData tokenRequest)
                        {
                            // The deserialized copy is swapped for the matching request held in
                            // the player's clan data, found by UniqueID, so the message shows that
                            // request's current amounts.
                            var tokenRef = _owner.PlayerClan.Data.tokenRequests.FirstOrDefault(r => r.UniqueID == tokenRequest.UniqueID);
                            if (tokenRef != null)
                            {
                                dataMsg.Data = tokenRef;
                            }
                        }
                        break;
                    case ChatMessageMetaData.EType.Message:
                    default:
                        msg = new TextChatMessage(chatMessage, metaData);
                        break;
                }

                // Messages are appended in arrival order, and subscribers are told after the
                // message is in the cache.
                _messages.Add(msg);
                OnNewMessage?.Invoke(msg);
            }

            private void _ChatMessageReceived(ChatRoom sender, ChatMessage message)
            {
                _AddMessageToCache(message);
            }

            private bool _ExceptionHandler(Exception e)
            {
                // Reports whether the error was passed on; with no OnError subscriber it returns
                // false.
                if (OnError == null) return false;

                if (e is OnlineRequestFailedException)
                {
                    // Failed online requests map to NoConnections, and every other exception maps
                    // to Error.
                    OnError(SocialRequestStatus.NoConnections);
                }
                else
                {
                    OnError(SocialRequestStatus.Error);
                }
                return true;
            }

            public async void Enter()
            {
                // Exit always leaves _listenTask null, so the branch below runs on every call and
                // restarts listening from scratch.
                Exit();

                //we listen to the chatroom asynchronously
                if (_listenTask == null)
                {
                    //load all existing messages
                    _CacheMessages();

                    //register to messages
                    _chat.ChatMessageReceived -= _ChatMessageReceived;
                    // The handler was removed just before, so it is never registered twice on the
                    // room.
                    _chat.ChatMessageReceived += _ChatMessageReceived;
                    // Listening stops with the world's cancellation token when there is an owner,
                    // and with none otherwise.
                    _listenTask = _chat.StartListening(_owner?.World.CancellationToken ?? CancellationToken.None, _ExceptionHandler);

                    //detect forced exit
                    try
                    {
                        // The await ends when listening stops; only an idle-room disconnect
                        // triggers a new Enter, and exceptions are swallowed because this is async
                        // void.
                        var status = await _listenTask;

                        if (status == ChatRoomState.DisconnectedIdleRoom)
                            Enter();
                    }
                    catch { }
                }
            }

            public void Exit()
            {
                if (_listenTask != null)
                {
                    // The handler is removed before StopListening; clearing _listenTask marks the
                    // room as not entered, so _Send reports NotInChat.
                    _chat.ChatMessageReceived -= _ChatMessageReceived;
                    _chat.StopListening();
                    _listenTask = null;
                }
            }

            //common Send stuff
            private async Task<ClanOpResult> _Send(Func<Task<SocialRequestStatus>> request)
            {
                // Order of checks: no owner gives Failure, not entered gives NotInChat, a
                // listening task that ran to completion gives NoConnections, and only then is the
                // request run.
                if (_owner == null)
                    return ClanOpResult.Failure;

                if (_listenTask == null)
                    return new ClanOpResult(SocialRequestStatus.NotInChat);

                // Only RanToCompletion is treated as a lost connection here; a task in any other
                // state lets the request go ahead.
                if (_listenTask.Status == TaskStatus.RanToCompletion)
                    return ClanOpResult.NoConnections;

                SocialRequestStatus status = await request();

                return new ClanOpResult(status);
            }

            public Task<ClanOpResult> SendText(string message) => _Send(() => _owner.SendChatText(this, message));

            public Task<ClanOpResult> SendEmote(string stringID) => _Send(() => _owner.SendChatEmote(this, stringID));

            public Task<ClanOpResult> SendData<T>(T data) => _Send(() => _owner.SendChatData<T>(this, data));

            public Task<ClanOpResult> SendEvent(string stringID, params string[] arguments) => _Send(() => _owner.SendChatEvent(this, stringID, arguments));
        }

        /// <summary>
        /// Simple structure for holding all the data of the chats that player has joined
        /// </summary>
        [Serializable]
        private class ChatsInfo
        {
            /// <summary>
            /// Keyed by room name, the key FindRoom and TryFindRoom use.
            /// </summary>
            internal readonly Dictionary<string, ChatInfo> rooms = new Dictionary<string, ChatInfo>();

            public ChatsInfo() { }

            /// <summary>
            /// ContainsValue scans every entry, comparing each stored ChatInfo with the one given.
            /// </summary>
            public bool IsOurs(ChatInfo chatInfo) => rooms.ContainsValue(chatInfo);

            public ChatInfo FindRoom(string roomName)
            {
                // A null name returns null before the lookup, since Dictionary.TryGetValue throws
                // on a null key.
                if (roomName != null && rooms.TryGetValue(roomName, out ChatInfo room))
                    return room;

                return null;
            }

            public bool TryFindRoom(string roomName, out ChatInfo chatInfo)
            {
                chatInfo = FindRoom(roomName);
                return chatInfo != null;
            }
        }


        #endregion

        #region Rests

        /// <summary>
        /// Simple data container wrapping class data to be sent to or retrieved from Portal
        /// Holds the clan data being sent, and the conditional etag for sending
        /// </summary>
        /// <typeparam name="T">Type of class for the data object</typeparam>
        public class ClanField<T> where T : class, new()
        {
            public T value;
            public EntityTagHeaderValue etag;

            public ClanField()
            {
                value = new T();
            }

            public ClanField(T v, EntityTagHeaderValue e = null)
            {
                // A null value is replaced by a new T, so value is never null after construction.
                value = v ?? new T();
                etag = e;
            }

            /// <summary>
            /// A deep copy made by a JSON round trip: only members Newtonsoft serializes survive,
            /// and the entity tag is not copied.
            /// </summary>
            public T CloneValue() => JObject.FromObject(value).ToObject<T>();
        }

        public class ClanFieldOpResult<T> : ClanOpResult<ClanField<T>>
            where T : class, new()
        {
            public ClanField<T> Field => Result;

            public ClanFieldOpResult(bool success = true, ClanField<T> field = null) : base(field, success)
            {
            }

            public ClanFieldOpResult(SocialRequestStatus status, ClanField<T> field = null) : base(field, status)
            {
            }

            /// <summary>
            /// Success is true exactly when a field is given.
            /// </summary>
            public ClanFieldOpResult(ClanField<T> field) : this(field != null, field)
            {
            }

            /// <summary>
            /// The new keyword hides the base class's Success and Failure so they return the typed
            /// result; these shared instances carry no field.
            /// </summary>
            public static new readonly ClanFieldOpResult<T> Success = new ClanFieldOpResult<T>(true);

            public static new readonly ClanFieldOpResult<T> Failure = new ClanFieldOpResult<T>(false);
        }

        /// <summary>
        /// Simple structure for holding our current ClanSearch query results along with its parameters 
        /// </summary>
        [Serializable]
        public class ClansInfo
        {
            [Serialize]
            internal ClanInfo playerClan;

            [Serialize]
            internal bool isRefreshing;

            [Serialize]
            internal DateTime lastRefresh;
            
            [Serialize]
            internal string searchKeywords;

            [Serialize]
            internal List<ClanInfo> clans = new List<ClanInfo>();

            internal static readonly TimeSpan MIN_REFRESH_DELAY = TimeSpan.FromMinutes(5);

            public ClansInfo()
            {
                // lastRefresh starts at DateTime.MinValue, as far back as a DateTime goes.
                lastRefresh = DateTime.MinValue;
            }

            internal ClanInfo FindClan(string clanId)
            {
                // The player's clan is checked first, so it wins even when clans also holds an
                // entry with the same id.
                if (playerClan?.Id == clanId) return playerClan;
                return clans.Find(c => c.Id == clanId);
            }

            internal void AddOrUpdateClan(ClanInfo clanInfo)
            {
                if (clanInfo != null)
                {
                    // An entry with the same id is replaced in place, keeping its position in the
                    // results; a new clan is appended.
                    int i = clans.FindIndex(c => c.Id == clanInfo.Id);
                    if (i == -1) clans.Add(clanInfo);
                    else clans[i] = clanInfo;

                    // When the updated clan is the player's own, playerClan is pointed at the new
                    // instance too, so both lookups return the same object.
                    if (clanInfo.Id == playerClan?.Id)
                        playerClan = clanInfo;
                }
            }
        }

        /// <summary>
        /// Simple structure for keeping all Clan data gathered from our ClanSearch query
        /// </summary>
        [Serializable]
        public partial class ClanInfo
        {
            internal const string CLAN_DATA_KEY = "gameData";
            internal const string DISPLAY_NAME_KEY = "displayName";

            [Serialize]
            private Credential _owner;

            [Serialize]
            private bool _isRefreshing;

            [Serialize]
            private DateTime _lastRefresh;

            /// <summary>
            /// Clan data is excluded from this object's serialization and kept only in memory.
            /// </summary>
            [SerializeIgnore]
            private ClanField<ClanData> _dataField;

            //returns the class field that contains the clan data from Game
            internal ClanField<ClanData> DataField => _dataField;

            //returns the actual clan data from Game
            internal ClanData Data => _dataField.value;

            //returns our current member Clan
            public Clan Clan { get; internal set; }

            //returns our current membership state to the Clan
            public EMembershipState PlayerMembership { get; internal set; }

            #region Basic Properties
            public string Id => Clan.Id;

            /// <summary>
            /// Derived from the clan id, so clan "42" uses chat room "clan_42".
            /// </summary>
            public string ChatId => $"clan_{Id}";

            public Credential Owner => _owner;

            public IReadOnlyList<ClanMemberInfo> Members => _members;

            public IReadOnlyList<PlayerRequest> Requests => _clanRequests;

            public IReadOnlyList<PlayerRequest> Invites => _clanInvites;

            public string ClanCode => ClanExt.GetClanCode(this);

            #endregion
        }

        #endregion
    }
}
