/*
 * Holds a world's matchmaking options and runs automatch requests with them. Each option has a
 * nullable protected backing value, and its public property reports a default when that value is
 * unset. MakeAutomatchSettings copies the raw nullable values instead, so unset options reach the
 * matchmaker service as null. DoAutomatch can resolve a team room by id, builds the settings, then
 * calls the service until AutomatchPostCondition accepts the room. The Connection-based Automatch
 * overloads raise the start and end events around their call, and OnUpdate ticks the team lobby
 * when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Engine.Lobbies;
using System.ComponentModel;

namespace Ixtarex.Engine
{
	[Component("Network/Matchmaking", false), KeepInHeadlessMode(true)]
	public class MatchmakingComponent : Component
	{
		[FastAccess]
		protected Lobby teamLobby;

        /// <summary>
        /// Raised before a Connection-based Automatch call. EndAutomatch is raised from a finally
        /// block, so it follows every start, whether the call returns, throws or is cancelled.
        /// </summary>
        public event EventHandler StarAutomatch;
        public event EventHandler EndAutomatch;

        /// <summary>
        /// The default "dev" sits in the backing value itself, so MakeAutomatchSettings sends "dev"
        /// unless it is changed. The other options get their defaults only in their public getters.
        /// </summary>
        protected string automatcher { get; set; } = "dev";

        public string Automatcher { get { return automatcher; } set { automatcher = value; } }
        protected string serverType { get; set; }
        protected int? timeout {get; set;}
        protected int? joins { get; set; }
        protected int? scoreMinRange { get; set; }
        protected int? scoreMaxRange { get; set; }
        protected bool? scoreEnabled { get; set; }
        protected int? fill { get; set; }
        protected bool? midgameJoin { get; set; }
        protected bool? instant { get; set; }
        protected string country { get; set; }
        protected string teamRoomId { get; set; }
        protected int? maxTags { get; set; }

        protected string LogCategory { get; set; } = "Matchmaking";

        public string ServerType { get { return serverType; } set { serverType = value; } }
        /// <summary>
        /// Getters here substitute a default when the backing value is null, e.g. Joins reads 3 and
        /// ScoreMaxRange reads 100 until set. Callers see these defaults, but DoAutomatch does not
        /// send them.
        /// </summary>
        public int Timeout { get { return timeout ?? 0; } set { timeout = value; } }
        public int Joins { get { return joins ?? 3; } set { joins = value; } }
        public int ScoreMinRange { get { return scoreMinRange ?? 0; } set { scoreMinRange = value; } }
        public int ScoreMaxRange { get { return scoreMaxRange ?? 100; } set { scoreMaxRange = value; } }

        public bool ScoreEnabled { get { return scoreEnabled ?? false; } set { scoreEnabled = value; } }
        public int Fill { get { return fill ?? 1; } set { fill = value; } }
        public bool MidgameJoin { get { return midgameJoin ?? false; } set { midgameJoin = value; } }
        public bool Instant { get { return instant ?? false; } set { instant = value; } }
        public string Country { get { return country; } set { country = value; } }
        public string TeamRoomId { get { return teamRoomId; } set { teamRoomId = value; } }
        public int MaxTags { get { return maxTags ?? 1; } set { maxTags = value; } }

        /// <summary>
        /// StarAutomatch is raised before the connection's automatch is awaited, and EndAutomatch
        /// is raised in finally once it completes or fails.
        /// </summary>
        public async Task<Room> Automatch(Connection connection, CancellationToken ct)
        {
            try
            {
                StarAutomatch?.Invoke(this, null);
                return await connection?.Automatch(ct);
            }
            finally
            {
                EndAutomatch?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Same as the overload above, with teamRoomId passed through to the connection.
        /// </summary>
        public async Task<Room> Automatch(Connection connection, string teamRoomId, CancellationToken ct)
        {
            try
            {
                StarAutomatch?.Invoke(this, null);
                return await connection?.Automatch(teamRoomId, ct);
            }
            finally
            {
                EndAutomatch?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Asks the matchmaker service for a room whose id equals teamRoomId on the configured
        /// server type. Returns the first match, or null when the id is null or empty or nothing is
        /// found. Throws if ct was cancelled by the time the lookup returns.
        /// </summary>
        protected async Task<Room> FindTeamRoom(Session session, string teamRoomId, CancellationToken ct)
        {
            if (!string.IsNullOrEmpty(teamRoomId))
            {
                var filters = new Dictionary<string, object>()
                {
                    { "id", new RoomFilter(teamRoomId, RoomFilter.OperatorEnum.EQUALS) }
                };
                var rooms = await session.GetService<MatchmakerService>().FindRooms(serverType, filters, 1, ct);
                ct.ThrowIfCancellationRequested();
                if (rooms != null && rooms.Any())
                {
                    return rooms.First();
                }
            }
            return null;
        }

        /// <summary>
        /// The team room stays null for an empty id or an unknown room. The settings are built once
        /// and reused on every pass of the loop.
        /// </summary>
        public virtual async Task<Room> DoAutomatch(Session session, string teamRoomId, CancellationToken ct)
        {
            Room teamRoom = null;
            if (!string.IsNullOrEmpty(teamRoomId))
            {
                teamRoom = await FindTeamRoom(session, teamRoomId, ct);
            }

            AutomatchSettings settings = await MakeAutomatchSettings(session, teamRoom, ct);
            
            Room room = null;
            List<string> badRooms = new List<string>();
            // Each rejected room's id is added to badRooms, and the "id" filter is replaced by a
            // NOT_IN filter over all of them. After rooms A and B are rejected, the next request
            // excludes both. With the base post-condition the loop runs once; otherwise it repeats
            // until a room is accepted or ct is cancelled.
            do
            {
                if (room != null)
                {
                    badRooms.Add(room.Id);
                    settings.Filters["id"] = RoomFilter.CreateInstance(badRooms, RoomFilter.OperatorEnum.NOT_IN);
                }
                room = await session.GetService<MatchmakerService>().Automatch(
                    settings.ServerType,
                    settings.Automatcher,
                    settings.RoomUser,
                    settings.Timeout,
                    settings.Filters,
                    settings.Score,
                    settings.ScoreMinRange,
                    settings.ScoreMaxRange,
                    settings.ScoreEnabled,
                    settings.Fill,
                    settings.MidgameJoin,
                    settings.Joins,
                    settings.Instant,
                    settings.Country,
                    settings.TeamRoomId,
                    settings.MaxTags,
                    ct
                );
                ct.ThrowIfCancellationRequested();
            }
            while (!AutomatchPostCondition(room, teamRoom));

            return room;
        }

        /// <summary>
        /// Subclasses override this to reject a matched room and force another request. The base
        /// version accepts every result, including null.
        /// </summary>
        protected virtual bool AutomatchPostCondition(Room room, Room teamRoom)
        {
            return true;
        }

        /// <summary>
        /// Parameters for one matchmaker request. Filters starts empty, and DoAutomatch adds its
        /// "id" exclusion filter to it.
        /// </summary>
        protected class AutomatchSettings
        {
            public string Automatcher { get; set; }
            public string ServerType { get; set; }
            public Dictionary<string, object> Filters { get; set; } = new Dictionary<string, object>();
            public RoomUser RoomUser { get; set; }
            public int? Timeout { get; set; }
            public int? Joins { get; set; }
            public int? Score { get; set; }
            public int? ScoreMinRange { get; set; }
            public int? ScoreMaxRange { get; set; }
            public bool? ScoreEnabled { get; set; }
            public int? Fill { get; set; }
            public bool? MidgameJoin { get; set; }
            public bool? Instant { get; set; }
            public string Country { get; set; }
            public string TeamRoomId { get; set; }
            public int? MaxTags { get; set; }
        }

        /// <summary>
        /// With a team room, its id goes into TeamRoomId and into the room user's "_teamRoomId"
        /// entry. MaxTags is set only when this session's FedId equals the room owner's FedId,
        /// compared as strings; otherwise it stays null. Score is not set here.
        /// </summary>
        protected virtual async Task<AutomatchSettings> MakeAutomatchSettings(Session session, Room teamRoom, CancellationToken ct)
        {
            AutomatchSettings settings = new AutomatchSettings();
            settings.RoomUser = new RoomUser(session);
            if(teamRoom != null)
            {
                settings.TeamRoomId = teamRoom.Id;
                settings.RoomUser["_teamRoomId"] = teamRoom.Id;
                if ((string)session.FedId == (string)teamRoom.Owner.FedId)
                {
                    settings.MaxTags = maxTags;
                }
            }
            settings.Automatcher = automatcher;
            settings.ServerType = serverType;
            settings.Timeout = timeout;
            settings.Joins = joins;
            settings.ScoreMinRange = scoreMinRange;
            settings.ScoreMaxRange = scoreMaxRange;
            settings.ScoreEnabled = scoreEnabled;
            settings.Fill = fill;
            settings.MidgameJoin = midgameJoin;
            settings.Instant = instant;
            settings.Country = country;
            return await Task.FromResult(settings);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Any exception from the lobby update is caught and discarded, so it never leaves
            // OnUpdate; base.OnUpdate has already run by then.
            if (teamLobby != null)
            {
                try
                {
                    teamLobby.Update();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public static class MatchmakingExtensions
    {
        public static MatchmakingComponent GetMatchmaking(this World world)
        {
            return world.GetGlobalComponent<MatchmakingComponent>();
        }
    }
}
